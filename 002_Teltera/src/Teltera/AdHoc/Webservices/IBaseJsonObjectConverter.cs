/*
 * Narrows the generic converter to a single JsonObject, with new members hiding the base ones.
 */
namespace Teltera.AdHoc.Webservices
{
	internal interface IBaseJsonObjectConverter<T> : IBaseJsonConverter<T, JsonObject>
	{
		new JsonObject ObjectToJson(T objectForConversion);

		new T JsonToObject(JsonObject json);
	}

}

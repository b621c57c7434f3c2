/*
 * Narrows the generic converter to JsonObject arrays, with new members hiding the base ones.
 */
namespace Teltera.AdHoc.Webservices
{
	internal interface IBaseJsonArrayConverter<T> : IBaseJsonConverter<T, JsonObject[]>
	{
		new JsonObject[] ObjectToJson(T objectForConversion);

		new T JsonToObject(JsonObject[] json);
	}

}

/*
 * Two-way converter contract between a source type and its JSON form.
 */
namespace Teltera.AdHoc.Webservices
{
	internal interface IBaseJsonConverter<TSource, TJson>
	{
		TJson ObjectToJson(TSource objectForConversion);

		TSource JsonToObject(TJson json);
	}

}

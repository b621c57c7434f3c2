/*
 * Answers a persisting-status request for a relationship family. It takes the id from the request
 * item and asks the injected status query. The status is returned as a new item whose XML is
 * loaded into the output document, with numbers written by XmlConvert and dates converted to the
 * session time zone.
 */
using System.Xml;

using Aras.DerivedRelationships.BusinessLogic;
using Aras.I18NUtils;
using Aras.IOM;
using Aras.Net;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
	internal sealed class GetPersistingStatus : IInternalMethod
	{
		private readonly Innovator _innovator;
		private readonly IQuery<GetPersistingStatusContext, PersistingStatus> _persistingStatusQuery;
		private readonly IErrorLookup _errorLookup;

		public GetPersistingStatus(
			Innovator innovator,
			IQuery<GetPersistingStatusContext, PersistingStatus> persistingStatusQuery,
			IErrorLookup errorLookup
		)
		{
			_innovator = innovator;
			_persistingStatusQuery = persistingStatusQuery;
			this._errorLookup = errorLookup;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			System.Xml.XmlElement rqItemReq = Soap.GetNotNullRequestItem(inDom, this._errorLookup);
			string relationshipFamilyId = rqItemReq.GetNotEmptyId(this._errorLookup);
			PersistingStatus status = this._persistingStatusQuery.Ask(new GetPersistingStatusContext(relationshipFamilyId));

			Item item = ToItem(status);
			XmlHelper.LoadXml(outDom, item.dom.OuterXml);
		}

		private Item ToItem(PersistingStatus status)
		{
			Item item = this._innovator.newItem();
			string tz = this._innovator.getI18NSessionContext().GetTimeZone();
			item.setProperty("percent_complete", XmlConvert.ToString(status.PercentComplete));
			item.setProperty("departure_items_count", XmlConvert.ToString(status.DeparturesCount));
			item.setProperty("start_date", DateTimeConverter.ToLocalString(tz, status.StartDate));
			// A missing end date is sent as an empty string; GetPersistingStatusQuery leaves the
			// end date unset while the family is not Active.
			var endDate = status.EndDate.HasValue ? DateTimeConverter.ToLocalString(tz, status.EndDate.Value) : string.Empty;
			item.setProperty("end_date", endDate);
			// Failed task ids are joined with commas, and an empty list yields an empty string.
			item.setProperty("failed_conversion_task_ids", string.Join(",", status.FailedConversionTasksIds));
			return item;
		}
	}
}

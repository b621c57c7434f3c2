/*
 * Looks up the ConversionTask items whose rule is named dr_DerivedRelationshipGeneratorRule and
 * whose user_data contains a given relationship family id. Each task's ConversionTaskEventHandler
 * relationships are fetched with it, and each returned item is wrapped as a ConversionTask.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Aras.ConversionFramework.Models;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
	internal sealed class FindConversionTasksForRelationshipFamilyQuery : IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>>
	{
		private readonly Innovator _innovator;

		public FindConversionTasksForRelationshipFamilyQuery(Innovator innovator)
		{
			_innovator = innovator;
		}

		public IReadOnlyCollection<ConversionTask> Ask(FindConversionTasksForRelationshipFamilyContext context)
		{
			if (context == null)
			{
				throw new System.ArgumentNullException(nameof(context));
			}

			var ct = this._innovator.newItem("ConversionTask");
			var cr = this._innovator.newItem("ConversionRule");
			cr.setProperty("name", "dr_DerivedRelationshipGeneratorRule");
			ct.setPropertyItem("rule_id", cr);
			// The id is wrapped in asterisks for the like condition so that it can match anywhere
			// inside user_data; for id ABC the pattern is *ABC*.
			ct.setProperty("user_data", string.Format(CultureInfo.InvariantCulture, "*{0}*", context.RelationshipFamilyId));
			ct.setPropertyCondition("user_data", "like");

			var cteh = this._innovator.newItem("ConversionTaskEventHandler", "get");
			ct.addRelationship(cteh);

			var res = ct.apply("get");
			// When no items match, the result is an empty error item, so only a non-empty error
			// throws; no matches yields an empty list.
			if (res.isError() && !res.isEmpty())
			{
				throw new InnovatorServerException(res.dom);
			}

			return this.CreateConversionTasks(res).ToList();
		}

		private IEnumerable<ConversionTask> CreateConversionTasks(Item res)
		{
			return res.Enumerate().Select(i => new ConversionTask { Item = i });
		}
	}
}

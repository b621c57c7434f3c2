/*
 * Immutable snapshot of a persisting run: percent complete, departure count, start time, an
 * optional end time, and the ids of failed conversion tasks. Values are stored as given, with no
 * range or null checks.
 */
using System;
using System.Collections.Generic;

namespace Aras.DerivedRelationships
{
    internal sealed class PersistingStatus
    {
        public int PercentComplete { get; }
        public int DeparturesCount { get; }
        public DateTime StartDate { get; }
        public DateTime? EndDate { get; }
        public IReadOnlyCollection<string> FailedConversionTasksIds { get; }

        public PersistingStatus(int percentComplete, int departuresCount, DateTime startDate, DateTime? endDate,
            IReadOnlyCollection<string> failedConversionTasksIds)
        {
            PercentComplete = percentComplete;
            DeparturesCount = departuresCount;
            StartDate = startDate;
            EndDate = endDate;
            FailedConversionTasksIds = failedConversionTasksIds;
        }
    }
}

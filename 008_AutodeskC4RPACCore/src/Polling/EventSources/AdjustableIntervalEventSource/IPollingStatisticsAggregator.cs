/*
 * Contract that records per-model SWC counts with times, derives a polling interval in minutes,
 * and drops models.
 */
using System;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource
{
    public interface IPollingStatisticsAggregator
    {
        void UpdateModelSwcStatistics(Guid modelGuid, int swcCount, DateTime time);
        int GetModelPollingIntervalMins(Guid modelGuid, DateTime time);
        void RemoveModel(Guid modelGuid);
    }
}

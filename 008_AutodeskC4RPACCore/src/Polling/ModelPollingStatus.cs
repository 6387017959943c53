/*
 * Pairs a model id with the polling state an event source reported for it.
 */
using System;

namespace Autodesk.C4R.PAC.Core.Polling
{
    public class ModelPollingStatus
    {
        public Guid ModelGuid { get; set; }

        public PollingStatus PollingStatus { get; set; }
    }
}

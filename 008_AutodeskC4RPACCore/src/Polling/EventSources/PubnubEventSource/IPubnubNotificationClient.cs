/*
 * Pubnub-based notification contract: initialized with a callback taking a model Guid, then
 * subscribes and unsubscribes models.
 */
using System;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource
{
    public interface IPubnubNotificationClient
    {
        bool Initialize(Action<Guid> onSwcFinishedCallback);
        bool Subscribe(ActivityModelInfo activityModelInfo);
        void UnsubscribeAllModels();
        void Unsubscribe(Guid modelId);
    }
}

/*
 * Answers a ViewSettingsEvent from the UI by asking the cache manager to send the current cache
 * view settings. Events of any other type are ignored.
 */
using System;
using RevitAccelerator.UiInterop.Eventing;
using RevitAccelerator.UiInterop.Events.UI;

namespace Autodesk.C4R.PAC.Core.PacEventsHandling.PacEventHandlers
{
    public class ViewSettingsEventHandler : IPacEventHandler
    {
        private readonly ICacheManager _cacheManager;

        public ViewSettingsEventHandler(ICacheManager cacheManager)
        {
            _cacheManager = cacheManager;
        }
        public Type PacEventType => typeof(ViewSettingsEvent);

        public void HandlePacEvent(PacEvent evnt)
        {
            if (!(evnt is ViewSettingsEvent))
                return;

            _cacheManager.SendPacCacheViewSettingsEvent();
        }
    }
}

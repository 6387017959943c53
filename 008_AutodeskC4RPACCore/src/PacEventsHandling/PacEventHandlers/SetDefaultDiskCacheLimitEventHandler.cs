/*
 * Sets the disk cache limit back to the default from cloud configuration when the UI asks, and
 * answers with an update event carrying that limit. When the new limit is below the current one,
 * the cache manager is told to expect trimming. The cache view settings are then sent again.
 */
using System;
using Autodesk.Dorvanex;
using static Autodesk.Dorvanex.ApplicationServices;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Settings;
using RevitAccelerator.UiInterop.Eventing;
using RevitAccelerator.UiInterop.Events.Core;

namespace Autodesk.C4R.PAC.Core.PacEventsHandling.PacEventHandlers
{
    public class SetDefaultDiskCacheLimitEventHandler : IPacEventHandler
    {
        private readonly IPacEventManager _coreToUiEventManager;
        private readonly ICacheManager _cacheManager;
        private readonly ISettingsManager _settingsManager;

        public SetDefaultDiskCacheLimitEventHandler(
            IPacEventManager coreToUiEventManager,
            ICacheManager cacheManager,
            ISettingsManager settingsManager)
        {
            this._coreToUiEventManager = coreToUiEventManager;
            this._cacheManager = cacheManager;
            this._settingsManager = settingsManager;
        }

        public Type PacEventType => typeof(SetDefaultDiskCacheLimitEvent);

        public void HandlePacEvent(PacEvent evnt)
        {
            int newLimitGB = _settingsManager.DiskCacheLimitDefaultCloudConfigGB;
            if (!(evnt is SetDefaultDiskCacheLimitEvent uiToCoreEvent))
            {
                return;
            }

            var coreToUiEvent = new SetDiskCacheLimitUpdatedEvent
            {
                NewLimitGB = newLimitGB
            };

            try
            {
                // The comparison must happen before the setter runs, because afterwards the
                // current limit already equals the new one. For example, a current limit of 50 GB
                // and a default of 20 GB gives a trim hint.
                bool giveHintTrim = _settingsManager.DiskCacheLimitGB > newLimitGB;
                _settingsManager.SetDiskCacheSizeLimitGB(newLimitGB);
                if (giveHintTrim)
                {
                    _cacheManager.IntendTrimming();
                }

                _cacheManager.SendPacCacheViewSettingsEvent();

            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged as a warning and reported to the UI
                // through Result instead of being thrown.
                coreToUiEvent.Result = SetDiskCacheLimitUpdateResult.GeneralFailure;
                var logger = Context.Current.GetLogger();
                logger.Warn("Unable to set the Disk Cache Limit parameter: " + ex.Message + ".");
            }
            finally
            {
                // Sending in finally means the UI gets a reply on both success and failure.
                _coreToUiEventManager.Send(coreToUiEvent);
            }
        }
    }
}

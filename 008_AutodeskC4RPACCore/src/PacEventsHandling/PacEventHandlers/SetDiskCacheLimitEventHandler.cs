/*
 * Handles a request from the UI to change the disk cache limit. The handler saves the new limit,
 * asks the cache manager to trim when the limit went down, and resends the cache view settings. A
 * SetDiskCacheLimitUpdatedEvent is always sent back, with Result set from any validation or
 * unexpected exception raised during the update.
 */
using System;
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.Settings.Exceptions;
using RevitAccelerator.UiInterop.Eventing;
using RevitAccelerator.UiInterop.Events.Core;
using static Autodesk.Dorvanex.ApplicationServices;
using ISettingsManager = Autodesk.C4R.PAC.Core.Settings.ISettingsManager;

namespace Autodesk.C4R.PAC.Core.PacEventsHandling.PacEventHandlers
{
    public class SetDiskCacheLimitEventHandler : IPacEventHandler
    {
        private readonly IPacEventManager _coreToUiEventManager;
        private readonly ICacheManager _cacheManager;
        private readonly ISettingsManager _settingsManager;

        public SetDiskCacheLimitEventHandler(IPacEventManager coreToUiEventManager,
                                             ICacheManager cacheManager,
                                             ISettingsManager settingsManager)
        {
            _coreToUiEventManager = coreToUiEventManager;
            _cacheManager         = cacheManager;
            _settingsManager      = settingsManager;
        }
        public Type PacEventType => typeof (SetDiskCacheLimitEvent);

        public void HandlePacEvent(PacEvent evnt)
        {
            // Events of other types are ignored and get no reply.
            if (!(evnt is SetDiskCacheLimitEvent setDiskCacheLimitEvent))
                return;

            var setDiskCacheLimitUpdatedEvent = new SetDiskCacheLimitUpdatedEvent
            {
                NewLimitGB = setDiskCacheLimitEvent.NewLimitInGB
            };

            try
            {
                // Compared before saving, because afterwards the old limit is gone. Lowering 50 GB
                // to 30 GB sets this to true; raising it or keeping it the same does not.
                var  isNewLimitTrimmed = _settingsManager.DiskCacheLimitGB > setDiskCacheLimitEvent.NewLimitInGB;

                // If the settings manager rejects the value, trimming and the view-settings
                // refresh are both skipped. The exception type then decides Result.
                _settingsManager.SetDiskCacheSizeLimitGB(setDiskCacheLimitEvent.NewLimitInGB);
                

                if (isNewLimitTrimmed)
                {
                   _cacheManager.IntendTrimming();
                }

                _cacheManager.SendPacCacheViewSettingsEvent();
            }
            catch (AboveMaxValueException)
            {
                setDiskCacheLimitUpdatedEvent.Result = SetDiskCacheLimitUpdateResult.TrimFactorAboveMax;
            }
            catch (BelowMinValueException)
            {
                setDiskCacheLimitUpdatedEvent.Result = SetDiskCacheLimitUpdateResult.TrimFactorBelowMin;
            }
            catch (Exception e)
            {
                setDiskCacheLimitUpdatedEvent.Result = SetDiskCacheLimitUpdateResult.UnknownFailure;
                Context.GetLogger().Warn("Unable to set the Disk Cache Limit parameter: "+e.Message+".");
            }
            finally
            {
                // The reply is sent in finally, so the UI hears back on success and on every
                // caught failure. On success Result keeps its default value.
                _coreToUiEventManager.Send(setDiskCacheLimitUpdatedEvent);
            }
        }
    }
}

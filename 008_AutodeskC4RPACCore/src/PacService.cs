/*
 * A single-instance WCF service: one PacService object serves every call. It turns activity
 * reports and stream requests into ActivityInfo records for the activity manager and answers
 * stream requests from the cache manager.
 */
using System;
using System.IO;
using System.ServiceModel;
using Autodesk.Dorvanex.Diagnostics;
using ILog = Autodesk.Dorvanex.Diagnostics.ILog;

namespace Autodesk.C4R.PAC.Core
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PacService : IPacService
    {
        private readonly ILog _logger;
        private readonly IActivityManager _activityManager;
        private readonly ICacheManager _cacheManager;

        public PacService(
            ILog logger,
            IActivityManager activityManager,
            ICacheManager cacheManager)
        {
            _logger = logger;
            _activityManager = activityManager;
            _cacheManager = cacheManager;
        }

        public void SendActivity(string activity, string context)
        {
            if (string.IsNullOrWhiteSpace(activity) || string.IsNullOrWhiteSpace(context)) return;

            try
            {
                // Enum.Parse is case-sensitive here and also accepts numeric strings. An unknown
                // name throws and is logged as a warning, so the caller sees no error.
                var parsedActivity = (Activity)Enum.Parse(typeof(Activity), activity);
                SendActivityStatus(parsedActivity,  context, "Received activity: " + activity + ", context: " + context);
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to send activity.", ex);
            }
        }

        public Stream GetStream(string model, string episode, string stream)
        {
            if (string.IsNullOrWhiteSpace(model) || string.IsNullOrWhiteSpace(episode) ||
                string.IsNullOrWhiteSpace(stream)) return null;

            // The activity manager receives this pipe-joined model|episode|stream context with
            // RequestStream.
            var requestStreamcontext = $"{model}|{episode}|{stream}";
            SendActivityStatus(Activity.RequestStream, requestStreamcontext, $"Received stream request: {requestStreamcontext}");

            // Returns null on a miss or error; a non-null stream belongs to the caller, who must
            // dispose it.
            return _cacheManager.Get(_cacheManager.CreateCachePathKey(model, episode, stream));
        }
        
        /// <summary>
        /// Logging and reporting failures are caught and logged, so neither caller fails because of
        /// activity tracking.
        /// </summary>
        private void SendActivityStatus(Activity activity, string activityContext, string message)
        {
            try
            {
                _logger.Debug(message);
                _activityManager.ActivityStatus(new ActivityInfo(activity, activityContext));
            }
            catch (Exception ex)
            {
                _logger.Warn(ex);
            }
        }
    }
}

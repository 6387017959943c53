/*
 * ActivityStatus is the entry point. For the four model activities it first rewrites the persisted
 * breadcrumb, then hands every activity to each observer in turn on the caller's thread.
 * Breadcrumb rewrites are read-filter-write cycles behind one lock, so UpdateBreadCrumb and
 * RemoveExpiredModel never interleave on one instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Autodesk.C4R.PAC.Core.Settings;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Tells its observers (the strategies) each activity and keeps the breadcrumb of the models
    /// recently opened, touched or synchronised: one entry a model, the newest last, at most
    /// QueueDepth of them.
    /// </summary>
    public class ActivityManager : IActivityManager
    {
        /// <summary>
        /// Keyed by a fresh Guid per subscription, so an observer subscribed twice has two entries
        /// and is told each activity twice.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IObserver<ActivityInfo>> _observers = new ConcurrentDictionary<Guid, IObserver<ActivityInfo>>();
        private readonly object _breadCrumbLock = new object();
        private readonly ILog _logger;
        private readonly IBreadCrumbManager _breadCrumb;
        private readonly ISettingsManager _settingsManager;

        public ActivityManager(ILog logger, IBreadCrumbManager breadCrumb, ISettingsManager settingsManager)
        {
            _logger = logger;
            _breadCrumb = breadCrumb;
            _settingsManager = settingsManager;
        }

        public IDisposable Subscribe(IObserver<ActivityInfo> observer)
        {
            var key = Guid.NewGuid();
            _observers[key] = observer;
            return new Unsubscriber<ActivityInfo>(_observers, key);
        }

        public void ActivityStatus(ActivityInfo activityInfo)
        {
            if (activityInfo.Activity == Activity.OpenModel || activityInfo.Activity == Activity.Touch ||
                activityInfo.Activity == Activity.BeginSync || activityInfo.Activity == Activity.EndSync)
            {
                UpdateBreadCrumb(activityInfo);
            }

            foreach (var observer in _observers.Values)
            {
                observer.OnNext(activityInfo);
            }
        }

        public void UpdateBreadCrumb(ActivityInfo activity)
        {
            // An entry without a parseable model Guid is never written, because ReadWithout
            // matches entries by that Guid.
            if (!Guid.TryParse(activity.ModelGuidAsString, out _))
            {
                _logger.Warn($"No model in the context of {activity.Activity}: {activity.ActivityContext}");
                return;
            }

            lock (_breadCrumbLock)
            {
                // Dropping the model's earlier entry before enqueuing moves it to the end. With
                // [A,B,C] and QueueDepth 3, a new B gives [A,C,B], and a new D then gives [C,B,D]
                // after one dequeue.
                var activities = ReadWithout(activity.ModelGuidAsString);
                activities.Enqueue(activity);
                while (activities.Count > _settingsManager.QueueDepth)
                {
                    activities.Dequeue();
                }
                _breadCrumb.Write(activities);
            }
        }

        public void RemoveExpiredModel(string modelId)
        {
            lock (_breadCrumbLock)
            {
                _breadCrumb.Write(ReadWithout(modelId));
            }
        }

        private Queue<ActivityInfo> ReadWithout(string modelId)
        {
            // A missing or unreadable file yields an empty queue, so the following write keeps
            // only the new entries. Models match case-insensitively.
            _breadCrumb.TryRead(out var activities);
            return new Queue<ActivityInfo>((activities ?? new Queue<ActivityInfo>())
                .Where(a => !string.Equals(a.ModelGuidAsString, modelId, StringComparison.OrdinalIgnoreCase)));
        }
    }
}

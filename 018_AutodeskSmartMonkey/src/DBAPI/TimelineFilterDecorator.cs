/*
 * Binds a timeline activity filter (id, name, keyword, time span and tag ids) and keeps it in step
 * with ActivityFilterResponseDTO objects through ISynchable. Each filter owns a TimelineDataCache
 * of activities, which UpdateActivities fills from the REST API. That method then refreshes
 * HasProcessingItems and fetches any users the activities mention that the user cache lacks. It
 * also copies each user's latest State activity onto that user's cached decorator. The scalar
 * setters raise PropertyChanged only when the value changes.
 */
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using SmartMonkey.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SmartMonkeyDB.Interface;

namespace Autodesk.SmartMonkey.DBAPI
{
    [Serializable]
    public class TimelineFilterDecorator : INotifyPropertyChanged, ISynchable<ActivityFilterResponseDTO>
    {
        private string _id;
        private string _name;
        public string _keyword;
        private TimeSpan _timeSpan;

        /// <summary>
        /// Created lazily by the TagIds getter, so it stays null until the getter is first read.
        /// </summary>
        private ObservableCollection<string> _tagIds;
        private TimelineDataCache m_timelineCache;

        /// <summary>
        /// Not serialized, so it reads false after deserialization until UpdateActivities sets it
        /// again.
        /// </summary>
        [NonSerialized]
        private bool _hasProcessingItems;

        public TimelineFilterDecorator(ActivityFilterResponseDTO dto)
        {
            // Synch runs before the cache exists; it touches only the scalar fields and TagIds,
            // whose getter builds the collection on demand. A null dto throws a
            // NullReferenceException here.
            Synch(dto);
            m_timelineCache = new TimelineDataCache();
        }

        public string Id
        {
            get { return _id; }
            set
            {
                if (value != _id)
                {
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        public string Keyword
        {
            get { return _keyword; }
            set
            {
                if (value != _keyword)
                {
                    _keyword = value;
                    NotifyPropertyChanged("Keyword");
                }
            }
        }
        public TimeSpan TimeSpan
        {
            get { return _timeSpan; }
            set
            {
                if (value != _timeSpan)
                {
                    _timeSpan = value;
                    NotifyPropertyChanged("TimeSpan");
                }
            }
        }

        /// <summary>
        /// There is no setter, so Synch changes the tags in place and bindings to this collection
        /// stay attached.
        /// </summary>
        public ObservableCollection<string> TagIds
        {
            get
            {
                if (null == _tagIds)
                    _tagIds = new ObservableCollection<string>();
                return _tagIds;
            }
        }
        public TimelineDataCache Activities
        {
            get { return m_timelineCache; }
        }

        public bool HasProcessingItems
        {
            get { return _hasProcessingItems; }
            set 
            {
                if (value != _hasProcessingItems)
                {
                    _hasProcessingItems = value; 
                    NotifyPropertyChanged("HasProcessingItems");
                }
            }
        }

        public void UpdateActivities(string userId, Activities_Get_Request request)
        {
            Activities_Get_Response response = RestfulAPI.GetActivities(request);

            // When the response or its activity list is null, the method does nothing.
            if (response != null)
            {
                //store them in database.
                if (response.Activities != null)
                {
                    DBProxyHelper.DBProxy.Invoke(() =>
                    {
                        // Reconciles the cached activities with the response, wrapping each
                        // incoming UserActivityDTO in a decorator built by
                        // UDADataBindingDecoratorFactory.
                        CacheSynchServerHelper.SynchWithServer<UDADataBindingDecorator, UserActivityDTO>(
                            Activities,
                            response.Activities,
                            x => { 
                                
                                var udaDB = UDADataBindingDecoratorFactory.Generate(x);

                                return udaDB;
                            },
                            false
                        );
                        // Recomputed from the whole cache after the synch, so it covers activities
                        // already held as well as new ones.
                        HasProcessingItems = Activities.Items.Count(x => x.IsValidProcessingStatus) > 0;
                    });

                    // When this per-user cache is null, both the user fetch and the state updates
                    // below are skipped.
                    var users = MonkeyDataCacheManager.GetUserDataCache(userId);
                    if (null != users)
                    {
                        // Collects ids of users that appear as subject or object. Union removes
                        // duplicates and Except drops ids already cached: subjects {a, b} and
                        // objects {b, c}, with a cached, give {b, c}.
                        var usersToGet = response.Activities
                                            .Where(a => a.Subject.Type == ActivityObjectType.User)
                                            .Select(a => a.Subject.Id)
                                            .Union(response.Activities
                                                           .Where(a => a.Object.Type == ActivityObjectType.User)
                                                           .Select(a => a.Object.Id))
                                            .Except(users.Items.Select(u => u.UserId));
                        // The server is called only when at least one user id is missing from the
                        // cache.
                        if (null != usersToGet && usersToGet.Count() > 0)
                        {
                            IEnumerable<UserDTO> us = RestfulAPI.GetUserByIds(usersToGet);
                            MonkeyDataCacheManager.UpdateUserCache(userId, us);
                        }

                        // ToDictionary throws ArgumentException if two cached users share a
                        // UserId.
                        var activityUsers = users.Items.ToDictionary(u => u.UserId);
                        // Keeps one State activity per subject, the one with the greatest
                        // ModifiedOn. If user a has two State activities, the one modified later
                        // wins.
                        var updateItems = response.Activities
                                .Where(a => a.Verb == ActivityVerb.State)
                                .GroupBy(a => a.Subject.Id)
                                .Select(g => new { Id = g.Key, Latest = g.OrderByDescending(a => a.ModifiedOn).First() })
                                .ToList();
                        foreach (var item in updateItems)
                        {
                            // Subjects that are not among the cached users are skipped.
                            if (activityUsers.ContainsKey(item.Id))
                            {
                                UserDataBindingDecorator user = activityUsers[item.Id];
                                user.Activity.ModelId = item.Latest.Object.Id;
                                user.Activity.ComplementState = item.Latest.Complement.State;
                                user.Activity.ModifiedOn = item.Latest.ModifiedOn;
                            }
                        }
                    }
                }
            }

        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // If something is listening for propery changes then raise the event
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string GetId()
        {
            return this.Id;
        }

        /// <summary>
        /// Each setter notifies only on a change, so re-synching an identical filter raises no
        /// events for these values. Tags are reconciled in place by value.
        /// </summary>
        public void Synch(ActivityFilterResponseDTO filter)
        {
            Id = filter.Id;
            Name = filter.Name;
            Keyword = filter.Keyword;
            TimeSpan = filter.TimeSpan;

            CacheSynchServerHelper.SynchByValue<string>(TagIds, filter.TagIds, false);
        }

        /// <summary>
        /// Matches a DTO to this filter by Id alone, ignoring name, keyword, time span and tags.
        /// </summary>
        public bool IdenticalWith(ActivityFilterResponseDTO filter)
        {
            return Id == filter.Id;
        }


    }

    
}

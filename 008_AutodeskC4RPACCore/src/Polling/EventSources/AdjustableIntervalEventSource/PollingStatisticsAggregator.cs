/*
 * Learns how often each model receives updates over the day and turns that into a polling
 * interval. Update counts are kept per model in a 24-slot array indexed by hour of day.
 * GetModelPollingIntervalMins recomputes every model's frequency from the two previous hours once
 * an hour has passed since the last recompute, then maps it to minutes. The shared
 * _lastTimeUpdatedModels picks the slot that later counts are added to, so counts land in the hour
 * of the last recompute rather than the hour of dateTimeNow.
 */
using System;
using System.Collections.Generic;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource
{
    public class PollingStatisticsAggregator : IPollingStatisticsAggregator
    {
        /// <summary>
        /// Used for models without a computed frequency; 3 per hour maps to a 20 minute interval.
        /// </summary>
        private const int DefaultPollingFrequencyPerHour = 3;

        private readonly ILog _logger;
        private readonly Dictionary<Guid, int> _modelGuidSwcFrequencyMap;
        private readonly Dictionary<Guid, int[]> _modelGuidHourSwcMap;

        private DateTime _lastTimeUpdatedModels;

        internal IReadOnlyDictionary<Guid, int[]> ModelGuidHourSwcMap { get => _modelGuidHourSwcMap; }
        internal IReadOnlyDictionary<Guid, int> ModelGuidSwcFrequencyMap { get => _modelGuidSwcFrequencyMap; }

        public PollingStatisticsAggregator(ILog logger)
        {
            this._lastTimeUpdatedModels = DateTime.UtcNow;
            this._logger = logger;
            this._modelGuidHourSwcMap = new Dictionary<Guid, int[]>();
            this._modelGuidSwcFrequencyMap = new Dictionary<Guid, int>();
        }

        public void UpdateModelSwcStatistics(Guid modelGuid, int swcCount, DateTime dateTimeNow)
        {
            if (!_modelGuidHourSwcMap.ContainsKey(modelGuid))
            {
                int firstHour = dateTimeNow.AddHours(-1).Hour;
                _modelGuidHourSwcMap.Add(modelGuid, new int[24]);
                // A new model's first count goes into the previous hour's slot and is capped at
                // 10. For example, 25 updates at 14:30 store 10 in slot 13.
                _modelGuidHourSwcMap[modelGuid][firstHour] = swcCount > 10 ? 10: swcCount;
                this._logger.Debug($"UpdateModelSwcStatistics {dateTimeNow} - Adding model {modelGuid} to map with {swcCount} updates from {dateTimeNow.AddHours(-1)} to now");
            }
            else
            {
                // Counts after the first are not capped. The frequency is raised only when the
                // model already has one, and only upward; a model first added since the last
                // recompute waits for the next one.
                _modelGuidHourSwcMap[modelGuid][_lastTimeUpdatedModels.Hour] += swcCount;
                this._logger.Debug($"UpdateModelSwcStatistics {dateTimeNow} - Model {modelGuid} added {swcCount} updates to hour {_lastTimeUpdatedModels.Hour}");
                if (_modelGuidSwcFrequencyMap.TryGetValue(modelGuid, out int oldValue))
                {
                    int newValue = _modelGuidHourSwcMap[modelGuid][_lastTimeUpdatedModels.Hour];
                    if (newValue > oldValue)
                    {
                        _modelGuidSwcFrequencyMap[modelGuid] = newValue;
                        this._logger.Debug($"UpdateModelSwcStatistics - For Model {modelGuid} frequency value set to {newValue}");
                    }
                }
            }
        }

        public int GetModelPollingIntervalMins(Guid modelGuid, DateTime dateTimeNow)
        {
            // The recompute happens lazily here, at most once per hour of progress in dateTimeNow.
            if (dateTimeNow.Subtract(_lastTimeUpdatedModels).TotalHours >= 1)
            {
                SetModelPollingFrequencyForCurrentAndNextHours(dateTimeNow);
                _lastTimeUpdatedModels = dateTimeNow;
            }

            if (_modelGuidSwcFrequencyMap.TryGetValue(modelGuid, out var frequencyPerHour))
            {
                return ConvertFrequencyPerHourToInterval(frequencyPerHour);
            }

            return ConvertFrequencyPerHourToInterval(DefaultPollingFrequencyPerHour);
        }

        public void RemoveModel(Guid modelGuid)
        {
            _modelGuidHourSwcMap.Remove(modelGuid);
            _modelGuidSwcFrequencyMap.Remove(modelGuid);
        }

        internal void SetModelPollingFrequencyForCurrentAndNextHours(DateTime dateTimeNow)
        {
            int hourFirstPrevious = dateTimeNow.AddHours(-1).Hour;
            int hourSecondPrevious = dateTimeNow.AddHours(-2).Hour;
            int hourNext = dateTimeNow.AddHours(1).Hour;
            foreach (KeyValuePair<Guid, int[]> model in _modelGuidHourSwcMap)
            {
                // Clearing the next hour's slot stops the previous day's count from being added to
                // when the clock reaches that hour.
                _modelGuidHourSwcMap[model.Key][hourNext] = 0;
                // This averages the two previous hours. When the earlier hour is zero, the last
                // hour is scaled by 1.5 instead: counts of 4 and 0 give Math.Round(6.0), which is
                // 6, while 4 and 6 give 5.
                int averageSwcFrequency =
                    model.Value[hourSecondPrevious] != 0
                    ? (model.Value[hourFirstPrevious] + model.Value[hourSecondPrevious]) / 2
                    : (int)Math.Round(model.Value[hourFirstPrevious] * 1.5);
                _modelGuidSwcFrequencyMap[model.Key] = averageSwcFrequency;
                this._logger.Debug($"SetModelPollingFrequency - For model {model.Key} at {dateTimeNow} was set up frequency value = {averageSwcFrequency}");
            }
        }

        internal int ConvertFrequencyPerHourToInterval(int frequencyPerHour)
        {
            // A higher frequency gives a shorter interval: 0 or 1 gives 60 minutes, 2 to 4 gives
            // 20, 5 to 9 gives 10, 10 to 19 gives 5, and 20 or more gives 2. Only negative input
            // reaches the final return of 5.
            if (frequencyPerHour == 0 || frequencyPerHour == 1)
            {
                return 60;
            }
            else if (frequencyPerHour >= 2 && frequencyPerHour <= 4)
            {
                return 20;
            }
            else if (frequencyPerHour >= 5 && frequencyPerHour <= 9)
            {
                return 10;
            }
            else if (frequencyPerHour >= 10 && frequencyPerHour <= 19)
            {
                return 5;
            }
            else if (frequencyPerHour >= 20)
            {
                return 2;
            }

            return 5;
        }
        internal void SetLastTimeUpdatedModels(DateTime dateTime)
        {
            _lastTimeUpdatedModels = dateTime;
        }
    }

}

using System;
using System.Timers;
using System.IO;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core
{ 
    /// <summary>
    /// Periodically refreshes the cached models in the strategy's sync queue. Each wait is the poll
    /// frequency plus a random offset.
    /// </summary>
    public class PacTimer : IPacTimer, IDisposable
    {
        private bool mIsDisposed;
        private GenericStrategy mStrategy;
        private ModelPrefetcher mPrefetcher;
        internal int mAdjustedPollingFrequency;
        private Timer mTimer;
        private IExecutionContext mContext = Autodesk.Dorvanex.ApplicationServices.Context.CreateChildContext();

        /// <summary>
        /// The strategy supplies both the model queue and the pause flag read on every tick.
        /// </summary>
        public PacTimer(GenericStrategy strategy)
        {
            if (strategy == null)
            {
                throw new ArgumentNullException();
            }

            mStrategy = strategy;
        }

        public void StartTimer()
        {
            // A new random offset is drawn on every start, so each wait can differ.
            mAdjustedPollingFrequency = CalculateTotalFrequency();
            if (mTimer == null)
            {
                mTimer = new Timer();
                // A single-shot timer, so a slow sweep cannot start a second one on another
                // thread. TimerElapsed restarts it when done.
                mTimer.AutoReset = false;
                mTimer.Elapsed += delegate(Object sender, ElapsedEventArgs e) { TimerElapsed(sender, e); };
            }
            else
            {
                // The frequency is in seconds and Interval is in milliseconds. For example, 600
                // becomes 600000.
                mTimer.Interval = Convert.ToDouble(mAdjustedPollingFrequency * 1000);
            }

            mTimer.Start();
        }

        public void TimerElapsed(Object sender, ElapsedEventArgs e)
        {
            try
            {
                // The pause flag is logged on every tick, so the log shows whether a sweep was
                // skipped because the strategy was paused.
                this.mContext.GetLogger().DebugFormat(String.Format("PAC Timer--Strategy Paused: {0}", this.mStrategy.IsPaused));
                if (!this.mStrategy.IsPaused)
                {
                    foreach (var model in this.mStrategy.ModelSyncQueue)
                    {
                        // The pause flag is checked again for each model, so pausing takes effect
                        // partway through a sweep and the remaining models are skipped.
                        if (!this.mStrategy.IsPaused)
                        {
                            //Test that the cache model exists for this breadcrumb item.  If so, continue on to fetch the streams if available
                            string modelCachePath = Path.Combine(PacCacheManager.Instance.RootCachePath, model.ModelGuidAsString);
                            // Only models already in the local cache are refreshed. A tracked
                            // model with no cache folder is skipped and never fetched here.
                            if (Directory.Exists(modelCachePath))
                            {
                                string resFilename = String.Format("{0}.{1}", model.ModelGuidAsString, "res");
                                string resFileQarg = Path.Combine(modelCachePath, resFilename);

                                string verFilename = String.Format("{0}.{1}", model.ModelGuidAsString, "ver");
                                string verFileQarg = Path.Combine(modelCachePath, verFilename);

                                // Streams are fetched only when both the .res and .ver files exist
                                // in the model folder. If either is missing, the model is skipped.
                                if (File.Exists(resFileQarg) && File.Exists(verFileQarg))
                                {
                                    var mdlMetadata = new CacheModelMetadata(modelCachePath, model.ProjectGuidAsString, model.ModelGuidAsString, modelCachePath);

                                    if (this.Prefetcher.FetchStreams(mdlMetadata))
                                    {
                                        this.mContext.GetLogger().InfoFormat("Updates now available in PacCache for model {0}", mdlMetadata.ModelGuid);
                                    }
                                    else
                                    {
                                        this.mContext.GetLogger().DebugFormat(String.Format("No updates for model {0}.", mdlMetadata.ModelGuid));
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception x)
            {
                // Every exception is logged and swallowed, so one failing model ends this sweep
                // but never stops the timer.
                this.mContext.GetLogger().Error("Caught exception while trying to sync models.", x);
            }
            finally
            {
                // AutoReset is false, so the next tick is scheduled only here. Restarting in
                // finally means the timer keeps running after a failed sweep, and sweeps never
                // overlap.
                StartTimer();
            }
        }

        /// <summary>
        /// if the firm does not set a random value for the buffer, the buffer is 0
        /// if the firm sets a random value, then we need to validate the value is between 0 or the absolute value of 1/4 the polling frequency
        /// </summary> 
        internal int GetRandomBufferValue()
        {   //if no random value is set by the firm, just set it to zero and exit

            // A configured buffer of 0 turns off the offset, and every wait equals the poll
            // frequency.
            if (GetMaxPollFrequencySecRandomBuffer() == 0)
            {
                return 0;
            }

            //get the offset bounds for the random variable
            var bounds = CalculateBufferBounds();
            // Random.Next excludes its upper bound. Bounds of (-150, 150) give offsets from -150
            // to 149. The seed is the current millisecond, so only 1000 different sequences are
            // possible.
            return new Random(DateTime.Now.Millisecond).Next(bounds.Item1, bounds.Item2);  //get a random number to set the timer interval
        }

        public virtual int GetMaxPollFrequencySecRandomBuffer()
        {
            return PacCacheManager.Instance.MaxPollFrequencySecRandomBuffer;
        }

        internal int GetPollFrequencySec()
        {
            return PacCacheManager.Instance.PollFrequencySec;
        }

        /// <summary>
        /// In the case of the random buffer, we cannot exceed 0 seconds on the actual timer, so the maximum value is the lowest of the
        /// random value or 1/4 of the polling frequency.  The area in which the value can vary can be slightly negative or positive.
        /// </summary>
        /// <returns>The outer bounds above and below zero based on maximum random seconds</returns>
        internal Tuple<int,int> CalculateBufferBounds()
        {
            int configBuff = GetMaxPollFrequencySecRandomBuffer();  //get the config value

            //define the maximum allowable 
            int otherBuffer = (int)Math.Floor((double)GetPollFrequencySec() * 0.25);  //defines the lowest value of the bounds

            //determine the lower of the two values
            int buffer = (configBuff <= otherBuffer) ? configBuff : otherBuffer;

            return new Tuple<int,int>(buffer * -1, buffer);  //item 1 is the lower bound of the variable and item 2 is the high
        }

        /// <summary>
        /// The result is the poll frequency plus a symmetric offset of at most a quarter of it, so
        /// it stays positive when the poll frequency is at least 1.
        /// </summary>
        internal int CalculateTotalFrequency()
        {
            return PacCacheManager.Instance.PollFrequencySec + GetRandomBufferValue();
        }


        /// <summary>
        /// The prefetcher is created on first use and then reused across sweeps.
        /// </summary>
        private ModelPrefetcher Prefetcher
        {
            get
            {
                if (mPrefetcher == null)
                {
                    mPrefetcher = new ModelPrefetcher();
                }

                return mPrefetcher;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag is set only when disposing is true. With false, nothing is released
        /// and a later call can still dispose.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!mIsDisposed)
            {
                if (disposing)
                {
                    if (mTimer != null)
                    {
                        mTimer.Dispose();
                    }

                    mIsDisposed = true;
                }
            }
        }

        internal int AdjustedPollingFrequency
        {
            get
            {
                return mAdjustedPollingFrequency;
            }
        }


    }
}

/*
 * Counts, per string key, how many timer intervals pass while a rating timer runs, stores the
 * counts in a local SQLite table and hands them to the analytics manager. StartTimer creates or
 * resumes an in-memory timer, and PauseTimer stops counting and saves the row. StopTimer disposes
 * the underlying timer, saves the final count and, by default, sends it, deleting the row only
 * when sending succeeds. Stopped timers stay in the in-memory list.
 */
using System;
using System.IO;
using SQLite;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using System.Timers;

namespace InstantCore.Managers
{
    public class RatingManager
    {
        /// <summary>
        /// Row type of the RatingTimers table. The System.Timers.Timer sits in a private field
        /// rather than a column, so rows read back from the database have no timer, and Start,
        /// Pause and Destroy do nothing on them.
        /// </summary>
        [Table("RatingTimers")]
        public class RatingTimer
        {
            private System.Timers.Timer timer;

            [Column("id"), PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            [Column("key")]
            public string Key { get; set; }
            [Column("ticks")]
            public int Ticks { get; set; }
            [Column("entry")]
            public DateTime Entry { get; set; }

            public RatingTimer() { }

            public RatingTimer(string id, double interval)
            {
                Key = id;
                timer = new System.Timers.Timer(interval);
                Entry = DateTime.Now;
            }

            public bool Equals(string id)
            {
                return Key == id;
            }

            private void timerElapsed(object sender, ElapsedEventArgs e)
            {
                Ticks++;
            }

            public void Start()
            {
                if (timer == null) return;
                // Removing the handler before adding it keeps exactly one handler attached, so
                // calling Start on a running timer does not count each interval twice.
                timer.Elapsed -= timerElapsed;
                timer.Elapsed += timerElapsed;
                timer.Start();
            }

            public void Pause()
            {
                if (timer == null) return;
                timer.Elapsed -= timerElapsed;
                timer.Stop();
            }

            /// <summary>
            /// After this the timer is null, so Start and Pause on this object do nothing, while
            /// Ticks still holds the total.
            /// </summary>
            public int StopAndCollect()
            {
                Destroy();
                return Ticks;
            }

            public void Destroy()
            {
                if (timer == null) return;
                
                timer.Elapsed -= timerElapsed;
                timer.Stop();
                timer.Dispose();
                timer = null;
            }

            public void IncreaseTicks(int additionalTicks)
            {
                Ticks += additionalTicks;
            }
        }

        /// <summary>
        /// Milliseconds per tick, so Ticks counts seconds of running time. Example: a timer run for
        /// 5 s and then raised with IncreaseTimer(id, 3) holds 8.
        /// </summary>
        private const double INTERVAL = 1000;

        private SQLiteConnection DB;
        private InstantAnalyticsManager analytics;
        private List<RatingTimer> timers = new List<RatingTimer>();

        public RatingManager(string storageDir, InstantAnalyticsManager analytics)
        {
            this.analytics = analytics;
            initDB(storageDir);
        }

        private void initDB(string storageDir)
        {
            string dbPath = Path.Combine(storageDir, "ratings.db3");

            DB = new SQLiteConnection(dbPath, true);
            DB.CreateTable<RatingTimer>();
        }

        public List<RatingTimer> GetStoredRatings()
        {
            return DB.Query<RatingTimer>("SELECT * FROM RatingTimers");
        }

        public void SendStoredRatings()
        {

        }

        public void SendRating(RatingTimer timer)
        {
            // The row is deleted only on SUCCESS, so a failed send stays in the database for
            // GetStoredRatings.
            if (analytics.SendRating(timer) == InstantStatus.SUCCESS)
            {
                DB.Delete(timer);
            }
        }

        private RatingTimer findTimer(string timerId)
        {
            return timers
                .Find(prop => prop.Equals(timerId));
        }

        private void stopTimer(RatingTimer timer)
        {
            collectTimerRating(timer);
        }

        public void StartTimer(string timerId)
        {
            RatingTimer timer = findTimer(timerId);

            if (timer == null)
            {
                // A stopped timer is still in the list, so its key is found here and Start returns
                // without counting again.
                timers.Add(timer = new RatingTimer(timerId, INTERVAL));
            }

            timer.Start();
        }

        public void PauseTimer(string timerId)
        {
            RatingTimer timer = findTimer(timerId);

            if (timer == null) return;

            timer.Pause();
            saveTimer(timer);
        }

        public void StopTimer(string timerId, bool sendToAnalytics = true)
        {
            RatingTimer timer = findTimer(timerId);

            if (timer == null) return;

            // Saving before sending gives the row an Id, which the delete after a successful send
            // needs.
            collectTimerRating(timer);

            if (sendToAnalytics)
            {
                SendRating(timer);
            }
        }

        public void IncreaseTimer(string timerId, int time)
        {
            RatingTimer timer = findTimer(timerId);

            if (timer == null) return;

            // Adds to Ticks whether or not the timer is running, and the change is stored only at
            // the next pause or stop.
            timer.IncreaseTicks(time);
        }

        private void collectTimerRating(RatingTimer timer)
        {
            timer.StopAndCollect();
            saveTimer(timer);
        }

        private void saveTimer(RatingTimer timer)
        {
            // Id 0 means the row was never inserted. Insert fills in the auto-increment Id, so
            // later saves replace that same row.
            if (timer.Id == 0)
            {
                DB.Insert(timer);
            }
            else
            {
                DB.InsertOrReplace(timer);
            }
        }

        public void PauseAll()
        {
            // Unlike PauseTimer, this pauses without saving any row.
            foreach(var timer in timers)
            {
                timer.Pause();
            }
        }

        public void StopAll()
        {
            // Saves every final count but sends none to analytics.
            foreach (var timer in timers)
            {
                stopTimer(timer);
            }
        }

        public void DestroyAll()
        {
            // Disposes every timer and empties the list without saving, so counts not yet saved
            // are lost.
            foreach (var timer in timers)
            {
                timer.Destroy();
            }

            timers.Clear();
        }
    }
}

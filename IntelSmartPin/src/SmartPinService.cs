using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;
using Microsoft.Win32;

using Intel.SmartPinLib.ProfileManager;

namespace Intel.SmartPin
{
    /// <summary>
    /// This is an update service for the Intel Turbo Memory Cache settings.
    /// </summary>
    public class SmartPinService : ServiceBase
    {
        /// <summary>
        /// Causes the service to wake up and immediately attempt to
        /// check for an update.
        /// </summary>
        public const int UPDATENOW = 128;

        /// <summary>
        /// Causes the service to immediately close.
        /// </summary>
        public const int FINISHNOW = 129;

        /// <summary>
        /// The registry key for the SmartPin client.
        /// </summary>
        private const string SMARTPINREGKEY =
            "SOFTWARE\\Intel\\Turbo Memory\\Dashboard";

        /// <summary>
        /// The registry value name for the LastUpdateTime value.
        /// </summary>
        private const string LASTUPDATETIMEVALUE = "LastUpdateTime";

        /// <summary>
        /// The interval between update checks in milliseconds.
        /// </summary>
        private double TIMER_INTERVAL = 1000 * 60 * 60 * 24; // one day

        /// <summary>
        /// The profile manager object used to check for updates.
        /// </summary>
        private ProfileManager profileManager;

        private IContainer components;

        /// <summary>
        /// The event log used to report the update progress.
        /// </summary>
        private EventLog eventLog;

        /// <summary>
        /// The timer that determines when to check for updates.
        /// </summary>
        private Timer updateTimer = new Timer();

        /// <summary>
        /// A basic constructor that initializes the object and its timer.
        /// </summary>
        public SmartPinService()
        {
            InitializeComponent();

            // Create and set up the update timer.
            updateTimer.AutoReset = true;
            // This one-day interval is only a default. OnStart may shorten it from the registry
            // timestamp before the timer starts.
            updateTimer.Interval = TIMER_INTERVAL;
            updateTimer.Elapsed += new ElapsedEventHandler(updateTimer_Elapsed);
        }

        /// <summary>
        /// This is how the service tells the operating system that it
        /// is done initializing and ready to check for updates. All
        /// initialization should *not* be done here (instead, do it
        /// in the constructor for this object or in the
        /// updateTimer_Elapsed method) because we have a short timeout
        /// in which this method must return or the operating system
        /// will kill the service.
        /// </summary>
        /// <param name="args">Service command line arguments.</param>
        protected override void OnStart(string[] args)
        {
            // Update the timer value
            try
            {
                // Reading the registry here is quick enough to stay within the start timeout. The
                // update itself only begins when the timer first fires.
                SetUpdateTimerInterval();
            }
            catch (ArgumentOutOfRangeException)
            {
                // Any error means that we default to 10 min
                updateTimer.Interval = 600000;
            }
            finally
            {
                // The timer starts even if the interval calculation throws, so the service always
                // ends up waiting for a first check.
                updateTimer.Start();
            }
        }

        /// <summary>
        /// A little bit of clean-up that occurs when the service shuts down.
        /// </summary>
        protected override void OnStop()
        {
            // The timer stops first so that no new update can begin while the running one is being
            // asked to stop.
            updateTimer.Stop();
            if (profileManager != null)
            {
                profileManager.CurrentProfile.StopUpdate();
            }
        }

        /// <summary>
        /// This method intercepts commands sent to the service via the
        /// operating system and maps them to the named constants defined
        /// above.
        /// </summary>
        /// <param name="command">The command to intercept.</param>
        protected override void OnCustomCommand(int command)
        {
            // Windows only passes custom commands from 128 to 255 to this handler, which is why
            // both constants fall in that range.
            switch (command)
            {
                // The update now command
                case UPDATENOW:
                    // Wake up the service and check for updated profiles
                    updateTimer.Interval = 2000;
                    // Setting Interval on a running timer restarts its count, so the check fires
                    // about two seconds later. The elapsed handler then resets the interval to one
                    // day.
                    break;

                // The finish process now command.
                case FINISHNOW:
                    // Tell the profile manager to stop what it is doing
                    // so that the service can finish. This is sort of
                    // a 'reverse update now' command.
                    if (profileManager != null)
                    {
                        profileManager.CurrentProfile.StopUpdate();
                    }
                    break;

                default:
                    // Nothing to do, just return
                    break;
            }
        }

        /// <summary>
        /// This method resets the update timer interval.
        /// </summary>
        private void SetUpdateTimerInterval()
        {
            updateTimer.Interval = TIMER_INTERVAL;
            // DateTime.MaxValue marks "no recorded update". It is also the fallback when the
            // registry value is missing.
            DateTime lastUpdateTime = DateTime.MaxValue;
            RegistryKey SmartPinKey = null;

            try
            {
                SmartPinKey =
                    Registry.LocalMachine.OpenSubKey(
                    SMARTPINREGKEY);

                if (SmartPinKey != null)
                {
                    // A missing value gives MaxValue.ToString(), which parses back without its
                    // fractional seconds. That is why the sentinel check below compares only the
                    // long date strings and not the exact values.
                    lastUpdateTime =
                            DateTime.Parse((string)SmartPinKey.GetValue(
                            LASTUPDATETIMEVALUE, DateTime.MaxValue.ToString()));
                }
            }
            catch (Exception)
            {
                // There's not much we can do about a registry failure, so
                // close everything out and ignore the error
            }
            finally
            {
                if (SmartPinKey != null)
                {
                    SmartPinKey.Close();
                    SmartPinKey = null;
                }
            }

            // If we've set a non-default value for the last update, we don't
            // have to do anything clever
            if (lastUpdateTime.ToLongDateString() !=
                DateTime.MaxValue.ToLongDateString())
            {
                // See if an update is overdue
                if (lastUpdateTime.AddMilliseconds(TIMER_INTERVAL) <=
                    DateTime.Now)
                {
                    // A check is overdue if the last one was a day or more ago. It waits ten
                    // minutes rather than firing at once.
                    updateTimer.Interval = 600000; // ten minutes from now
                    return;
                }

                // Otherwise, set the timer based upon the last update time
                TimeSpan timeToNextUpdate = lastUpdateTime.AddMilliseconds(
                    TIMER_INTERVAL) - DateTime.Now;

                // There are 10,000 ticks in a millisecond, and the integer division drops the
                // fraction. For example, a last update 18 hours ago leaves 6 hours, which is
                // 21,600,000 ms.
                double timeToNextUpdateInMilliseconds =
                    timeToNextUpdate.Ticks / TimeSpan.TicksPerMillisecond;

                // Do some rudimentary error checking
                if (timeToNextUpdateInMilliseconds > TIMER_INTERVAL)
                    timeToNextUpdateInMilliseconds = 600000; // ten minutes

                updateTimer.Interval = timeToNextUpdateInMilliseconds;
            }
            else
            {
                // Schedule an update normally.
                try
                {
                    // With no recorded time, the current time is stored and the full one-day
                    // interval kept. The first check after install therefore comes a day later.
                    SmartPinKey =
                        Registry.LocalMachine.OpenSubKey(
                        SMARTPINREGKEY, true);

                    if (SmartPinKey != null)
                    {
                        SmartPinKey.SetValue(LASTUPDATETIMEVALUE,
                            DateTime.Now.ToString());
                    }
                }
                catch (Exception)
                {
                    // There's not much we can do about open a registry failure, so
                    // close everything out and ignore the error
                }
                finally
                {
                    if (SmartPinKey != null)
                    {
                        SmartPinKey.Close();
                        SmartPinKey = null;
                    }
                }
            }
        }

        /// <summary>
        /// This is the handler that is called when the update timer
        /// expires. It checks for updates to the SmartPin profile.
        /// </summary>
        /// <param name="sender">The timer object that generated the event.</param>
        /// <param name="e">Additional event information not used.</param>
        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // update the registry entry
            try
            {
                // The next check is always scheduled a full day out, whatever shorter interval
                // caused this tick.
                updateTimer.Interval = TIMER_INTERVAL;
                RegistryKey SmartPinKey = null;

                try
                {
                    SmartPinKey =
                        Registry.LocalMachine.OpenSubKey(
                        SMARTPINREGKEY, true);

                    if (SmartPinKey != null)
                    {
                        // The timestamp records when a check began, not whether it succeeded. A
                        // failing update still pushes the next check back a day.
                        SmartPinKey.SetValue(LASTUPDATETIMEVALUE,
                            DateTime.Now.ToString());
                    }
                }
                catch (Exception)
                {
                    // There's not much we can do about open a registry failure, so
                    // close everything out and ignore the error
                }
                finally
                {
                    if (SmartPinKey != null)
                    {
                        SmartPinKey.Close();
                        SmartPinKey = null;
                    }
                }
            }
            catch (Exception)
            {
                // There's nothing useful that we can do about this failure
            }

            // Check to see if there's already an update in progress
            try
            {
                // A non-null manager means an earlier update has not yet reported completion. The
                // completion handler clears it so the next tick can start again.
                if (profileManager != null) return;
                profileManager = new ProfileManager();

                ProfileItem profile = profileManager.CurrentProfile;

                if (profile == null)
                {
                    // Any current profile is updated in place; when none exists, this named one is
                    // created and updated instead.
                    profile = new ProfileItem("Update Service Profile");
                }

                // The handler is attached before StartUpdate so that an early completion is not
                // missed.
                profile.OnUpdateCompleteEvent += new
                    ProfileItem_OnUpdateCompleteEventDelegate(
                    OnUpdateCompleteEventHandler);
                profile.StartUpdate();
                eventLog.WriteEntry("Update process started.",
                    EventLogEntryType.Information);
            }
            catch (Exception exc)
            {
                // Clearing it here too keeps a failed start from blocking every later tick.
                profileManager = null;
                eventLog.WriteEntry(string.Format("Exception: {0} (type {1}).",
                    exc.Message, exc.GetType().ToString()),
                    EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// This method handles the event generated when the profile manager
        /// has finished updating the client profile.
        /// </summary>
        /// <param name="sender">The object that raised the event (not used).</param>
        /// <param name="e">Event arguments (not used).</param>
        private void OnUpdateCompleteEventHandler(Object sender,
            ProfileItemEventArgs e)
        {
            eventLog.WriteEntry("Update process completed.",
                EventLogEntryType.Information);
            // Clearing the manager lets the next tick start an update.
            profileManager = null; // time to create it again
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.eventLog = new EventLog();
            ((ISupportInitialize)(this.eventLog)).BeginInit();

            //
            // eventLog
            //
            this.eventLog.Log = "Application";
            this.eventLog.Source = "ITMService";

            //
            // SmartPinService
            //
            this.ServiceName = "ITMService";
            ((ISupportInitialize)(this.eventLog)).EndInit();
        }
        #endregion
    }
}

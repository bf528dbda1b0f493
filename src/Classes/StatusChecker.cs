/*
 * Keeps app-wide work status in step with the server. SyncCurrentStatus fetches punch-in status
 * for the auth token and current position, copies each returned row into static App fields, then
 * raises static events so pages can refresh. UserStatusUpdated fires only when work status or task
 * changed, while the punched-in-since and weekly-hours events fire after every successful fetch.
 * CheckStatus has the shape of a timer callback: it starts one sync and signals the AutoResetEvent
 * passed as state each time the invoke count reaches the maximum.
 */
using System;
using System.Threading;
using MobileTime_vNext.Models;
using MobileTime_vNext.Services;
using MobileTime_vNext.ViewModels;
using Xamarin.Forms;

namespace MobileTime_vNext.Classes
{
    public class StatusChecker : BaseViewModel
    {
        /// <summary>
        /// These events are static, so handlers attached on any page hear every sync, and they are
        /// raised with a null sender.
        /// </summary>
        public static event EventHandler UserStatusUpdated;
        public static event EventHandler PunchedInSinceChanged;
        public static event EventHandler ContactRefreshed;
        public static event EventHandler WeeklyHoursWorkedChanged;

        /// <summary>
        /// invokeCount counts the calls from zero and is set back to zero when it reaches maxCount.
        /// </summary>
        private Int32 invokeCount;
        private Int32 maxCount;

        public StatusChecker(Int32 count)
        {
            invokeCount = 0;
            maxCount = count;
        }

        #region methods
        public void CheckStatus(Object stateInfo)
        {
            // The state object must be an AutoResetEvent, or this cast throws.
            AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;
            // SyncCurrentStatus is async void, so this call returns once the fetch starts, and the
            // count check below runs before the sync finishes.
            SyncCurrentStatus();

            if (++invokeCount == maxCount)
            {
                invokeCount = 0;
                autoEvent.Set();
            }
        }

        public static async void SyncCurrentStatus()
        {
            var Logger = "MobileTime.Classes.StatusChecker";
            // Resolved before the try, so the catch block can log through it.
            ILoggingStore ActivityLogger = DependencyService.Get<ILoggingStore>();
            try
            {
                bool changedetected = false;


                IUserStatusStore<UserStatus> userStatusStore = DependencyService.Get<IUserStatusStore<UserStatus>>();

                // Longitude is passed before latitude to match the store's Lng, Lat order, and
                // App.CurrentPosition must already be set.
                var records = await userStatusStore.GetPunchinStatusAsync(App.AuthToken, App.CurrentPosition.Longitude, App.CurrentPosition.Latitude);
                // Each row overwrites the App fields, so with several rows the last one wins. An
                // empty list leaves the fields unchanged but still raises the two unconditional
                // events.
                foreach (var item in records)
                {
                    // Compared before the assignments below. For example, App.CurrentStatus 0 with
                    // a row WorkStatus of 1 sets the flag, and a differing TaskID does too.
                    if (App.CurrentStatus != item.WorkStatus)
                    {
                        changedetected = true;
                    }
                    if (App.TaskID != item.TaskID)
                    {
                        changedetected = true;
                    }
                    App.LogedInContact.PhoneNumber = item.CellPhone;
                    App.CurrentStatus = item.WorkStatus;
                    App.StatusDateTime = item.StatusDateTime;
                    App.TaskID = item.TaskID;
                    App.TaskCustomer = item.Customer;
                    App.TaskDescription = item.TaskDescription;
                    App.TaskPunchInDateTime = item.TaskPunchInDateTime;
                    App.PunchedInMinutes = item.PunchedInMinutes;

                    App.WeeklyHoursWorked = item.WeeklyHoursWorked;

                    // ContactRefreshed fires at most once per pending refresh, because the flag is
                    // cleared before the event is raised.
                    if (App.ContactNeedsRefreshing)
                    {
                        App.ContactNeedsRefreshing = false;
                        if (ContactRefreshed != null)
                        {
                            ContactRefreshed(null, new EventArgs());
                        }
                    }

                }

                if (changedetected)
                {
                    if (UserStatusUpdated != null)
                    {
                        UserStatusUpdated(null, null);
                    }
                }


                if (PunchedInSinceChanged != null)
                {
                    PunchedInSinceChanged(null, null);
                }

                if (WeeklyHoursWorkedChanged != null)
                {
                    WeeklyHoursWorkedChanged(null, null);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a null list or position, is logged at level High with the
                // exception message in the stack-trace argument, and no event is raised.
                await ActivityLogger.WriteErrorAsync("High", Logger, "SyncCurrentStatus", ex.Message);
            }
        }

        #endregion

    }
}

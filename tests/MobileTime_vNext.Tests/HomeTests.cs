/*
 * The Home tab: status sync, connectivity, position, time clock, chat
 * availability, write log; and the dashboard's status branches.
 */
using MobileTime_vNext.Classes;
using MobileTime_vNext.Models;
using MobileTime_vNext.StandIn;
using MobileTime_vNext.Views;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xunit;

namespace MobileTime_vNext.Tests
{
    /// <summary>
    /// Several tests read or set static App values, which the assembly setting keeps from
    /// overlapping between runs.
    /// </summary>
    public class HomeTests
    {
        [Fact]
        public void TimerSyncFillsHomeFromTheServersPunchStatus()
        {
            using var run = new AppRun();
            run.SignIn();
            // An open punch from 75 minutes ago, added on the server, reaches Home only through
            // the timer sync; 75 minutes shows as Day: (1 : 15).
            run.Locked(() => { run.State.TimePunches.Add(new TimePunch { ID = run.State.NextId(), UserName = "jdoe", In = DateTime.Now.AddMinutes(-75) }); return 0; });

            var shown = run.WaitFor("Day: (1 : 15)");

            // The status text uses App.StatusDateTime in short date and long time format.
            Assert.Contains("Punched in since " + $"{App.StatusDateTime:d} {App.StatusDateTime:T}", shown);
            Assert.Matches(@"Day: \(1 : 15\) - Week: \d+ : \d\d", shown);
            // Green timer-off means punched in; the red cast icon and the message mean no job is
            // open.
            Assert.Contains("Button: ic_timer_off_white_3x.png Green", shown);
            Assert.Contains("Button: ic_cast_white_3x.png Red", shown);
            Assert.Contains("You are not currently punched into a job", shown);

            // With 2, the first CheckStatus call leaves the event unset and the second sets it;
            // WaitOne(0) reads the event without blocking.
            var checker = new StatusChecker(2);
            var reached = new AutoResetEvent(false);
            checker.CheckStatus(reached);
            Assert.False(reached.WaitOne(0));
            checker.CheckStatus(reached);
            Assert.True(reached.WaitOne(0));
        }

        [Fact]
        public void DashboardReadsStatusTwoAsPunchedInAndZeroOrBelowAsUndetermined()
        {
            using var run = new AppRun();
            run.SignIn();
            // The dashboard is the root page of the navigation page in the first tab.
            var home = (DashboardView)((NavigationPage)((TabbedPage)Application.Current.MainPage).Children[0]).RootPage;

            // Setting the status directly and calling UpdateCurrentStatus tests the view model
            // without a server sync; 2 reads as punched in, so the timer asks to punch Out.
            App.CurrentStatus = 2;
            home.ViewModel.UpdateCurrentStatus();
            Assert.StartsWith("Punched in since", home.ViewModel.CurrentStatusText);
            run.WaitFor("ic_timer_off_white_3x.png");
            Assert.Contains("ALERT Time Clock: This will punch you Out, Continue?", run.Tap("ic_timer_off_white_3x.png"));
            run.Do("answer no");

            // Status.Unavailable yields the undetermined text and disables the time punch.
            App.CurrentStatus = (int)Status.Unavailable;
            home.ViewModel.UpdateCurrentStatus();
            Assert.Equal("Unable to determin punch status", home.ViewModel.CurrentStatusText);
            Assert.False(home.ViewModel.IsTimePunchEnabled);
        }

        [Fact]
        public void NetworkOffShowsUnableAndOnBringsStatusBackOnNextSync()
        {
            using var run = new AppRun();
            run.SignIn();
            // Start restarts the app on the saved credentials, so the network check runs in a
            // restarted session.
            run.Start();

            // Turning the network off sets the status to Offline at once, with both messages on
            // screen.
            var off = run.Do("network off");

            Assert.Equal((int)Status.Offline, App.CurrentStatus);
            Assert.Contains("Unable to determin punch status", off);
            Assert.Contains("Unable to communicate with server!", off);
            run.Do("network on");
            // The status returns only with the next sync after the network is back, so the test
            // waits for it.
            Assert.Contains("Currently not punched in", run.WaitFor("Currently not punched in"));
        }

        [Fact]
        public void DevicePositionReachesTheAppAndTheStatusSync()
        {
            using var run = new AppRun();
            run.SignIn();

            Assert.Equal(40.7128, App.CurrentPosition.Latitude);
            Assert.True(run.Until(() => run.State.Users["jdoe"].LastLat == 40.7128 && run.State.Users["jdoe"].LastLng == -74.0060));
            // SetPosition reaches App.CurrentPosition without running the phone loop.
            CrossGeolocator.Current.SetPosition(40.7300, -73.9950);
            Assert.Equal(-73.9950, App.CurrentPosition.Longitude);
        }

        [Fact]
        public void TimeClockAsksAndYesPunchesInWhileNoChangesNothing()
        {
            using var run = new AppRun();
            run.SignIn();

            Assert.Contains("ALERT Time Clock: This will punch you In, Continue?", run.Tap("ic_timer_white_3x.png"));
            run.Do("answer no");
            // Answering no leaves no open punch, that is one with a null Out.
            Assert.DoesNotContain(run.State.TimePunches, p => p.UserName == "jdoe" && p.Out == null);
            run.Tap("ic_timer_white_3x.png");
            run.Do("answer yes");

            Assert.Contains("Punched in since", run.WaitFor("Punched in since"));
            Assert.Single(run.State.TimePunches, p => p.UserName == "jdoe" && p.Out == null);
            // Punching in also marks John Doe, the signed-in user, Available on the chat service.
            Assert.Equal("Available", run.State.Subscribers.Single(s => s.Name == "John Doe").Status);
        }

        [Fact]
        public void RefusedPunchShowsPunchActionFailed()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Tap("ic_timer_white_3x.png");
            // An open punch added on the server between the tap and the answer makes the punch-in
            // get refused.
            run.Locked(() => { run.State.TimePunches.Add(new TimePunch { ID = run.State.NextId(), UserName = "jdoe", In = DateTime.Now }); return 0; });

            Assert.Contains("ALERT Punch: Punch action Failed", run.Do("answer yes"));
        }

        [Fact]
        public void CallStatusTogglesAvailabilityOnTheChatService()
        {
            using var run = new AppRun();
            run.SignIn();
            Assert.Contains("I'm unavailable to chat", run.WaitFor("I'm unavailable to chat"));

            // NBefore takes the last numbered element above the first line holding the label, the
            // button beside it.
            Assert.Contains("I'm available to chat", run.Do("tap " + run.NBefore("unavailable to chat")));
            Assert.Equal("Available", run.State.Subscribers.Single(s => s.Name == "John Doe").Status);
            Assert.Contains("I'm unavailable to chat", run.Do("tap " + run.NBefore("available to chat")));
            Assert.Equal("Unavailable", run.State.Subscribers.Single(s => s.Name == "John Doe").Status);
        }

        [Fact]
        public void WriteLogSendsATestErrorAndATrace()
        {
            using var run = new AppRun();
            run.SignIn();

            run.Tap("Write Log");

            // Until polls the server log under the lock until two WriteLoggs lines from jdoe
            // arrive: an error with the test message and a trace.
            Assert.True(run.Until(() => run.State.Log.Count(l => l.Contains("[jdoe] WriteLoggs")) == 2));
            Assert.Contains(run.State.Log, l => l.Contains("Error Low") && l.EndsWith("WriteLoggs | Write Log Test"));
            Assert.Contains(run.State.Log, l => l.Contains("Trace Low") && l.EndsWith("WriteLoggs"));
        }
    }
}

/*
 * Jobs from the Home tab: punch into a job, punch out of it, its materials, a job
 * expense, task search, edit and delete a task; and the alerts they rest on.
 */
using MobileTime_vNext.StandIn;
using MobileTime_vNext.ViewModels;
using MobileTime_vNext.Views;
using Xamarin.Forms;
using Xunit;

namespace MobileTime_vNext.Tests
{
    /// <summary>
    /// Tests that need an open task use InRoofRepair to put one on the server.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// ID of the first server job titled Roof repair.
        /// </summary>
        static int RoofRepair(AppRun run) => run.State.Jobs.First(j => j.ShortDescription == "Roof repair").ID;

        /// <summary>jdoe is in the Roof repair job since 8:00 today, as the server has it and Home shows it.</summary>
        static TaskEntry InRoofRepair(AppRun run)
        {
            run.SignIn();
            var entry = new TaskEntry { ID = run.State.NextId(), UserName = "jdoe", TaskID = RoofRepair(run), Customer = "Acme Corp", TaskDescription = "Roof repair", StartTime = DateTime.Today.AddHours(8) };
            run.Locked(() => { run.State.TaskEntries.Add(entry); return 0; });
            run.WaitFor("You are currently punched into (Job " + entry.TaskID + ")");
            return entry;
        }

        [Fact]
        public void PunchIntoAJobNearThePositionWithItsLocation()
        {
            using var run = new AppRun();
            run.SignIn();
            // A punch at 7:30 today makes the job form default its time to 7:30 AM, which is later
            // stored as the entry's StartTime.
            run.Locked(() => { run.State.TimePunches.Add(new TimePunch { ID = run.State.NextId(), UserName = "jdoe", In = DateTime.Today.AddHours(7.5) }); return 0; });
            run.Tap("ic_cast_white_3x.png");
            Assert.Contains("Time: 7:30 AM", run.WaitFor("Time: 7:30 AM"));

            // The customer list shows customers near the phone's position, and Cedar Holdings is
            // not among them.
            var customers = run.Tap("Entry: (start typing...)");
            Assert.Contains("Birch Builders", customers);
            Assert.DoesNotContain("Cedar Holdings", customers);
            Assert.DoesNotContain("Acme Corp", run.Do("type " + run.N("Search:") + " bir"));
            // Typing nothing clears the filter so Acme Corp can be selected.
            run.Do("type " + run.N("Search:"));
            run.Do("select " + run.N("Acme Corp"));
            run.Tap("Entry: (start typing...)");
            Assert.DoesNotContain("Boiler service", run.Do("type " + run.N("Search:") + " roof"));
            run.Do("select " + run.N("Roof repair"));
            // Turning the switch on saves the phone's position as a location of the customer,
            // which is checked at the end.
            run.Do("toggle " + run.N("Switch: off"));
            run.Tap("Save");

            Assert.Contains("You are currently punched into (Job " + RoofRepair(run) + ") for Acme Corp since", run.WaitFor("You are currently punched into"));
            var entry = run.State.TaskEntries.Single(e => e.UserName == "jdoe" && e.EndTime == null);
            Assert.Equal(DateTime.Today.AddHours(7.5), entry.StartTime);
            Assert.Contains(run.State.Customers.Single(c => c.Name == "Acme Corp").Locations, l => l.Lat == 40.7128 && l.Lng == -74.0060);
        }

        [Fact]
        public void JobAndCustomerSelectionsAreRequired()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Tap("ic_cast_white_3x.png");

            // Focusing the job field before a customer is chosen alerts at once.
            Assert.Contains("ALERT Job: Customer selection is required", run.Do("focus " + run.NAfter("Select a job")));
            run.Do("answer ok");
            run.Tap("Entry: (start typing...)");
            run.Do("select " + run.N("Acme Corp"));
            Assert.Contains("ALERT Job: Job selection is required", run.Tap("Save"));
            // Save without a job creates no open entry on the server.
            Assert.DoesNotContain(run.State.TaskEntries, e => e.UserName == "jdoe" && e.EndTime == null);
        }

        [Fact]
        public void PunchOutClosesTheTaskWithEndTimeLunchWorkAndMaterials()
        {
            using var run = new AppRun();
            var entry = InRoofRepair(run);

            // The connected cast icon opens the punch-out form, with the customer fixed and the
            // entry's 8:00 start time.
            var form = run.Tap("ic_cast_connected_white_3x.png");
            Assert.Contains("Entry: \"Acme Corp\" (disabled)", form);
            Assert.Contains("Time: 8:00 AM", form);
            // The element one past the End Time label is its time picker; 11:30 AM is stored as
            // today plus 11.5 hours.
            run.Do("time " + (run.NAfter("End Time") + 1) + " 11:30 AM");
            run.Do("type " + run.NAfter("Lunch Time") + " 30");
            run.Do("type " + run.NAfter("work performed") + " Patched the ridge");
            // The entry just after the image button holds the materials text.
            run.Do("type " + (run.N("ImageButton") + 1) + " 12 shingles");
            run.Tap("Save");

            Assert.Contains("You are not currently punched into a job", run.WaitFor("You are not currently punched into a job"));
            Assert.Equal(DateTime.Today.AddHours(11.5), entry.EndTime);
            // Lunch is kept as the typed text, not as a number.
            Assert.Equal("30", entry.Lunch);
            Assert.Equal("Patched the ridge", entry.WorkDone);
            Assert.Equal("12 shingles", entry.Materials);
        }
    
        [Fact]
        public void MaterialsOfTheTaskListAndReloadOnPull()
        {
            using var run = new AppRun();
            var entry = InRoofRepair(run);
            run.Tap("ic_cast_connected_white_3x.png");

            // The image button opens the task's materials, listing each entry's materials with its
            // user, asmith's included.
            run.Tap("ImageButton");
            Assert.Contains("20 shingles, roofing nails | jdoe", run.WaitFor("roofing nails"));
            Assert.Contains("Tar paper roll | asmith", run.Shown);
            // Changing the materials under the lock and then pulling the list shows the new text.
            run.Locked(() => entry.Materials = "Ridge cap");
            Assert.Contains("Ridge cap | jdoe", run.Do("refresh " + run.N("List")));
        }

        [Fact]
        public void MaterialsWithoutATaskAlertUnableToLocateTask()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Tap("ic_cast_white_3x.png");
            // No task is open here, so running the materials command directly on the job-in view
            // model alerts Unable to locate Task.
            var jobIn = (JobInView)((NavigationPage)((TabbedPage)Application.Current.MainPage).CurrentPage).CurrentPage;

            jobIn.ViewModel.CommandMaterialListView.Execute(null);

            Assert.Contains("ALERT Materials: Unable to locate Task", run.WaitFor("ALERT"));
        }

        [Fact]
        public void JobExpenseIsRecordedAgainstTheTaskAndAsksForAnother()
        {
            using var run = new AppRun();
            var entry = InRoofRepair(run);
            run.Tap("ic_cast_connected_white_3x.png");

            // From an open task, Add Expense opens a job expense with Material chosen and the job
            // filled in.
            var form = run.Tap("Add Expense");
            Assert.Contains("== Job Expense ==", form);
            Assert.Contains("Picker: Material", form);
            Assert.Contains("Entry: \"Roof repair\"", form);
            run.Do("type " + run.NAfter("Amount:") + " 12.5");
            run.Tap("Take Photo");
            // Each save asks whether to add another; yes keeps the form for a second expense, and
            // no ends with the Saved alert, after which ok returns to the job view.
            Assert.Contains("ALERT Expence: Add another expense to selected job?", run.Tap("Save"));
            run.Do("answer yes");
            Assert.Contains("== Job Expense ==", run.Shown);
            run.Do("type " + run.NAfter("Receipt #:") + " R-2");
            run.Tap("Pick Photo");
            run.Tap("Save");
            Assert.Contains("ALERT Expense: Expense Saved!", run.Do("answer no"));

            Assert.Contains("== JobInView ==", run.Do("answer ok"));
            // Assert.Collection checks both expenses in order: both are on the task, the first
            // with the amount and the second with the receipt number.
            Assert.Collection(run.State.Expenses.Where(e => e.UserName == "jdoe"),
                first => { Assert.Equal(entry.TaskID, first.TaskID); Assert.Equal(12.5, first.ReceiptAmt); Assert.NotNull(first.Image); },
                second => { Assert.Equal(entry.TaskID, second.TaskID); Assert.Equal("R-2", second.VendorInvoiceNbr); Assert.NotNull(second.Image); });
        }

        [Fact]
        public void TaskSearchListsTheDaysEntries()
        {
            using var run = new AppRun();
            run.SignIn();

            var today = run.Tap("ic_assignment_white_3x.png");
            // Today's date shows as M/dd/yyyy, and today has no entries with Edit and Delete.
            Assert.Contains("Date: " + DateTime.Today.ToString("M/dd/yyyy"), today);
            Assert.DoesNotContain("{Edit, Delete}", today);

            // The date is typed in invariant M/d/yyyy; yesterday holds Roof repair from 8 to 12
            // and no Sealed flashing entry.
            var yesterday = run.Do("date " + run.N("Date:") + " " + DateTime.Today.AddDays(-1).ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            Assert.Contains("Roof repair | Start: | 8:00:00 AM | End: | 12:00:00 PM   {Edit, Delete}", yesterday);
            Assert.DoesNotContain("Sealed flashing", yesterday);
            // A fresh TaskSearchViewModel, given null as its first argument, must raise its first
            // Tasks change on the phone loop's thread.
            Assert.True(run.RaisedOnUiThread(new TaskSearchViewModel(null, new PageService()), "Tasks"));
        }

        [Fact]
        public void EditATaskUpdatesItOnTheServerAndTheListRefreshes()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Tap("ic_assignment_white_3x.png");
            run.Do("date " + run.N("Date:") + " " + DateTime.Today.AddDays(-1).ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));

            var form = run.Do("action " + run.N("Roof repair") + " Edit");
            Assert.Contains("Editor: \"Replaced damaged shingles\"", form);
            // 1:15 PM is stored as yesterday plus 13.25 hours.
            run.Do("time " + (run.NAfter("End Time") + 1) + " 1:15 PM");
            run.Do("type " + run.NAfter("work performed") + " Replaced damaged shingles and vents");
            run.Tap("Save");

            // WaitFor covers the save and the list refresh that follows it.
            Assert.Contains("End: | 1:15:00 PM", run.WaitFor("1:15:00 PM"));
            var entry = run.State.TaskEntries.Single(e => e.UserName == "jdoe" && e.TaskDescription == "Roof repair");
            Assert.Equal(DateTime.Today.AddDays(-1).AddHours(13.25), entry.EndTime);
            Assert.Equal("Replaced damaged shingles and vents", entry.WorkDone);
        }

        [Fact]
        public void DeleteATaskOnlyWhenConfirmed()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Tap("ic_assignment_white_3x.png");
            run.Do("date " + run.N("Date:") + " " + DateTime.Today.AddDays(-2).ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture));

            run.Do("action " + run.N("Boiler service") + " Delete");
            // Answering no keeps the task; yes deletes it with a success alert, and ok returns to
            // a list without it.
            Assert.Contains("Boiler service", run.Do("answer no"));
            run.Do("action " + run.N("Boiler service") + " Delete");
            Assert.Contains("ALERT Delete Task: Task removed successfully", run.Do("answer yes"));

            Assert.DoesNotContain("Boiler service", run.Do("answer ok"));
            Assert.DoesNotContain(run.State.TaskEntries, e => e.UserName == "jdoe" && e.TaskDescription == "Boiler service");
        }
    }
}

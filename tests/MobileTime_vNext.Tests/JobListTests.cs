/*
 * The Jobs tab: a customer's job list, creating a job (CreateJob claim, missing customer
 * and title), also from the job search.
 */
using Xunit;

namespace MobileTime_vNext.Tests
{
    /// <summary>
    /// ChooseCustomer opens the customer list beside the label and selects a customer by its
    /// element number.
    /// </summary>
    public class JobListTests
    {
        static void ChooseCustomer(AppRun run, string customer)
        {
            run.Do("tap " + (run.NAfter("Select a customer:") + 1));
            run.Do("select " + run.N(customer));
        }

        [Fact]
        public void CustomersJobsAreListedAndReloadOnPull()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Do("tab Jobs");

            ChooseCustomer(run, "Birch Builders");
            var jobs = run.WaitFor("Framing");
            // Row format: job ID digits, title, bid and cost as currency, and hours with two
            // decimals.
            Assert.Matches(@"\] \d+ \| Framing \| Bid: \| \$8,000\.00 \| Hours: \| 60\.00 \| Cost: \| \$2,500\.00", jobs);
            // Drywall shares Framing's ProjectID, so it belongs under the same customer and shows
            // after a pull.
            run.Locked(() => { run.State.Jobs.Add(new StandIn.JobRecord { ID = run.State.NextId(), ProjectID = run.State.Jobs.Single(j => j.ShortDescription == "Framing").ProjectID, ShortDescription = "Drywall" }); return 0; });
            Assert.Contains("Drywall", run.Do("refresh " + run.N("List")));
        }

        [Fact]
        public void NewJobNeedsACustomerAndATitleAndCreatesProjectAndTask()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Do("tab Jobs");

            // New with no customer chosen alerts instead of opening the form.
            Assert.Contains("ALERT Create Job: Customer select is required for this action", run.Tap("Toolbar: New"));
            run.Do("answer ok");
            ChooseCustomer(run, "Acme Corp");
            run.Tap("Toolbar: New");
            Assert.Contains("ALERT Create Job: Job title is required!", run.Tap("Save"));
            run.Do("answer ok");
            run.Do("type " + run.NAfter("Job Title:") + " Gutter cleaning");
            // With the network off, Save alerts and the form stays, so after network on the same
            // Save creates the job.
            run.Do("network off");
            Assert.Contains("ALERT Create Job: Unable to create the job!", run.Tap("Save"));
            run.Do("answer ok");
            run.Do("network on");
            run.Tap("Save");

            Assert.Contains("Gutter cleaning", run.WaitFor("Gutter cleaning"));
            // The job is stored as a project under the customer's NameID plus a task of the same
            // title.
            var project = run.State.Projects.Single(p => p.Description == "Gutter cleaning");
            Assert.Equal(run.State.Customers.Single(c => c.Name == "Acme Corp").NameID, project.NameID);
            Assert.Contains(run.State.Jobs, j => j.ProjectID == project.ID && j.ShortDescription == "Gutter cleaning");
        }

        [Fact]
        public void NewFromTheJobSearchShowsTheNewJob()
        {
            using var run = new AppRun();
            run.SignIn();
            // The cast icon opens the job search; the first entry tap chooses the customer, and
            // the second opens its job list.
            run.Tap("ic_cast_white_3x.png");
            run.Tap("Entry: (start typing...)");
            run.Do("select " + run.N("Birch Builders"));
            run.Tap("Entry: (start typing...)");

            run.Tap("Toolbar: New");
            run.Do("type " + run.NAfter("Job Title:") + " Roof trusses");
            run.Tap("Save");

            var search = run.WaitFor("Roof trusses");
            Assert.Contains("== JobSearchView ==", search);
            // Back on the job search, the new job shows without the customer's Framing job.
            Assert.DoesNotContain("Framing", search);
        }

        [Fact]
        public void NewIsDisabledWithoutTheCreateJobClaim()
        {
            using var run = new AppRun();
            // asmith lacks the CreateJob claim, so New is shown disabled and tapping it raises no
            // alert.
            run.SignIn("asmith", "Secret#2");

            var jobs = run.Do("tab Jobs");

            Assert.Contains("Toolbar: New (disabled)", jobs);
            run.Tap("Toolbar: New");
            Assert.DoesNotContain("ALERT", run.Shown);
        }
    }
}

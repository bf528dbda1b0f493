/*
 * Mileage: odometer start, last-3-digit end rolling over 1000, the override, the
 * over-100-miles question, the missing-field alerts and the remembered vehicle.
 */
using Xunit;

namespace MobileTime_vNext.Tests
{
    public class MileageTests
    {
        static string OpenMileage(AppRun run)
        {
            run.Tap("baseline_airport_shuttle_white_48dp.png");
            return run.WaitFor("Picker:");
        }

        [Fact]
        public void MileageIsSavedUpdatedAndTheVehicleRemembered()
        {
            using var run = new AppRun();
            run.SignIn();
            OpenMileage(run);

            // Picking Truck 12 loads its start odometer, 48750, into a disabled entry. Only the
            // last three digits of the end are typed, 810, so the saved end becomes 48810 and the
            // difference of 60 stays under the 100-mile question.
            Assert.Contains("Entry: \"48750\" (disabled)", run.Do("pick " + run.N("Picker:") + " Truck 12"));
            run.Do("type " + run.NAfter("last 3 digits") + " 810");
            // The control one position after the location prompt is tapped to open the list that
            // Acme Corp is then selected from.
            run.Do("tap " + (run.NAfter("Enter a location:") + 1));
            run.Do("select " + run.N("Acme Corp"));
            Assert.Contains("ALERT Millage: Mileage updated", run.Tap("Save"));

            // Once the alert is dismissed, the start entry shows the just-saved end, 48810, ready
            // as the start for the next trip.
            Assert.Contains("Entry: \"48810\" (disabled)", run.Do("answer ok"));
            var entry = Assert.Single(run.State.MileageEntries);
            Assert.Equal((48750, 48810, "Acme Corp"), (entry.StartOdometer, entry.EndOdometer, entry.Location));
            // After going back, reopening the screen shows Truck 12 already picked. This proves
            // the vehicle was remembered and not reset to an empty picker.
            run.Do("back");
            Assert.Contains("Picker: Truck 12", OpenMileage(run));
        }

        [Fact]
        public void EndMilesRollOverAThousandAskOverAHundredAndTheOverrideTakesAllDigits()
        {
            using var run = new AppRun();
            run.SignIn();
            OpenMileage(run);
            run.Do("pick " + run.N("Picker:") + " Truck 12");
            run.Do("type " + run.NAfter("Enter a location:") + " Depot");

            // Typing 020 against start 48750 rolls over: 020 is below 750, so the end becomes
            // 49020, a difference of 270. That is over 100, so the question appears, and answering
            // no leaves nothing saved.
            run.Do("type " + run.NAfter("last 3 digits") + " 020");
            Assert.Contains("ALERT Millage: Millage difference of {270} detected, continue?", run.Tap("Save"));
            run.Do("answer no");
            Assert.Empty(run.State.MileageEntries);

            // The switch turns on the all-digits override. 48700 is below the start 48750 and is
            // refused. 48790 gives 40 miles and saves without the question.
            run.Do("toggle " + run.N("Switch:"));
            run.Do("type " + run.NAfter("all digits") + " 48700");
            Assert.Contains("ALERT Millage: Please check entered values", run.Tap("Save"));
            run.Do("answer ok");
            run.Do("type " + run.NAfter("all digits") + " 48790");
            Assert.Contains("ALERT Millage: Mileage updated", run.Tap("Save"));
            Assert.Equal(48790, Assert.Single(run.State.MileageEntries).EndOdometer);
        }

        [Fact]
        public void MissingVehicleLocationOrMilesGetTheirAlerts()
        {
            using var run = new AppRun();
            run.SignIn();
            OpenMileage(run);

            // Save checks the fields one at a time: vehicle first, then location, then end miles.
            // Each alert appears only after the field before it is filled, and none of them stores
            // an entry.
            Assert.Contains("ALERT Vehicle: Vehicle selection is required", run.Tap("Save"));
            run.Do("answer ok");
            run.Do("pick " + run.N("Picker:") + " Van 7");
            Assert.Contains("ALERT Vehicle: Location selection is required", run.Tap("Save"));
            run.Do("answer ok");
            run.Do("type " + run.NAfter("Enter a location:") + " Depot");
            Assert.Contains("ALERT End Miles: Miles are required", run.Tap("Save"));
            Assert.Empty(run.State.MileageEntries);
        }
    }
}

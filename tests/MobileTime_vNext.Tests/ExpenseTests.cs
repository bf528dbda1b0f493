/*
 * The Expense tab: an expense with its photo (and its alerts and failed upload), vendor
 * search and creation.
 */
using Xunit;

namespace MobileTime_vNext.Tests
{
    /// <summary>
    /// The photo argument of AppRun picks the file that the camera and the gallery return, or none
    /// when it is null.
    /// </summary>
    public class ExpenseTests
    {
        [Fact]
        public void GasExpenseWithJobVendorAmountReceiptAndPhotoIsSaved()
        {
            using var run = new AppRun();
            run.SignIn();
            var form = run.Do("tab Expense");
            // Gas is the type shown first, and its form has a Gallons field that the Material form
            // lacks.
            Assert.Contains("Picker: Gas", form);
            Assert.Contains("Gallons:", form);

            // Save checks End Miles before the image; each alert is answered ok before the form is
            // used again.
            Assert.Contains("ALERT Expense: End Miles is required on Gas Expense", run.Tap("Save"));
            run.Do("answer ok");
            // A decimal in the mileage field raises no format message; 950 then replaces it and is
            // stored as Mileage.
            Assert.DoesNotContain("correct format", run.Do("type " + run.NAfter("last 3 digits") + " 950.5"));
            run.Do("type " + run.NAfter("last 3 digits") + " 950");
            Assert.Contains("ALERT Expense: Image is a required field", run.Tap("Save"));
            run.Do("answer ok");
            // The second element after the job label opens the customer and job choice, where a
            // customer and then its job are selected.
            run.Do("tap " + (run.NAfter("Select a job:") + 2));
            run.Do("select " + run.N("Birch Builders"));
            run.Do("select " + run.N("Framing"));
            run.Do("tap " + (run.NAfter("Vendor:") + 1));
            run.Do("select " + run.N("Quick Fuel"));
            // A lone dot in Amount also raises no format message before 45.2 replaces it.
            Assert.DoesNotContain("correct format", run.Do("type " + run.NAfter("Amount:") + " ."));
            run.Do("type " + run.NAfter("Amount:") + " 45.2");
            run.Do("type " + run.NAfter("Receipt #:") + " R-7781");
            run.Do("type " + run.NAfter("Gallons:") + " 12.5");
            run.Tap("Take Photo");
            Assert.Contains("ALERT Expense: Expense Saved!", run.Tap("Save"));
            run.Do("answer ok");

            var expense = Assert.Single(run.State.Expenses);
            // Gas is stored as ExpenseType 2, and the tuple compares all six fields in one
            // assertion.
            Assert.Equal((2, "Quick Fuel", "R-7781", 45.2, 12.5, 950), (expense.ExpenseType, expense.VendorName, expense.VendorInvoiceNbr, expense.ReceiptAmt, expense.Gallons, expense.Mileage));
            Assert.Equal(run.State.Jobs.Single(j => j.ShortDescription == "Framing").ID, expense.TaskID);
            // The stored image is the bytes of the file handed to AppRun, unchanged.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "receipt.png")), expense.Image);
            Assert.DoesNotContain("Gallons:", run.Do("pick " + run.N("Picker:") + " Material"));
        }

        [Fact]
        public void FailedUploadDeletesTheExpenseAndSaysSo()
        {
            // A JSON file as the photo makes the upload fail; the app then deletes the expense, so
            // the server holds none.
            using var run = new AppRun(photo: "hostsettings.json");
            run.SignIn();
            run.Do("tab Expense");
            run.Do("pick " + run.N("Picker:") + " Miscellaneous");
            run.Do("type " + run.NAfter("Amount:") + " 9");
            run.Tap("Pick Photo");

            Assert.Contains("ALERT Expense: Expense Upload Failed, please try again", run.Tap("Save"));
            Assert.Empty(run.State.Expenses);
            run.Do("answer ok");
            // With the server's tokens cleared, the next Save gets the Save Failed message instead
            // of Upload Failed.
            run.Locked(() => { run.State.Tokens.Clear(); return 0; });
            Assert.Contains("ALERT Expense: Expense Save Failed, please try again", run.Tap("Save"));
        }

        [Fact]
        public void WithoutAPhotoTheCameraIsUnavailable()
        {
            // With no photo file the camera is reported unavailable, and Pick Photo returns no
            // picture.
            using var run = new AppRun(photo: null);
            run.SignIn();
            run.Do("tab Expense");

            Assert.Contains("ALERT No Camera: :( No camera available.", run.Tap("Take Photo"));
            run.Do("answer ok");
            Assert.DoesNotContain("picture of", run.Tap("Pick Photo"));
        }

        [Fact]
        public void VendorsNearThePositionFilteredAndCreatedWithOrWithoutLocation()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Do("tab Expense");
            run.Do("tap " + (run.NAfter("Vendor:") + 1));

            // Pulling the vendor list shows vendors near the phone's position, so Far Away Supply
            // is left out.
            var near = run.Do("refresh " + run.N("List"));
            Assert.Contains("Main Street Hardware", near);
            Assert.DoesNotContain("Far Away Supply", near);
            Assert.DoesNotContain("Main Street Hardware", run.Do("type " + run.N("Search:") + " q"));
            run.Tap("Toolbar: Add");
            Assert.Contains("ALERT Create Vendor: Vendor name is required!", run.Tap("Save"));
            run.Do("answer ok");
            run.Do("type " + run.NAfter("Vendor Name:") + " Corner Gas");
            // Turning the switch on stores the phone's position with Corner Gas; Dockside Supply,
            // saved without it, gets a null Position.
            run.Do("toggle " + run.N("Switch:"));
            Assert.Contains("Corner Gas", run.Tap("Save"));
            run.Tap("Toolbar: Add");
            run.Do("type " + run.NAfter("Vendor Name:") + " Dockside Supply");
            Assert.Contains("Dockside Supply", run.Tap("Save"));

            var corner = run.State.Vendors.Single(v => v.Name == "Corner Gas").Position;
            Assert.Equal((40.7128, -74.0060), (corner.Lat, corner.Lng));
            Assert.Null(run.State.Vendors.Single(v => v.Name == "Dockside Supply").Position);
            // Selecting a vendor returns to the expense and fills its vendor entry.
            Assert.Contains("Entry: \"Dockside Supply\"", run.Do("select " + run.N("Dockside Supply")));
        }
    }
}

/*
 * The Asset tab: asset types and assets, moving an asset.
 */
using MobileTime_vNext.ViewModels;
using Xunit;

namespace MobileTime_vNext.Tests
{
    /// <summary>
    /// Each test builds its own AppRun, so server state, saved credentials and the phone all start
    /// fresh.
    /// </summary>
    public class AssetTests
    {
        [Fact]
        public void TypesListAssetsRefreshAndComingBackReloadsTypes()
        {
            using var run = new AppRun();
            run.SignIn();

            Assert.Contains("of: Generator, Ladder", run.Do("tab Asset"));
            // N returns the number of the first numbered line holding the text, so pick addresses
            // the type picker by that element number.
            var generators = run.Do("pick " + run.N("Picker:") + " Generator");
            Assert.Contains("Generator G-1 | Customer: | Acme Corp | Location: | Yard   {Edit}", generators);
            Assert.Contains("Generator G-2 | Customer: | Birch Builders | Location: | Shed   {Edit}", generators);
            Assert.DoesNotContain("Ladder L-1", generators);
            // The assignment's value satisfies Locked's Func<T>; changing the row under the state
            // lock means the next pull of the list reads Garage.
            run.Locked(() => run.State.Assets.Single(a => a.Description == "Generator G-1").Location = "Garage");
            Assert.Contains("Location: | Garage", run.Do("refresh " + run.N("List")));

            // List.Add returns nothing, so the lambda returns 0 to give Locked a value.
            run.Locked(() => { run.State.AssetTypes.Add("Scaffold"); return 0; });
            run.Do("tab Home");
            // Scaffold is added only after the first load, so seeing it shows that returning to
            // the tab reloads the types.
            Assert.Contains("of: Generator, Ladder, Scaffold", run.Do("tab Asset"));
            // Built on the test thread, the model passes only if its first AssetTypes change is
            // raised on the phone loop's thread.
            Assert.True(run.RaisedOnUiThread(new AssetViewModel(new PageService()), "AssetTypes"));
        }

        [Fact]
        public void MovingAnAssetNeedsALocationAndSavesCustomerJobAndLocation()
        {
            using var run = new AppRun();
            run.SignIn();
            run.Do("tab Asset");
            run.Do("pick " + run.N("Picker:") + " Generator");

            var detail = run.Do("action " + run.N("Generator G-2") + " Edit");
            Assert.Contains("== AssetDetailView ==", detail);
            Assert.Contains("ALERT Asset: Location is required", run.Tap("Save"));
            run.Do("answer ok");
            // NAfter gives the first numbered element under the label; the element numbered one
            // past it opens the customer list.
            run.Do("tap " + (run.NAfter("Select a Customer:") + 1));
            run.Do("select " + run.N("Acme Corp"));
            run.Do("tap " + (run.NAfter("Select a job:") + 1));
            run.Do("select " + run.N("Roof repair"));
            run.Do("type " + run.NAfter("Enter Location:") + " Roof");
            run.Tap("Save");

            // WaitFor keeps running the phone loop, for up to 15 s, until the saved location
            // shows.
            Assert.Contains("Generator G-2 | Customer: | Acme Corp | Location: | Roof", run.WaitFor("Location: | Roof"));
            var asset = run.State.Assets.Single(a => a.Description == "Generator G-2");
            Assert.Equal(run.State.Jobs.Single(j => j.ShortDescription == "Roof repair").ID, asset.TaskID);
        }
    }
}

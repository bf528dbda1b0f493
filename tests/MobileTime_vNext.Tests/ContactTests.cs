/*
 * Phone book: contacts with their availability, filter, refresh, and call, message, email.
 */
using Xunit;

namespace MobileTime_vNext.Tests
{
    public class ContactTests
    {
        [Fact]
        public void PhoneBookFiltersRefreshesAndOpensTelSmsAndMailto()
        {
            using var run = new AppRun();
            run.SignIn();
            // App.LogedInContact is static App state filled after sign-in; the assembly disables
            // parallel tests, so no other run shares it.
            run.Until(() => App.LogedInContact.PhoneNumber == "5550101");

            var book = run.Do("tab Contacts");
            // The icon before each name shows availability; John Doe, the signed-in user, is left
            // out of the book.
            Assert.Contains("stay_primary_portrait_white_3x.png White | Anna Smith", book);
            Assert.Contains("phonelink_erase_white_3x.png White | Carol White", book);
            Assert.DoesNotContain("John Doe", book);
            Assert.Contains("Carol White", run.Do("type " + run.N("Search:") + " bo"));
            var bob = run.Do("type " + run.N("Search:") + " bob");
            Assert.DoesNotContain("Carol White", bob);
            Assert.Contains("Bob Jones", bob);
            // Typing with no text clears the search and brings the whole book back.
            Assert.Contains("Carol White", run.Do("type " + run.N("Search:")));

            run.Locked(() => run.State.Subscribers.Single(s => s.Name == "Carol White").Status = "Available");
            Assert.Contains("stay_primary_portrait_white_3x.png White | Carol White", run.Do("refresh " + run.N("List")));

            Assert.Contains("Opened tel:5550103", run.Do("action " + run.N("Bob Jones") + " Call"));
            Assert.Contains("Opened sms:5550103", run.Do("action " + run.N("Bob Jones") + " Message"));
            Assert.Contains("Opened mailto:bjones@example.com", run.Do("action " + run.N("Bob Jones") + " Email"));
        }
    }
}

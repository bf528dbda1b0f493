/*
 * Start and restore a login, sign in, log out; and the token decryption they rest on.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MobileTime_vNext.Security;
using MobileTime_vNext.Services;
using MobileTime_vNext.Views;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xunit;

namespace MobileTime_vNext.Tests
{
    public class SignInTests
    {
        [Fact]
        public void RestoresSavedLoginWithTabsClaimsTimerAndListener()
        {
            // A new run opens on the LoginView. After SignIn, Start relaunches the app, so the
            // tabs and values checked below come from the saved login rather than fresh entry.
            using var run = new AppRun();
            Assert.Contains("== LoginView ==", run.Shown);
            run.SignIn();

            var shown = run.Start();

            Assert.Contains("Tabs: [Home]  Jobs  Asset  Expense  Contacts", shown);
            Assert.Equal("jdoe", App.UserName);
            Assert.Equal("1", App.USERLOCATION);
            Assert.Contains(App.AuthToken, run.State.Tokens.Keys);
            Assert.False(App.VerboseLogging);
            // The claims restored for jdoe carry "3" for CreateJob. A fresh sign-in as asmith
            // stores "1" instead.
            Assert.Equal("3", App.APPCLAIMS["CreateJob"]);
            Assert.StartsWith("Bearer ", App.AuthHeader);
            Assert.NotNull(App.t);
            // The restored session starts location listening, so a refused permission in the next
            // test is what blocks the restore.
            Assert.True(CrossGeolocator.Current.IsListening);
            Assert.Contains("Currently not punched in", run.WaitFor("Currently not punched in"));
        }

        [Fact]
        public void RefusedLocationPermissionShowsSignInAndClearsSession()
        {
            // With location permission Denied, the restore is abandoned. The token is emptied and
            // TaskID set to -1, the cleared session values.
            using var run = new AppRun(permission: "Denied");
            run.SignIn();

            var shown = run.Start();

            Assert.Contains("== LoginView ==", shown);
            Assert.Equal("", App.AuthToken);
            Assert.Equal(-1, App.TaskID);
        }

        [Fact]
        public void SignInSavesCredentialsAndClaimsAndShowsTabs()
        {
            using var run = new AppRun();

            var shown = run.SignIn("asmith", "Secret#2");

            Assert.Contains("Tabs: [Home]", shown);
            // Sign-in saves three separate credential sets, keyed by App.APPNAME, APPNAME_Logging
            // and APPNAME_Claims. Each is read back here by that key.
            var saved = new SecurityStore().GetCredentials(App.APPNAME);
            Assert.Equal("asmith", saved["username"]);
            Assert.Equal("2", saved["IxLocation"]);
            Assert.Equal(App.AuthToken, saved["token"]);
            Assert.Equal("false", new SecurityStore().GetCredentials(App.APPNAME + "_Logging")["verbose"]);
            Assert.Equal("1", new SecurityStore().GetCredentials(App.APPNAME + "_Claims")["CreateJob"]);
            Assert.NotNull(App.t);
        }

        [Fact]
        public void WrongPasswordIsRefusedAndSignInStays()
        {
            using var run = new AppRun();

            // A refused password leaves the saved store empty, so the next Start would still ask
            // for a login.
            run.Do("login jdoe nope");

            Assert.Contains("Sign-in refused", run.WaitFor("Sign-in refused"));
            Assert.Contains("== LoginView ==", run.Shown);
            Assert.Empty(new SecurityStore().GetCredentials(App.APPNAME));
        }

        [Fact]
        public void TokenTheLegacyServiceRefusesIsLoggedAndSignInComesBack()
        {
            using var run = new AppRun();
            var login = (LoginView)Application.Current.MainPage;

            // The completion handler runs on the phone's loop because it replaces the UI. The
            // quoted user, password and location string is rejected by the service, so a null
            // token is logged. The main page then passes through a NavigationPage back to the
            // LoginView.
            run.Phone.Loop.Invoke(() => login.OnAuthenticationCompleted(true, "'jdoe','stale-password','1'"));

            Assert.True(run.Until(() => Application.Current.MainPage is NavigationPage));
            Assert.Contains(run.State.Log, line => line.Contains("null token returned for user jdoe"));
            Assert.Contains("== LoginView ==", run.WaitFor("== LoginView =="));
        }

        [Fact]
        public void LogoutClearsCredentialsStopsTimerAndNextStartAsksAgain()
        {
            using var run = new AppRun();
            run.SignIn();

            // Logout empties the APPNAME credential set. That is why the following Start finds
            // nothing to restore and shows sign-in.
            var shown = run.Tap("Logout");

            Assert.Contains("== LoginView ==", shown);
            Assert.Empty(new SecurityStore().GetCredentials(App.APPNAME));
            Assert.Contains("== LoginView ==", run.Start());
        }

        [Fact]
        public void SignInTokenEncryptedWithThePublicKeyDecrypts()
        {
            var cert = SecurityTokenService.GetCertificate("evrafen.com.pfx");
            // Only the public key encrypts here, with OAEP SHA-1. Decryption succeeds only if
            // DecryptDataOaepSha1 uses the same certificate's private key and the same padding. A
            // different padding mode would make the round trip fail.
            var encrypted = cert.GetRSAPublicKey().Encrypt(Encoding.UTF8.GetBytes("'jdoe','Passw0rd!','1'"), RSAEncryptionPadding.OaepSHA1);

            var decrypted = SecurityTokenService.DecryptDataOaepSha1(cert, encrypted);

            Assert.Equal("'jdoe','Passw0rd!','1'", Encoding.UTF8.GetString(decrypted));
        }
    }
}

/*
 * Drives the running app through its login screens with scripted UI commands and checks the
 * messages, scene changes and saved state that follow. Each test starts the app through the shared
 * fixture. Usually it first creates an account on the server with SignUpAccount, then sends
 * "type", "click" and "toggle" commands to app.Do and reads labels back with Text, Value or
 * WaitForText. Starting again with clearPrefs false keeps what the previous run stored, which is
 * how the remember-me and expiry tests observe a second launch. Tests that change server or
 * process state put it back in finally blocks, because the next test in the collection shares the
 * same fixture.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UIElements.StandIn;
using Xunit;

namespace Cardioscape.Tests
{
    /// <summary>
    /// The "app" collection makes xUnit run these tests one after another with a single shared
    /// AppFixture, so whatever one test leaves behind is seen by the next.
    /// </summary>
    [Collection("app")]
    public class LoginTests
    {
        private readonly AppFixture app;

        public LoginTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// True once the gallery scene is the active one, or once the engine log names it in
        /// quotes; either sign counts as the gallery having opened, and the result is whatever
        /// WaitUntil reports for this condition.
        /// </summary>
        private bool GalleryOpened() => app.Player.WaitUntil(() =>
            SceneManager.GetActiveScene().name == "DravinorGallery" ||
            EngineLoop.Log.Any(line => line.Contains("'DravinorGallery'")));

        /// <summary>
        /// Types both fields before the click so the click sees both values; nothing is awaited
        /// here, and callers wait on a message or on GalleryOpened.
        /// </summary>
        private void LogIn(string email, string password)
        {
            app.Do($"type login-email-input {email}", $"type login-password-input {password}", "click login-button");
        }

        [Fact]
        public void SignUpChecksItsFieldsThenCreatesTheAccount()
        {
            app.Start();
            // Only the email is typed before the first click, so the form rejects it locally and
            // Text can be read at once.
            app.Do("click signup-navigate-button", "type signup-email-input new.user@heart.example", "click signup-button");
            Assert.Equal("Please enter all required fields", app.Text("signup-error-message"));

            // Every field is filled but the confirmation differs from the password, which gives
            // the mismatch message instead of the missing-fields one.
            app.Do("type signup-password-input long-enough-1", "type signup-confirm-password-input other-pass-2",
                "type signup-first-name-input Ada", "type signup-last-name-input Lee", "type signup-display-name-input Dr Lee",
                "click signup-button");
            Assert.Equal("Password and confirm password not match", app.Text("signup-error-message"));

            // With the confirmation matching, sign-up goes to the server. Success is shown on the
            // login screen's label, and WaitForText is needed because the reply arrives later.
            app.Do("type signup-confirm-password-input long-enough-1", "click signup-button");
            Assert.True(app.WaitForText("login-error-message", "Sign up successful!"));

            // The fields are not retyped, so submitting again sends the same email a second time
            // and the server answers with an "already" message.
            app.Do("click signup-navigate-button", "click signup-button");
            Assert.True(app.WaitForText("signup-error-message", "already"));
        }

        [Fact]
        public void LogInShowsTheServersDetailOrOpensTheGallery()
        {
            // The account exists before the app starts; the returned password is used below for
            // the successful login.
            var password = app.SignUpAccount("login.user@heart.example");
            app.Start();
            // An empty form is rejected without a request, so its message is there immediately.
            app.Do("click login-button");
            Assert.Equal("Please enter your email and password", app.Text("login-error-message"));

            // A wrong password goes to the server, and the label shows the detail the server sends
            // back.
            LogIn("login.user@heart.example", "wrong-password");
            Assert.True(app.WaitForText("login-error-message", "Incorrect"));

            // The gallery replaces the login screen in the frame that shows the message, so the
            // message is read from its label afterwards.
            var message = app.Find<UnityEngine.UIElements.Label>("login-error-message");
            LogIn("login.user@heart.example", password);
            Assert.True(GalleryOpened());
            Assert.Contains("Logged in successfully!", message.text);
        }

        [Fact]
        public void ResetPasswordWithTheMailedCode()
        {
            // The account must exist before the reset so a code can be sent for it.
            app.SignUpAccount("reset.user@heart.example");
            app.Start();
            app.Do("click reset-password-navigate-button", "click send-code-button");
            Assert.Equal("Please enter your email.", app.Text("send-code-error-message"));
            app.Do("type reset-password-email-input reset.user@heart.example", "click send-code-button");
            Assert.True(app.WaitForText("send-code-error-message", "Code sent!"));
            // Resetting with the new password still empty is rejected before any code is checked.
            app.Do("click reset-password-button");
            Assert.Equal("Please enter a new password.", app.Text("reset-password-error-message"));
            // The server writes the code to its console on a line that mentions the email. The
            // last such line is taken and its last space-separated word is the code, so an older
            // code for the same address is ignored.
            var code = app.Server.Console.Last(line => line.Contains("reset.user@heart.example")).Split(' ').Last();

            app.Do($"type reset-password-code-input {code}", "type reset-password-password-input brand-new-pass", "click reset-password-button");
            Assert.True(app.WaitForText("reset-password-error-message", "Reset password successful!"));

            // Returns to the login screen through its second navigate button; logging in with the
            // new password shows the reset took effect.
            app.Do("click login-navigate-button2");
            LogIn("reset.user@heart.example", "brand-new-pass");
            Assert.True(GalleryOpened());
        }

        [Fact]
        public void RememberMeLogsInByItselfOnTheNextStart()
        {
            var password = app.SignUpAccount("remember.user@heart.example");
            app.Start();
            // Turning on the cache toggle before logging in is what makes this login be saved.
            app.Do("toggle cache-toggle");
            LogIn("remember.user@heart.example", password);
            Assert.True(GalleryOpened());

            // clearPrefs false keeps what the first run stored, so this start can log in without
            // any input.
            app.Start(clearPrefs: false);
            // The saved email is put back into its field, and the gallery opens without a click.
            Assert.Equal("remember.user@heart.example", app.Value("login-email-input"));
            Assert.True(GalleryOpened());
            // The saved login has no active workspace: the gallery opens the one every user shares.
            Assert.True(app.Player.WaitUntil(() => UiDriver.Find("gallery-workspace-dropdown") != null &&
                app.Value("gallery-workspace-dropdown") == "Digital Cardiac Specimen Repository" && Dravinor.AppSession.CurrentWorkspace?.IsLoaded == true));
        }

        [Fact]
        public void WithoutRememberMeTheNextStartWaitsForALogIn()
        {
            var password = app.SignUpAccount("forget.user@heart.example");
            app.Start();
            LogIn("forget.user@heart.example", password);
            Assert.True(GalleryOpened());

            app.Start(clearPrefs: false);
            // Waits a second so an automatic login, had one started, would have shown up in the
            // field or the log.
            app.Player.Wait(1);
            Assert.Equal(string.Empty, app.Value("login-email-input"));
            Assert.DoesNotContain(EngineLoop.Log, line => line.Contains("'DravinorGallery'"));
        }

        [Fact]
        public void AnExpiredSavedTokenIsNotUsed()
        {
            var password = app.SignUpAccount("expiry.user@heart.example");
            // Tokens live one second while this login saves one. The finally block restores an
            // hour even when an assertion fails, so later tests get normal tokens.
            app.Server.TokenLifetime = TimeSpan.FromSeconds(1);
            try
            {
                app.Start();
                app.Do("toggle cache-toggle");
                LogIn("expiry.user@heart.example", password);
                Assert.True(GalleryOpened());
            }
            finally
            {
                app.Server.TokenLifetime = TimeSpan.FromHours(1);
            }
            // Sleeping 1.5 seconds of real time, past the one-second lifetime, leaves the saved
            // token expired before the next start.
            Thread.Sleep(1500);

            app.Start(clearPrefs: false);
            // Half a second for the app to read the saved login; the empty email field and the
            // gallery never being named show it was not used.
            app.Player.Wait(0.5);
            Assert.Equal(string.Empty, app.Value("login-email-input"));
            Assert.DoesNotContain(EngineLoop.Log, line => line.Contains("'DravinorGallery'"));
        }

        [Fact]
        public void EnvironmentFilePrefillsTheLoginFields()
        {
            // A .env file in the fixture's working directory is read at startup. The password is
            // quoted in the file but must reach the field without its quotes.
            var envFile = Path.Combine(AppFixture.WorkDir, ".env");
            File.WriteAllText(envFile, "OBVANEX_USERNAME=prefill@heart.example\nOBVANEX_PASSWORD=\"prefilled-pass\"\n");
            try
            {
                app.Start();
                Assert.Equal("prefill@heart.example", app.Value("login-email-input"));
                Assert.Equal("prefilled-pass", app.Value("login-password-input"));
            }
            finally
            {
                // The file is removed and both variables are cleared, in case loading the file put
                // them into this process's environment where they could prefill later starts.
                File.Delete(envFile);
                Environment.SetEnvironmentVariable("OBVANEX_USERNAME", null);
                Environment.SetEnvironmentVariable("OBVANEX_PASSWORD", null);
            }
        }

        [Fact]
        public void DeleteAccountOnlyShowsItsNotice()
        {
            app.Start();
            // The request count is taken before any action, so the last assertion shows the delete
            // page sent nothing.
            int requests = app.Server.RequestCount;
            app.Do("click delete-account-navigate-button", "click delete-account-button");
            Assert.Equal("Please enter your email.", app.Text("delete-account-error-message"));
            app.Do("type delete-account-email-input someone@heart.example", "click delete-account-button");
            // Half a second gives any request the click might start time to be counted.
            app.Player.Wait(0.5);
            Assert.Equal("Account deletion is temporarily disabled.", app.Text("delete-account-error-message"));
            Assert.Equal(requests, app.Server.RequestCount);
        }
    }
}

/*
 * Tests the welcome flows before sign-in: sign-up, log-in for owners and team members, and
 * password recovery and reset. Each flow is checked on its success path and for the message shown
 * when the input or the backend is refused. Helpers launch the app, fresh or with a kept DataDir,
 * and navigate by pressing buttons by their text. OpenReset also pulls the mailed six-digit code
 * from the backend's outbox. Backend calls made beside the UI confirm what the app did, such as an
 * account that exists, a stored company name or an unchanged password.
 */
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Pages.DashboardPages;
using CalvaLio.Pages.DashboardPages.CustomerPages;
using CalvaLio.Pages.WelcomePages;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests
{
    public class WelcomeTests
    {
        static string T(string key) => Utility.Translate(key);

        /// <summary>
        /// The password entry is nested in the CreatePasswordField control on the sign-up and reset
        /// pages.
        /// </summary>
        static Entry PasswordOf(Element page) => Get<Entry>(Get<CreatePasswordField>(page, "CreatePasswordEntry"), "PasswordEntry");

        // Home behind whatever a new owner is asked first (the country).
        static bool AtHome() => Application.Current.MainPage is MainPage main && ((NavigationPage)main.Detail).CurrentPage is CustomerPage;

        static Task<string> TextOf(Entry entry) => Ui(() => entry.Text);

        /// <summary>
        /// Without a dataDir the launch is fresh. With DataDir the previous run's stored
        /// properties, such as the remembered email, are kept.
        /// </summary>
        static async Task<LogInPage> OpenLogIn(string dataDir = null)
        {
            await Launch(dataDir);
            await Press(() => Current, "LogIn");
            return await WaitFor(() => Current as LogInPage);
        }

        static async Task LogIn(LogInPage page, string user, string password)
        {
            // A null user skips typing and leaves whatever the page filled in.
            if (user != null)
                await Type(Get<Entry>(page, "EmailOrUsernameEntry"), user);
            await Type(Get<Entry>(page, "PasswordEntry"), password);
            await Press(() => page, "LogIn");
        }

        static async Task<RecoverPasswordPage> OpenRecover()
        {
            var logIn = await OpenLogIn();
            await Press(() => logIn, "ForgotPasswordWithQuestionMark");
            return await WaitFor(() => Current as RecoverPasswordPage);
        }

        static async Task<(ResetPasswordPage, string)> OpenReset(string email)
        {
            var recover = await OpenRecover();
            await Type(Get<Entry>(recover, "EmailEntry"), email);
            await Press(() => recover, "SendEmail");
            var reset = await WaitFor(() => Current as ResetPasswordPage);
            // The doubled braces in the interpolated string become the regex quantifier {6},
            // capturing the six-digit code from the reset mail sent to this exact address.
            return (reset, Backend.WaitForOutbox($"MAIL to {Regex.Escape(email)}: Your password reset code\\n.*?(\\d{{6}})"));
        }

        [Fact]
        public async Task SignUpShowsTermsMailsVerificationLinkAndRemembersEmailForLogIn()
        {
            await Launch();
            await Press(() => Current, "SignUp");
            var page = await WaitFor(() => Current as SignUpPage);
            await Press(() => page, "PrivacyPolicyAndTermsOfService");
            var terms = await WaitFor(() => Current as TermsPage);
            // Done sits in the terms page's title view, not its body; pressing it returns to the
            // sign-up page.
            await Press(() => NavigationPage.GetTitleView(terms), "Done");
            await WaitFor(() => Current == page);

            var email = Backend.NewEmail();
            await Type(Get<Entry>(page, "EmailEntry"), email);
            await Type(Get<Entry>(page, "NameEntry"), "Corner Cafe");
            await Type(PasswordOf(page), "Secret12");
            await Press(() => page, "SignUp");
            var popup = await WaitFor(() => Popup as MessagePopup);
            var (header, message) = await Ui(() => (popup.Header, popup.Message));
            Assert.Equal(T("VerificationNeeded"), header);
            Assert.Contains(email, message);
            await Press(() => popup, "Close");
            // The log-in page is accepted only once the popup is gone, so a LogInPage under a
            // still-open popup does not count yet.
            var logIn = await WaitFor(() => Popup == null ? Current as LogInPage : null);
            Assert.Equal(email, await TextOf(Get<Entry>(logIn, "EmailOrUsernameEntry")));

            // The link is on the second line after the mail's header line. The app never follows
            // it, so the test opens it to verify the account.
            var link = Backend.WaitForOutbox($"MAIL to {Regex.Escape(email)}[^\\n]*\\n.*\\n(http\\S*/verify\\?code=\\w+)");
            using (var client = new HttpClient())
                await client.GetStringAsync(link);
            var token = (string)(await Backend.Call(HttpMethod.Post, "/login", new { EmailOrUsername = email, Password = "Secret12" }))["token"];
            // The company name typed on the form is the one the backend stores.
            Assert.Equal("Corner Cafe", (string)(await Backend.Call(HttpMethod.Get, "/analytic", token: token))["companyName"]);

            // Relaunching with DataDir shows that the signed-up email is kept for the next log-in.
            logIn = await OpenLogIn(DataDir);
            Assert.Equal(email, await TextOf(Get<Entry>(logIn, "EmailOrUsernameEntry")));
        }

        /// <summary>
        /// {new} becomes an unused address and {taken} one registered first. Secret1 (seven
        /// characters), Secretpass (no digit) and 12345678 (no letter) are refused, while the
        /// eight-character Secret12 is accepted in the sign-up test above.
        /// </summary>
        [Theory]
        [InlineData("", "Corner Cafe", "Secret123", "FieldCannotBeEmpty")]
        [InlineData("{new}", " ", "Secret123", "FieldCannotBeEmpty")]
        [InlineData("owner@shop", "Corner Cafe", "Secret123", "EmailFormatIncorrect")]
        [InlineData("{new}", "Corner Cafe", "Secret1", "PasswordDoesNotMeetRequirements")]
        [InlineData("{new}", "Corner Cafe", "Secretpass", "PasswordDoesNotMeetRequirements")]
        [InlineData("{new}", "Corner Cafe", "12345678", "PasswordDoesNotMeetRequirements")]
        [InlineData("{taken}", "Corner Cafe", "Secret123", "Code102")]
        public async Task SignUpShowsWhyItRefusesTheInput(string email, string name, string password, string key)
        {
            var address = email == "{new}" || email == "{taken}" ? Backend.NewEmail() : email;
            if (email == "{taken}")
                await Backend.NewOwner(address);
            await Launch();
            await Press(() => Current, "SignUp");
            var page = await WaitFor(() => Current as SignUpPage);
            await Type(Get<Entry>(page, "EmailEntry"), address);
            await Type(Get<Entry>(page, "NameEntry"), name);
            await Type(PasswordOf(page), password);
            await Press(() => page, "SignUp");
            await WaitFor(() => Shows(page, T(key)));
            Assert.Same(page, await Ui(() => Current));
            Assert.Null(await Ui(() => Popup));
            if (email == "{new}")
                Assert.Equal(106, (int)(await Backend.Call(HttpMethod.Post, "/password/recover", new { Email = address }))["code"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task LogInOpensHomeForOwnerByEmailAndTeamMemberByUsername(bool teamMember)
        {
            var user = Backend.NewEmail();
            var token = await Backend.NewOwner(user);
            if (teamMember)
            {
                // A team member logs in by username: "team." plus eight hex characters, created
                // under the owner's token.
                user = "team." + System.Guid.NewGuid().ToString("N").Substring(0, 8);
                await Backend.Call(HttpMethod.Post, "/subusers", new { Username = user, Name = "Sam", Password = "Team1234" }, token);
            }
            var page = await OpenLogIn();
            await LogIn(page, user, teamMember ? "Team1234" : "Secret123");
            await WaitFor(AtHome);
            // Whichever identifier was used, email or username, is remembered under the Email
            // property.
            Assert.Equal(user, await Ui(() => Application.Current.Properties["Email"]));
        }

        /// <summary>
        /// The data show the split: input with an @ gets the email-format message, and input
        /// without one is checked as a username. As a username, two characters are too short and an
        /// underscore is not allowed.
        /// </summary>
        [Theory]
        [InlineData("", "Secret123", "FieldCannotBeEmpty")]
        [InlineData("team.member", " ", "FieldCannotBeEmpty")]
        [InlineData("owner@shop", "Secret123", "EmailFormatIncorrect")]
        [InlineData("ab", "Secret123", "UsernameLengthError")]
        [InlineData("team_member", "Secret123", "UsernameCharacterError")]
        public async Task LogInChecksTheFieldsBeforeCalling(string user, string password, string key)
        {
            var page = await OpenLogIn();
            await LogIn(page, user, password);
            await WaitFor(() => Shows(page, T(key)));
            Assert.Same(page, await Ui(() => Current));
        }

        [Fact]
        public async Task FailedLogInShowsWrongPasswordKeepsRememberedEmailAndEmptyingTheFieldForgetsIt()
        {
            var email = Backend.NewEmail();
            await Backend.NewOwner(email);
            await Launch();
            // Puts a remembered email straight into the app properties, so the next launch with
            // DataDir starts with it.
            await Ui(() => { Application.Current.Properties["Email"] = email; return Application.Current.SavePropertiesAsync(); });

            var page = await OpenLogIn(DataDir);
            await LogIn(page, "other@shop.test", "Secret123");
            // An address with no account gives Code101.
            await WaitFor(() => Shows(page, T("Code101")));

            page = await OpenLogIn(DataDir);
            var entry = Get<Entry>(page, "EmailOrUsernameEntry");
            // The failed log-in did not replace the remembered email.
            Assert.Equal(email, await TextOf(entry));
            await Type(entry, "");
            // Properties are saved explicitly so the emptied field is persisted before the
            // relaunch.
            await Ui(() => Application.Current.SavePropertiesAsync());
            page = await OpenLogIn(DataDir);
            Assert.True(string.IsNullOrEmpty(await TextOf(Get<Entry>(page, "EmailOrUsernameEntry"))));
        }

        [Fact]
        public async Task LogInBeforeVerifyingShowsVerificationPopup()
        {
            var email = Backend.NewEmail();
            // The account is created through the backend and never verified.
            await Backend.Call(HttpMethod.Post, "/signup", new { Email = email, Name = "Corner Cafe", Password = "Secret123" });
            var page = await OpenLogIn();
            await LogIn(page, email, "Secret123");
            var popup = await WaitFor(() => Popup as MessagePopup);
            Assert.Equal((T("VerificationNeeded"), T("Code202")), await Ui(() => (popup.Header, popup.Message)));
            Assert.Same(page, await Ui(() => Current));
        }

        [Fact]
        public async Task LogInThatGetsNoAnswerShowsTechnicalProblem()
        {
            var page = await OpenLogIn();
            // Offline wraps both the attempt and the wait, so the message must appear while the
            // backend cannot be reached.
            await Offline(async () =>
            {
                await LogIn(page, Backend.NewEmail(), "Secret123");
                await WaitFor(() => Shows(page, T("TechnicalProblemOccured")));
            });
        }

        [Fact]
        public async Task RecoverMailsCodeWithWhichResetSetsNewPassword()
        {
            var email = Backend.NewEmail();
            await Backend.NewOwner(email);
            var (reset, code) = await OpenReset(email);
            await Type(Get<Entry>(reset, "CodeEntry"), code);
            await Type(PasswordOf(reset), "NewSecret1");
            await Press(() => reset, "Update");
            var popup = await WaitFor(() => Popup as MessagePopup);
            Assert.Equal(T("Updated"), await Ui(() => popup.Header));
            await Press(() => popup, "Close");

            var logIn = await WaitFor(() => Popup == null ? Current as LogInPage : null);
            await LogIn(logIn, email, "NewSecret1");
            await WaitFor(AtHome);
        }

        /// <summary>
        /// "teammate" has no @, so it is taken as a team member's username and answered with
        /// instructions instead of a code.
        /// </summary>
        [Theory]
        [InlineData("", "FieldCannotBeEmpty")]
        [InlineData("teammate", "TeamMemberResetPasswordInstruction")]
        [InlineData("owner@shop", "EmailFormatIncorrect")]
        [InlineData("nobody@shop.test", "Code106")]
        public async Task RecoverShowsWhyItSendsNoCode(string email, string key)
        {
            var page = await OpenRecover();
            await Type(Get<Entry>(page, "EmailEntry"), email);
            await Press(() => page, "SendEmail");
            await WaitFor(() => Shows(page, T(key)));
            Assert.Same(page, await Ui(() => Current));
        }

        /// <summary>
        /// {mailed} uses the real mailed code with a password that has no upper case letter or
        /// digit; 000000 is a wrong code.
        /// </summary>
        [Theory]
        [InlineData("", "NewSecret1", "FieldCannotBeEmpty")]
        [InlineData("{mailed}", "newsecret", "PasswordDoesNotMeetRequirements")]
        [InlineData("000000", "NewSecret1", "Code105")]
        public async Task ResetShowsWhyItKeepsThePassword(string code, string password, string key)
        {
            var email = Backend.NewEmail();
            await Backend.NewOwner(email);
            var (page, mailed) = await OpenReset(email);
            await Type(Get<Entry>(page, "CodeEntry"), code == "{mailed}" ? mailed : code);
            await Type(PasswordOf(page), password);
            await Press(() => page, "Update");
            await WaitFor(() => Shows(page, T(key)));
            // Log-in with the old password still returns 0, so the refused reset left it
            // unchanged.
            Assert.Equal(0, (int)(await Backend.Call(HttpMethod.Post, "/login", new { EmailOrUsername = email, Password = "Secret123" }))["code"]);
        }
    }
}

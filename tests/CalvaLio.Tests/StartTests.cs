/*
 * Checks the start path across launches: a fresh launch shows the welcome page. Once an owner has
 * signed in, relaunching with the kept DataDir opens the main page straight on the customer list,
 * with the version label in the menu.
 */
using System.Threading.Tasks;
using CalvaLio.Pages.DashboardPages;
using CalvaLio.Pages.DashboardPages.CustomerPages;
using CalvaLio.Pages.WelcomePages;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task LauncherShowsWelcomeSignedOutAndMainPageSignedInAcrossRestarts()
        {
            await Launch();
            await WaitFor(() => Current is WelcomePage);

            var email = Backend.NewEmail();
            await Backend.NewOwner(email);
            await LaunchSignedIn(email);

            await Launch(DataDir);
            var main = await WaitFor(() => Application.Current.MainPage as MainPage);
            Assert.IsType<CustomerPage>(((NavigationPage)main.Detail).CurrentPage);
            Assert.Equal("App version 1", Get<Label>(main.Master, "VersionLabel").Text);
        }
    }
}

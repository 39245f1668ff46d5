/*
 * Tests the team member pages: adding a member through the form, the reasons a new member is
 * refused, renaming a member, changing a member's password, and deleting after a typed
 * confirmation. Each test signs in a new shop through SmsTests.SignedInShop. Members are created
 * either through the form (AddMember) or directly through the backend (OwnerWithMember), then
 * found in the list and opened by username. The backend's subuser login code checks the outcome,
 * with 0 expected for the member's current password.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Pages.DashboardPages.TeamMembersPages;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;
using static CalvaLio.Tests.Droid;

namespace CalvaLio.Tests
{
    public class TeamTests
    {
        /// <summary>
        /// A fixed prefix plus eight hex characters of a new GUID keeps names unique across runs,
        /// e.g. jan.de-vries.1a2b3c4d. The dot and hyphen are accepted, unlike the underscore
        /// refused in the theory below.
        /// </summary>
        static string NewUsername() => "jan.de-vries." + Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// Reads only the first page of the owner's members; the refusal test expects it to be
        /// empty.
        /// </summary>
        static async Task<JArray> Members(string token) => (JArray)(await Backend.Call(HttpMethod.Get, "/subusers?page=1", null, token))["subusers"];

        /// <summary>
        /// Sent without an owner token; the returned code is what the tests compare.
        /// </summary>
        static async Task<int> LogInMember(string username, string password) =>
            (int)(await Backend.Call(HttpMethod.Post, "/login?isSubuser=true", new { Username = username, Password = password }))["code"];

        static ListView Rows(Page list) => Get<ListView>(list, "SubusersListView");

        static async Task<TeamMemberPage> OpenMember(TeamMemberListPage list, string username)
        {
            // Waits until the member appears among the list's items, then taps that row.
            var member = await WaitFor(() => Rows(list).ItemsSource.Cast<SubuserModel>().FirstOrDefault(s => s.Username == username));
            await TapRow(Rows(list), member);
            return await WaitFor(() => Current as TeamMemberPage);
        }

        static async Task<(string username, TeamMemberListPage list)> OwnerWithMember()
        {
            var token = await SmsTests.SignedInShop();
            var username = NewUsername();
            // The member is created before the list page opens, so the list must show it once
            // loaded.
            await Backend.Call(HttpMethod.Post, "/subusers", new { Username = username, Name = "Ann Lee", Password = "Member123" }, token);
            return (username, await Open<TeamMemberListPage>(MenuItemType.TeamMembers));
        }

        static async Task<NewTeamMemberPage> AddMember(string username, string name, string password)
        {
            var list = await Open<TeamMemberListPage>(MenuItemType.TeamMembers);
            // Waiting for the empty label relies on the new shop having no members and on the list
            // having loaded before Create is pressed.
            await WaitFor(() => Get<Label>(list, "EmptyLabel").IsVisible);
            await Press(Get<Button>(list, "CreateButton"));
            var page = await WaitFor(() => Current as NewTeamMemberPage);
            await Type(Get<Entry>(page, "UsernameEntry"), username);
            await Type(Get<Entry>(page, "NameEntry"), name);
            // The password entry sits inside the CreatePasswordField control.
            await Type(Get<Entry>(Get<CreatePasswordField>(page, "CreatePasswordEntry"), "PasswordEntry"), password);
            await Press(Get<Button>(page, "SubmitButton"));
            // Returns right after Submit; callers wait for the outcome themselves.
            return page;
        }

        [Fact]
        public async Task NewTeamMemberIsAddedListedAndCanLogIn()
        {
            await SmsTests.SignedInShop();
            var username = NewUsername();

            await AddMember(username, "Ann Lee", "Member123");

            var list = await WaitFor(() => Current as TeamMemberListPage);
            await WaitFor(() => Rows(list).ItemsSource.Cast<SubuserModel>().Any(s => s.Username == username && s.Name == "Ann Lee") && !Get<Label>(list, "EmptyLabel").IsVisible);
            Assert.Equal(0, await LogInMember(username, "Member123"));
        }

        /// <summary>
        /// The cases are an empty username, a two-letter one, one with an underscore, and a
        /// password of lower-case letters only. Null stands for a username already taken by another
        /// owner's member, which gives Code103.
        /// </summary>
        [Theory]
        [InlineData("", "Ann Lee", "Member123", "FieldCannotBeEmpty")]
        [InlineData("an", "Ann Lee", "Member123", "UsernameLengthError")]
        [InlineData("jan_v", "Ann Lee", "Member123", "UsernameCharacterError")]
        [InlineData("jan.v", "Ann Lee", "members", "PasswordDoesNotMeetRequirements")]
        [InlineData(null, "Ann Lee", "Member123", "Code103")]
        public async Task NewTeamMemberIsRefusedWithTheReason(string username, string name, string password, string errorKey)
        {
            var token = await SmsTests.SignedInShop();
            if (username == null)
            {
                username = NewUsername();
                // The taken name belongs to a member of a different, new owner, so usernames must
                // be unique across shops, not just within one.
                await Backend.Call(HttpMethod.Post, "/subusers", new { Username = username, Name = "First", Password = "Member123" }, await Backend.NewOwner(Backend.NewEmail()));
            }

            var page = await AddMember(username, name, password);

            // After a refusal the form stays open with Submit enabled again, and nothing reaches
            // the owner's member list.
            await WaitFor(() => Shows(page, Utility.Translate(errorKey)) && Get<Button>(page, "SubmitButton").IsEnabled);
            Assert.Same(page, await Ui(() => Current));
            Assert.Empty(await Members(token));
        }

        [Fact]
        public async Task TeamMemberIsRenamedAndGivenANewPassword()
        {
            var (username, list) = await OwnerWithMember();
            var page = await OpenMember(list, username);
            Assert.Equal(username, await Ui(() => Get<Label>(page, "UsernameLabel").Text));

            await Press(() => page, "\uf304");
            var rename = await WaitFor(() => Popup as EntryPopup);
            // The rename popup starts out holding the current name.
            Assert.Equal("Ann Lee", await Ui(() => rename.Text));
            await Type(Get<Entry>(rename, "PopupEntry"), "Ann Smith");
            await Press(() => rename, "Submit");
            await WaitFor(() => Get<Label>(page, "NameLabel").Text == "Ann Smith" && Popup == null);

            await Press(() => page, "ChangePassword");
            var popup = await WaitFor(() => Popup as CreatePasswordPopup);
            var entry = Get<Entry>(Get<CreatePasswordField>(popup, "CreatePasswordEntry"), "PasswordEntry");
            // "short" is refused inside the popup itself; the same entry is then retyped with a
            // valid password.
            await Type(entry, "short");
            await Press(() => popup, "Submit");
            await WaitFor(() => Shows(popup, Utility.Translate("PasswordDoesNotMeetRequirements")));
            await Type(entry, "NewPass99");
            await Press(() => popup, "Submit");

            await WaitFor(() => Current is TeamMemberListPage && Rows(list).ItemsSource.Cast<SubuserModel>().Any(s => s.Name == "Ann Smith"));
            Assert.Equal(0, await LogInMember(username, "NewPass99"));
            // The new password logs the member in (0), while the old one now gets 101.
            Assert.Equal(101, await LogInMember(username, "Member123"));
        }

        [Fact]
        public async Task TeamMemberIsDeletedOnlyAfterTypingDelete()
        {
            var (username, list) = await OwnerWithMember();
            var page = await OpenMember(list, username);

            await Press(() => page, "DeleteAccount");
            await Press(() => Popup as ConfirmationPopup, "Continue");
            var confirm = await WaitFor(() => Popup as EntryPopup);
            await Type(Get<Entry>(confirm, "PopupEntry"), "delete");
            // Lower-case "delete" leaves Confirm disabled; only the exact upper-case word enables
            // it.
            Assert.False(await Ui(() => ButtonOf(confirm, "Confirm").IsEnabled));
            await Type(Get<Entry>(confirm, "PopupEntry"), "DELETE");
            await Press(() => confirm, "Confirm");

            await WaitFor(() => Current is TeamMemberListPage && Get<Label>(list, "EmptyLabel").IsVisible);
        }
    }
}

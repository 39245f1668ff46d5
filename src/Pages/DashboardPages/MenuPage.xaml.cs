/*
 * Builds the side navigation menu, highlights the current entry and forwards choices to the app's
 * root page for navigation. The constructor picks the entries by account type, selects Home and
 * attaches one selection handler. That handler confirms logout in a popup and recolours the chosen
 * row. GoToPage lets other code select and open an entry from outside the menu.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Models;
using CalvaLio.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VersionAndBuildNumber.DependencyServices;


namespace CalvaLio.Pages.DashboardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {

        /// <summary>
        /// The entries shown in the list, fixed at construction; GoToPage looks entries up here by
        /// type.
        /// </summary>
        List<HomeMenuItem> _menuItems;
        /// <summary>
        /// Holds the highlighted entry so its colour can be cleared on the next choice and the
        /// selection restored after a logout prompt.
        /// </summary>
        HomeMenuItem _lastSelectedItem;

        /// <summary>
        /// Null when the application's main page is not a MainPage, so each NavigateFromMenu call
        /// here depends on that.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            InitializeComponent();



            // Subusers get a shorter list without the Sms, TeamMembers and AllCustomers entries.
            if (!Utility.IsSubuser())
            {
                _menuItems = new List<HomeMenuItem>
                {
                    new HomeMenuItem { Id = MenuItemType.Home, Title = Utility.Translate("Home") ?? "", ShowStar = true},
                    new HomeMenuItem {Id = MenuItemType.Profile, Title = Utility.Translate("Profile")},
                    new HomeMenuItem() { Id = MenuItemType.Rewards, Title = Utility.Translate("LoyaltyRewards")},
                    new HomeMenuItem { Id = MenuItemType.Sms, Title = Utility.Translate("SmsText")},
                    new HomeMenuItem { Id = MenuItemType.TeamMembers, Title = Utility.Translate("TeamMembers")},
                    new HomeMenuItem { Id = MenuItemType.AllCustomers, Title = Utility.Translate("AllCustomers")},
                    new HomeMenuItem { Id = MenuItemType.Subscription, Title = Utility.Translate("Subscription")},
                    new HomeMenuItem { Id = MenuItemType.LogOut, Title = Utility.Translate("LogOut")}
                };
            }
            else
            {
                _menuItems = new List<HomeMenuItem>
                {
                    new HomeMenuItem { Id = MenuItemType.Home, Title = Utility.Translate("Home") + " ★"},
                    new HomeMenuItem {Id = MenuItemType.Profile, Title = Utility.Translate("Profile")},
                    new HomeMenuItem() { Id = MenuItemType.Rewards, Title = Utility.Translate("LoyaltyRewards")},
                    new HomeMenuItem { Id = MenuItemType.Subscription, Title = Utility.Translate("Subscription")},
                    new HomeMenuItem { Id = MenuItemType.LogOut, Title = Utility.Translate("LogOut")}
                };

            }

            VersionLabel.Text = "App version " + DependencyService.Get<IAppVersionAndBuild>().GetBuildNumber();

            LogoImage.Source = "resource://CalvaLio.Droid.Resources.Images.SnapLogo.svg";

            ListViewMenu.ItemsSource = _menuItems;


            // Home is present in both lists, so First always finds an entry here.
            _lastSelectedItem = _menuItems.First(m => m.Id == MenuItemType.Home);

            _lastSelectedItem.SelectedColor = (Color)Application.Current.Resources["Gray"];

            ListViewMenu.SelectedItem = _lastSelectedItem;

            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                var item = (HomeMenuItem)e.SelectedItem;
                // LogOut does not navigate or take the highlight; only the confirmed popup action
                // logs out.
                if (item.Id == MenuItemType.LogOut)
                {
                    await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
                    {
                        AccountServices.Logout(false);
                    })
                    {
                        Header = Utility.Translate("LogOut"),
                        Message = Utility.Translate("LogOutConfirmation"),
                        SubmitButtonText = Utility.Translate("Continue"),
                        SubmitButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
                    });

                    // PushAsync completes once the popup is shown, so the previous page's entry is
                    // reselected while the popup is still open.
                    ListViewMenu.SelectedItem = _lastSelectedItem;

                    return;
                }

                // The previous row is made transparent before the new one turns gray, so only one
                // row stays highlighted.
                if (_lastSelectedItem != null)
                    _lastSelectedItem.SelectedColor = Color.Transparent;

                item.SelectedColor = (Color)Application.Current.Resources["Gray"];


                _lastSelectedItem = item;



                await RootPage.NavigateFromMenu(item.Id);
            };


        }



        public async Task GoToPage(MenuItemType menuItem)
        {
            // First throws if the type has no entry, such as TeamMembers for a subuser.
            ListViewMenu.SelectedItem = _menuItems.First(m => m.Id == menuItem);

            await RootPage.NavigateFromMenu(menuItem);
        }


        private void Email_Tapped(object sender, EventArgs e)
        {

            // Opens the device's mail handler with the recipient and subject prefilled through a
            // mailto URI.
            Device.OpenUri(new Uri("mailto:team@contact.example?subject=Hello CalvaLio"));
        }

    }
}

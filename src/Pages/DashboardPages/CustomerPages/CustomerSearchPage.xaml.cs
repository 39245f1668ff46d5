/*
 * Lets a user search customers by name and/or phone, lists the results, and opens a profile page
 * for a tapped customer. A button click validates the fields, starts again at page 1, stores the
 * search terms and replaces the list contents. When the last row scrolls into view, the next page
 * is fetched with the stored terms and appended. The shared _isLoading flag and _page counter tie
 * the two paths together, so a page fetch starts only when no request is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.CustomerPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerSearchPage : ContentPage
    {
        private Func<string, Task> _onSelect;
        /// <summary>
        /// True while either the search or the paging request is awaiting, so that ItemAppearing
        /// starts no second request in the meantime.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// One-based page number sent to SearchCustomers; each new search resets it to 1.
        /// </summary>
        private int _page = 1;
        private string _searchedName, _searchedPhone;
        /// <summary>
        /// Bound as the list's ItemsSource in the constructor, so clearing it or adding to it
        /// updates the list view directly.
        /// </summary>
        ObservableCollection<CustomerModel> _customers = new ObservableCollection<CustomerModel>();
        public CustomerSearchPage(Func<string, Task> onSelect)
        {
            InitializeComponent();
            _onSelect = onSelect;
            CustomersListView.ItemsSource = _customers;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.Android)
                await Task.Delay(150);
            NameEntry.Focus();
        }

        private async void Search_Clicked(object sender, EventArgs e)
        {
            if (Validate())
            {
                SearchButton.ShowBusy(true);
                NameEntry.Unfocus();
                PhoneEntry.Unfocus();
                // A new search starts from the first page, so later scrolling asks for page 2
                // onward with the new terms.
                _page = 1;
                _isLoading = true;
                // Later pages are asked for with these, not with what the entries hold by then.
                _searchedName = NameEntry.Text;
                _searchedPhone = PhoneEntry.Text.StripNonNumbers();
                var response = await CustomerServices.SearchCustomers(_searchedName, _searchedPhone, _page);
                // On a nonzero code the previous results stay in the list and no message is shown;
                // only the busy state is cleared.
                if (response.Code == 0)
                {
                    // Clearing happens only after a successful response, so a failed search keeps
                    // the previous rows.
                    _customers.Clear();
                    try
                    {
                        // The content is cast to List; if it is anything else the cast throws, and
                        // the catch shows the technical-problem message instead.
                        if (((List<CustomerModel>)response.Content).Count > 0)
                        {
                            EmptyLabel.IsVisible = false;
                            foreach (var c in response.Content)
                                _customers.Add(c);
                        }
                        else
                        {
                            EmptyLabel.IsVisible = true;
                            EmptyLabel.Text = "NothingToShow".Translate();
                        }
                    }
                    catch
                    {
                        ToggleError("TechnicalProblemOccured".Translate());
                    }
                }
                _isLoading = false;
                SearchButton.HideBusy(true);
            }
        }

        private async void CustomersListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            BusyScreen.Show();
            var item = e.Item as CustomerModel;
            var response = await CustomerServices.GetCustomer(item.Phone);
            if (response.Code == 0)
            {
                // The profile is pushed only when this page is in the navigation stack of the
                // topmost modal page; otherwise nothing opens, but the busy screen is still
                // hidden.
                if (Navigation.ModalStack.LastOrDefault() != null)
                {
                    if (Navigation.ModalStack.LastOrDefault().Navigation.NavigationStack.Contains(this))
                    {
                        await Navigation.PushAsync(
                        new CustomerProfilePage(
                            response.Id,
                            (string)response.Content.Name,
                            (ulong)response.Content.Earned,
                            (ulong)response.Content.Redeemed,
                            (ulong)response.Content.Points,
                            (string)response.Content.Phone,
                            (string)response.Content.Notes,
                            (string)response.Content.JoinDate));
                    }
                }
            }
            BusyScreen.Hide();
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            ///this is a modal page
            if (Navigation.ModalStack.LastOrDefault() != null)
            {
                if (Navigation.ModalStack.LastOrDefault().Navigation.NavigationStack.Contains(this))
                {
                    await Navigation.PopModalAsync();
                }
            }
        }

        async void CustomersListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Returns early while a request is running or when the list is empty, for example
            // before the first search or after a search with no results.
            if (_isLoading || _customers.Count == 0)
                return;
            //end of list reached
            if ((e.Item as CustomerModel).Id == _customers.Last().Id)
            {
                // The page number moves forward before the request (and back if it fails), and new
                // rows are appended so earlier pages stay in the list.
                _page++;
                _isLoading = true;
                var response = await CustomerServices.SearchCustomers(_searchedName, _searchedPhone, _page);
                // If a page comes back empty, nothing is added and _page stays advanced, so seeing
                // the same last row again asks for the following page number.
                if (response.Code == 0)
                {
                    foreach (var c in response.Content)
                        _customers.Add(c);
                }
                else
                    _page--;
                _isLoading = false;
            }
        }

        private void PhoneEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trim removes dots only at the ends, so ".123." becomes "123" while "1.2" stays
            // unchanged.
            if (PhoneEntry.Text.Contains("."))
                PhoneEntry.Text = PhoneEntry.Text.Trim('.');
        }

        private bool Validate()
        {
            // Any earlier error is hidden first, so a valid search clears the message.
            ToggleError();
            // Either field alone is enough to search; only both blank fails.
            if (string.IsNullOrWhiteSpace(PhoneEntry.Text) && string.IsNullOrWhiteSpace(NameEntry.Text))
            {
                ToggleError("AtLeastOneSearchFieldRequired".Translate());
                return false;
            }
            return true;
        }

        /// <summary>
        /// This overload hides the error label; the string overload shows the label with the given
        /// text.
        /// </summary>
        public void ToggleError()
        {
            ErrorLabel.IsVisible = false;
        }

        public void ToggleError(string errorMessage)
        {
            ErrorLabel.IsVisible = true;
            ErrorLabel.Text = errorMessage;
        }
    }
}

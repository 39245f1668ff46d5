/*
 * Shows the customer's transactions from AnalyticServices as a paged list. The first page loads
 * when the page is built and on pull-to-refresh, and the next page is appended when the last item
 * scrolls into view. _page and _isLoading are shared by the reload and the append handler, and the
 * append handler does nothing while a load is in flight. Tapping a phone number looks up that
 * customer and opens their profile, but only when this page is inside the topmost modal's
 * navigation stack; the close button pops that modal under the same check.
 */
namespace CalvaLio.Pages.DashboardPages.CustomerPages {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using CalvaLio.Models;
    using CalvaLio.Services;
    using CalvaLio.Controls;
    using CalvaLio.CustomClasses;
    using Rg.Plugins.Popup.Services;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransactionsPage : ContentPage {
        private Func<string, Task> _onSelect;
        private bool _isLoading;
        /// <summary>
        /// Number of the last page requested: Load resets it to 1, and each append raises it by
        /// one.
        /// </summary>
        private int _page = 1;
        private ObservableCollection<TransactionModel> _transactions = new ObservableCollection<TransactionModel>();

        public TransactionsPage(Func<string, Task> onSelect) {
            InitializeComponent();
            _onSelect = onSelect;
            TransactionsListView.ItemsSource = _transactions;
            LoadWithBusyScreen();
        }

        private void LoadWithBusyScreen() {
            // The work is queued on the UI thread, so the constructor returns before the first
            // page arrives.
            Device.BeginInvokeOnMainThread(async () => {
                BusyScreen.Show();
                await Load();
                BusyScreen.Hide();
            });
        }

        private async Task Load() {
            try {
                _page = 1;
                _isLoading = true;
                ServiceResponse response = await AnalyticServices.GetTransactions(_page);
                if (response.Code == 0) {
                    // The list is cleared only when the call succeeds, so a reload that returns a
                    // non-zero code keeps the items already shown.
                    _transactions.Clear();
                    // Content is cast to List<TransactionModel> here; an empty list shows
                    // EmptyLabel instead.
                    if (((List<TransactionModel>)response.Content).Count > 0) {
                        EmptyLabel.IsVisible = false;
                        foreach (var transaction in response.Content) {
                            _transactions.Add(transaction);
                        }
                    } else {
                        EmptyLabel.IsVisible = true;
                    }
                }
                _isLoading = false;
                if (Device.RuntimePlatform == Device.Android) {
                    await Task.Delay(150);
                }
                // The refresh indicator is ended whether or not the code was 0.
                TransactionsListView.EndRefresh();
            } catch {
                // Any exception in the load, including a failed cast, clears the flag, ends the
                // refresh and shows a translated error popup.
                _isLoading = false;
                TransactionsListView.EndRefresh();
                await PopupNavigation.Instance.PushAsync(new MessagePopup() {
                    Header = Utility.Translate("AnErrorOccured"),
                    Message = Utility.Translate("TechnicalProblemOccured")
                }, true);
            }
        }

        private async void Close_Clicked(object sender, EventArgs e) {
            Page modalPage = Navigation.ModalStack.LastOrDefault();
            if (modalPage != null && modalPage.Navigation.NavigationStack.Contains(this)) {
                await Navigation.PopModalAsync();
            }
        }

        private async void TransactionsListView_Refreshing(object sender, EventArgs e) {
            await Load();
        }

        private async void TransactionsListView_ItemAppearing(object sender, ItemVisibilityEventArgs e) {
            // Skips appending while a load runs and before any items exist.
            if (_isLoading || _transactions.Count == 0) {
                return;
            }
            // Only the current last item triggers paging. For example, with 20 items from page 1,
            // the 20th item appearing requests page 2. An empty page adds nothing, so the same
            // item asks for the next page number when it appears again.
            if ((e.Item as TransactionModel).Id == _transactions.Last().Id) {
                _page++;
                _isLoading = true;
                ServiceResponse response = await AnalyticServices.GetTransactions(_page);
                if (response.Code == 0) {
                    foreach (var transaction in response.Content) {
                        _transactions.Add(transaction);
                    }
                } else {
                    // A failed page is asked for again the next time the list end is reached.
                    _page--;
                }
                _isLoading = false;
            }
        }

        private async void PhoneNumber_Tapped(object sender, EventArgs e) {
            BusyScreen.Show();
            Label label = sender as Label;
            // The label text is reduced to its digits to form the lookup key.
            ServiceResponse response = await CustomerServices.GetCustomer(Utility.StripNonNumbers(label.Text));
            if (response.Code == 0) {
                Page modalPage = Navigation.ModalStack.LastOrDefault();
                if (modalPage != null && modalPage.Navigation.NavigationStack.Contains(this)) {
                    await Navigation.PushAsync(new CustomerProfilePage(
                        response.Id,
                        (string)response.Content.Name,
                        (ulong)response.Content.Earned,
                        (ulong)response.Content.Redeemed,
                        (ulong)response.Content.Points,
                        (string)response.Content.Phone,
                        (string)response.Content.Notes,
                        (string)response.Content.JoinDate,
                        false,
                        null));
                }
            } else {
                // The <PhoneNumber> placeholder gets the label's text as displayed, not the
                // stripped digits.
                await PopupNavigation.Instance.PushAsync(new MessagePopup() {
                    Header = Utility.Translate("CustomerNotFound"),
                    Message = Utility.Translate("CustomerNotFoundInfo").Replace("<PhoneNumber>", label.Text)
                }, true);
            }
            // Runs after both the found and not-found branches.
            BusyScreen.Hide();
        }
    }
}

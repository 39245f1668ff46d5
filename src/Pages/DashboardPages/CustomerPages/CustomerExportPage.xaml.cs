/*
 * Shows a paged list of customers and lets the user ask for a CSV of them by email. Load resets to
 * page one and refills the collection bound to the list view. It runs on construction, on
 * pull-to-refresh, and behind the busy screen whenever the "PhoneMaskUpdated" message arrives.
 * Scrolling to the last row fetches the next page and appends it. _isLoading is shared between
 * these paths so no further page is requested while a fetch is running.
 */
namespace CalvaLio.Pages.DashboardPages.CustomerPages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using FFImageLoading.Forms;
    using Rg.Plugins.Popup.Services;
    using CalvaLio;
    using CalvaLio.Controls;
    using CalvaLio.CustomClasses;
    using CalvaLio.Extensions;
    using CalvaLio.Models;
    using CalvaLio.Pages.DashboardPages;
    using CalvaLio.Services;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerExportPage : ContentPage
    {
        /// <summary>
        /// Number of the last page fetched; Load sets it back to 1 and ItemAppearing advances it.
        /// </summary>
        private int _page = 1;
        /// <summary>
        /// Bound once as ItemsSource in the constructor, so it is cleared and refilled rather than
        /// replaced, which keeps the binding.
        /// </summary>
        private ObservableCollection<CustomerModel> _customers = new ObservableCollection<CustomerModel>();
        /// <summary>
        /// Set while a request is in flight; ItemAppearing returns early while it is set, so rows
        /// appearing during a fetch start no second request.
        /// </summary>
        private bool _isLoading;
        
        public CustomerExportPage()
        {
            this.InitializeComponent();
            this.CustomersListView.ItemsSource = _customers;
            this.LoadWithBusyScreen();

            // Each "PhoneMaskUpdated" message from source "app" reloads the list from page one
            // behind the busy screen.
            MessagingCenter.Subscribe<string>("app", "PhoneMaskUpdated", (s) =>
            {
                this.LoadWithBusyScreen();
            });
        }
        
        private void LoadWithBusyScreen()
        {
            // The busy screen is hidden only after Load finishes, and Load catches failures of its
            // request, so the screen is not left showing.
            Device.BeginInvokeOnMainThread(async () =>
            {
                this.BusyScreen.Show();
                await this.Load();
                this.BusyScreen.Hide();
            });
        }

        private async Task Load()
        {
            try
            {
                // A reload always starts over: after scrolling to page 3, a refresh requests page
                // 1 again and the cleared list drops pages 2 and 3.
                this._page = 1;
                this._isLoading = true;
                var serviceResponse = await CustomerServices.GetCustomers(this._page);
                // On a non-zero Code the list keeps its current rows and no message is shown.
                if (serviceResponse.Code == 0)
                {
                    this._customers.Clear();
                    // Content is cast to a list to read its count; an empty first page shows
                    // EmptyLabel instead of rows.
                    if (((List<CustomerModel>)serviceResponse.Content).Count > 0)
                    {
                        EmptyLabel.IsVisible = false;
                        foreach (var item in serviceResponse.Content)
                        {
                            this._customers.Add(item);
                        }
                    }
                    else
                    {
                        EmptyLabel.IsVisible = true;
                    }

                }

                this._isLoading = false;

                if (Device.RuntimePlatform == Device.Android)
                {
                    await Task.Delay(150);
                }

                // Ends the refresh indicator on every path, including loads started by the busy
                // screen.
                this.CustomersListView.EndRefresh();
            }
            catch
            {
                // Clears the flag so scrolling can page again, then shows a generic error.
                this._isLoading = false;
                this.CustomersListView.EndRefresh();
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new MessagePopup
                {
                    Header = Utility.Translate("AnErrorOccured"),
                    Message = Utility.Translate("TechnicalProblemOccured")
                }, true);
            }
        }

        async void ExportToEmail_Clicked(System.Object sender, System.EventArgs e)
        {
            (sender as Button).ShowBusy(false);
            if(this._customers.Count > 0)
            {
                await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
                {
                    var serviceResponse = await CustomerServices.EmailCustomerCsv();
                    if (serviceResponse.Code == 0)
                    {
                        // After a successful send the button is hidden, so the export can't be
                        // requested again from this page.
                        this.ExportCustomersButton.IsVisible = false;
                        this.StatusLabel.IsVisible = true;
                    }
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new MessagePopup
                        {
                            Header = Utility.Translate("AnErrorOccured"),
                            Message = serviceResponse.GetMessage()
                        }, true);
                    }
                })
                {
                    Header = Utility.Translate("ExportToEmail"),
                    Message = Utility.Translate("ExportToEmailInstruction"),
                    SubmitButtonText = Utility.Translate("Send"),

                }, true);
            }
            else
            {
                await PopupNavigation.Instance.PushAsync(new MessagePopup
                {
                    Header = Utility.Translate("NothingToExport"),
                    Message = Utility.Translate("NothingToExportInstruction")
                }, true);
            }
            (sender as Button).HideBusy(false);
        }
        
        async void CustomersListView_Refreshing(System.Object sender, System.EventArgs e)
        {
            await this.Load();
        }

        async void CustomersListView_ItemAppearing(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // Nothing is fetched while a request runs or before any row has loaded.
            if (this._isLoading || this._customers.Count == 0)
            {
                return;
            }

            // Matching by Id against the last loaded row means that, with 20 rows, the 20th
            // appearing requests page 2.
            if ((e.Item as CustomerModel).Id == _customers.Last().Id)
            {
                // The page counter advances before the request and goes back if it fails, so a
                // failed page is asked for again on the next scroll.
                this._page++;
                this._isLoading = true;
                var serviceResponse = await CustomerServices.GetCustomers(this._page);
                if (serviceResponse.Code == 0)
                {
                    foreach (var item in serviceResponse.Content)
                    {
                        this._customers.Add(item);
                    }
                }
                else
                {
                    this._page--;
                }

                this._isLoading = false;
            }
        }

        /// <summary>
        /// Opens the side menu; this cast requires the application's MainPage to be a MainPage.
        /// </summary>
        private void Menu_Clicked(System.Object sender, System.EventArgs e)
        {
            (Application.Current.MainPage as MainPage).IsPresented = true;
        }
    }
}

/*
 * Builds a profile screen from one analytics request. On success it fills in the account details,
 * then for each of three periods (all time, last 7 days, last 30 days) sets count labels and draws
 * a donut chart of redeemed amount against earned minus redeemed. The 7-day and 30-day sections
 * are filled only when the join date is at least that many days before today; otherwise they are
 * hidden and an empty label is shown instead. A failed request shows an error popup instead. On
 * both paths the delete button visibility is set and the list view's refresh is ended.
 */
using System;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using System.Threading.Tasks;
using System.Globalization;

namespace CalvaLio.Pages.DashboardPages.ProfilePages
{
    public partial class ProfilePage : ContentPage
    {
        public ProfilePage()
        {
            // Creates the named XAML elements that Load writes to, so it must run before the
            // queued Load.
            InitializeComponent();

            // Queued so the constructor returns first; the busy screen covers the page until Load ends.
            Device.BeginInvokeOnMainThread(async () =>
            {
                BusyScreen.Show();
                await Load();
                BusyScreen.Hide();
            });
        }

        /// <summary>
        /// Awaits one analytics call and drives every label, chart and visibility flag on the page
        /// from its dynamic Content.
        /// </summary>
        private async Task Load()
        {
            ServiceResponse response = await AnalyticServices.GetAnalytics();

            // A code of 0 is the only success case; any other code skips all data display and
            // shows the response message in a popup.
            if (response.Code == 0)
            {
                AllTimeDataContainer.IsVisible = true;

                CompanyNameLabel.Text = response.Content.companyName;
                // Parsed with the invariant culture so the server's string does not depend on the
                // device locale; this date later gates the 7-day and 30-day sections.
                DateTime joinDate = DateTime.Parse((string)response.Content.joinDate, CultureInfo.InvariantCulture);

                // Non-subusers see email, administrator type and join date. Subusers see username
                // and member type, with the edit button and join date hidden.
                if (!Utility.IsSubuser())
                {
                    EmailOrUsernameLabel.Text = Utility.GetValueFromJwt<string>("email");
                    AccountTypeLabel.Text = Utility.Translate("AdministratorAccount");
                    JoinDateLabel.Text = Utility.Translate("Joined") + " " + joinDate.ToString("MMMM d, yyyy");
                }
                else
                {
                    CompanyNameContainer.Margin = new Thickness(0);

                    EditNameButton.IsVisible = false;
                    EmailOrUsernameLabel.Text = Utility.GetValueFromJwt<string>("username");
                    AccountTypeLabel.Text = Utility.Translate("MemberAccount");
                    JoinDateLabel.IsVisible = false;
                }

                // "N0" groups thousands with no decimals in the current culture, so 12345 shows as
                // "12,345" under English formatting.
                AllTimeCustomersLabel.Text = string.Format("{0}: {1}", Utility.Translate("NewCustomers"), response.Content.newCustomers.allTime.ToString("N0"));
                AllTimeEarnedLabel.Text = string.Format("{0}: {1}", Utility.Translate("Earned"), response.Content.earned.allTime.ToString("N0"));
                AllTimeRedeemedLabel.Text = string.Format("{0}: {1}", Utility.Translate("Redeemed"), response.Content.redeemed.allTime.ToString("N0"));

                // The casts go to ulong, so "<= 0" only matches zero; with nothing earned and
                // nothing redeemed there is no ratio to draw.
                if ((ulong)response.Content.earned.allTime <= 0 && (ulong)response.Content.redeemed.allTime <= 0)
                {
                    // A single placeholder slice of value 1 fills the whole ring in gray, so an
                    // empty account still shows a full donut.
                    ChartEntry[] entries = new ChartEntry[]
                    {
                        new ChartEntry(1)
                        {
                            // Resource colors are converted to hex and parsed back, because
                            // Microcharts takes SkiaSharp colors, not Xamarin ones.
                            Color = SKColor.Parse(((Color)Application.Current.Resources["LighterGray"]).GetHexString())
                        }
                    };

                    DonutChart chart = new DonutChart
                    {
                        Entries = entries,
                        BackgroundColor = SKColors.Transparent,
                        HoleRadius = 0.5f,
                        Margin = 0
                    };

                    // Children.Add appends, so each run of Load adds one more chart view to this
                    // container.
                    AllTimeChartContainer.Children.Add(new ChartView
                    {
                        Chart = chart
                    });
                }
                else
                {
                    // The unredeemed remainder is clamped at zero to avoid ulong wraparound. For
                    // example, earned 500 and redeemed 200 gives slices 200 and 300, while
                    // redeemed 600 against earned 500 gives 600 and 0.
                    ulong allTime = (ulong)response.Content.earned.allTime > (ulong)response.Content.redeemed.allTime ? (ulong)response.Content.earned.allTime - (ulong)response.Content.redeemed.allTime : 0;

                    ChartEntry[] entries = new ChartEntry[]
                    {
                        new ChartEntry((ulong)response.Content.redeemed.allTime)
                        {
                            // The light slice is the redeemed amount and the strong slice is the
                            // remainder; the 7-day and 30-day charts use the same order.
                            Color = SKColor.Parse(((Color)Application.Current.Resources["SnapLightYellow"]).GetHexString())
                        },
                        new ChartEntry(allTime)
                        {
                            Color = SKColor.Parse(((Color)Application.Current.Resources["SnapYellow"]).GetHexString())
                        }
                    };

                    DonutChart chart = new DonutChart
                    {
                        Entries = entries,
                        BackgroundColor = SKColors.Transparent,
                        HoleRadius = 0.5f,
                        Margin = 0
                    };

                    AllTimeChartContainer.Children.Add(new ChartView
                    {
                        Chart = chart
                    });
                }
                // Both sides are whole dates, so TotalDays is an integer count. Someone who joined
                // exactly 7 days ago gets 7, passes the check and sees the section.
                if ((DateTime.Today - joinDate.Date).TotalDays >= 7)
                {
                    Last7DaysDataContainer.IsVisible = true;
                    Last7DaysEmptyLabel.IsVisible = false;

                    Last7DaysCustomersLabel.Text = string.Format("{0}: {1}", Utility.Translate("NewCustomers"), response.Content.newCustomers.last7Days.ToString("N0"));
                    Last7DaysEarnedLabel.Text = string.Format("{0}: {1}", Utility.Translate("Earned"), response.Content.earned.last7Days.ToString("N0"));
                    Last7DaysRedeemedLabel.Text = string.Format("{0}: {1}", Utility.Translate("Redeemed"), response.Content.redeemed.last7Days.ToString("N0"));

                    // Same clamp as the all-time chart, applied to the 7-day figures.
                    ulong last7Days = (ulong)response.Content.earned.last7Days > (ulong)response.Content.redeemed.last7Days ? (ulong)response.Content.earned.last7Days - (ulong)response.Content.redeemed.last7Days : 0;

                    ChartEntry[] entries = new ChartEntry[]
                    {
                        new ChartEntry((ulong)response.Content.redeemed.last7Days)
                        {
                            Color = SKColor.Parse(((Color)Application.Current.Resources["SnapLightYellow"]).GetHexString())
                        },
                        new ChartEntry(last7Days)
                        {
                            Color = SKColor.Parse(((Color)Application.Current.Resources["SnapYellow"]).GetHexString())
                        }
                    };

                    DonutChart chart = new DonutChart
                    {
                        Entries = entries,
                        BackgroundColor = SKColors.Transparent,
                        HoleRadius = 0.5f,
                        Margin = 0
                    };

                    Last7DaysChartContainer.Children.Add(new ChartView
                    {
                        Chart = chart
                    });
                }
                else
                {
                    // Accounts younger than a week get the empty label instead of partial-period
                    // figures.
                    Last7DaysDataContainer.IsVisible = false;
                    Last7DaysEmptyLabel.IsVisible = true;
                }

                // Same whole-date rule as the 7-day check, but with a 30-day threshold.
                if ((DateTime.Today - joinDate.Date).TotalDays >= 30)
                {
                    Last30DaysDataContainer.IsVisible = true;
                    Last30DaysEmptyLabel.IsVisible = false;

                    Last30DaysCustomersLabel.Text = string.Format("{0}: {1}", Utility.Translate("NewCustomers"), response.Content.newCustomers.last30Days.ToString("N0"));
                    Last30DaysEarnedLabel.Text = string.Format("{0}: {1}", Utility.Translate("Earned"), response.Content.earned.last30Days.ToString("N0"));
                    Last30DaysRedeemedLabel.Text = string.Format("{0}: {1}", Utility.Translate("Redeemed"), response.Content.redeemed.last30Days.ToString("N0"));

                    // Same clamp as above, applied to the 30-day figures.
                    ulong last30Days = (ulong)response.Content.earned.last30Days > (ulong)response.Content.redeemed.last30Days ? (ulong)response.Content.earned.last30Days - (ulong)response.Content.redeemed.last30Days : 0;

                    ChartEntry[] entries = new ChartEntry[]
                    {
                        new ChartEntry((ulong)response.Content.redeemed.last30Days)
                        {
                            Color = SKColor.Parse(((Color)Application.Current.Resources["SnapLightYellow"]).GetHexString())
                        },
                        new ChartEntry(last30Days)
                        {
                            Color = SKColor.Parse(((Color)Application.Current.Resources["SnapYellow"]).GetHexString())
                        }
                    };

                    DonutChart chart = new DonutChart
                    {
                        Entries = entries,
                        BackgroundColor = SKColors.Transparent,
                        HoleRadius = 0.5f,
                        Margin = 0
                    };

                    Last30DaysChartContainer.Children.Add(new ChartView
                    {
                        Chart = chart
                    });
                }
                else
                {
                    Last30DaysDataContainer.IsVisible = false;
                    Last30DaysEmptyLabel.IsVisible = true;
                }
            }
            else
            {
                // The popup is awaited, so the code below runs only after the push completes.
                await PopupNavigation.Instance.PushAsync(new MessagePopup { Header = Utility.Translate("AnErrorOccured"), Message = response.GetMessage() }, true);
            }

            // Runs whether or not the request succeeded; subusers never have the delete button
            // shown here.
            if (!Utility.IsSubuser())
            {
                DeleteButton.IsVisible = true;
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android only, waits 150 ms before ending the refresh; other platforms end it
                // at once.
                await Task.Delay(150);
            }

            // Reached on both success and failure, so the list's refresh indicator is always
            // stopped once Load completes.
            CompanyListView.EndRefresh();
        }
    }
}

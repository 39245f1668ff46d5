/*
 * Shows one customer's loyalty profile and lets staff act on it: the point balance with earned and
 * redeemed totals, the rewards the balance covers, notes, and a paged transaction history. The
 * constructor fills the labels and then starts the first history load on the main thread. Load
 * fetches pages from AnalyticServices into an ObservableCollection that is bound once to the list,
 * and scrolling to the last row appends the next page. Earning and redeeming send the new absolute
 * balance through CustomerServices.UpdateCustomer, then record an analytic, adjust the local
 * totals, refresh UpdateBalance and reload the history from page 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using CalvaLio.Controls;
using CalvaLio.CustomClasses;
using CalvaLio.Extensions;
using CalvaLio.Models;
using CalvaLio.Services;
using Xamarin.Forms;

namespace CalvaLio.Pages.DashboardPages.CustomerPages
{
    public partial class CustomerProfilePage : ContentPage
    {
        /// <summary>
        /// _id identifies the customer in every UpdateCustomer call, while _phone is the key for
        /// history queries and analytics, so changing the phone requires a history reload.
        /// </summary>
        int _id;
        string _name;
        string _phone;
        /// <summary>
        /// _earned, _redeemed and _points are adjusted locally after each successful update rather
        /// than fetched again.
        /// </summary>
        ulong _earned;
        ulong _redeemed;
        ulong _points;
        bool _isModal;
        Func<Task> _onClose;
        /// <summary>
        /// Set for the whole of Load but checked only by HistoryListView_ItemAppearing, so fast
        /// scrolling cannot start a second page fetch while one is running.
        /// </summary>
        bool _isLoading;
        /// <summary>
        /// Last page loaded successfully; it only advances when the response code is 0, so a failed
        /// next-page request asks for the same page again next time.
        /// </summary>
        int _page = 1;
        /// <summary>
        /// Load clears and fills this collection in place, so the list view follows it without
        /// being rebound.
        /// </summary>
        ObservableCollection<CustomerTransactionModel> _history = new ObservableCollection<CustomerTransactionModel>();

        public CustomerProfilePage(int id, string name, ulong earned, ulong redeemed, ulong points, string phone, string notes, string joinDate, bool isModal = false, Func<Task> onClose = null)
        {
            InitializeComponent();
            _id = id;
            _name = name;
            _phone = phone;
            _earned = earned;
            _redeemed = redeemed;
            _points = points;
            _isModal = isModal;
            _onClose = onClose;

            NameLabel.Text = name;
            PhoneLabel.Text = phone;
            // joinDate must be parseable by DateTime.Parse under the invariant culture, otherwise
            // the constructor throws; it is shown in local time.
            JoinDateLabel.Text = Utility.Translate("Joined") + " " + DateTime.Parse(joinDate, CultureInfo.InvariantCulture).ToLocalTime().ToString("MMM d, yyyy");
            NotesEditor.Text = notes;
            // The increment, decrement and add handlers parse this text with ulong.Parse, so it
            // must start as a valid number.
            PointsEntry.Text = "0";
            if (!isModal)
            {
                // Pushed in a navigation stack: the back arrow closes it.
                CloseButton.IsVisible = false;
                PageTitle.Style = (Style)Application.Current.Resources["TitleViewWithBackIdentLabel"];
            }
            HistoryListView.ItemTemplate = new DataTemplate(new PointsHistoryTemplate().LoadDataTemplate);
            HistoryListView.ItemsSource = _history;
            UpdateBalance();

            // Runs after the constructor returns, with BusyScreen covering the first fetch.
            Device.BeginInvokeOnMainThread(async () =>
            {
                BusyScreen.Show();
                await Load();
                BusyScreen.Hide();
            });
        }

        /// <summary>
        /// Shows the balance and offers only the rewards it covers.
        /// </summary>
        void UpdateBalance()
        {
            PointsLabel.Text = _points.ToString("N0");
            EarnedLabel.Text = string.Format("{0}: {1}", Utility.Translate("Earned"), _earned.ToString("N0"));
            RedeemedLabel.Text = string.Format("{0}: {1}", Utility.Translate("Redeemed"), _redeemed.ToString("N0"));
            // Only rewards whose Cost is at most the balance get a button; with 120 points and
            // rewards costing 100 and 150, only the 100 one is listed.
            var rewards = App.Rewards.Where(r => r.Cost <= _points).ToList();
            BindableLayout.SetItemsSource(RewardsLayout, rewards);
            NoRewardLabel.IsVisible = rewards.Count == 0;
        }

        /// <summary>
        /// Loads the first page of the history anew, or with nextPage the page after the last one.
        /// </summary>
        async Task Load(bool nextPage = false)
        {
            _isLoading = true;
            // With nextPage and _page at 2 this requests page 3; without it, page 1 is always
            // requested.
            int page = nextPage ? _page + 1 : 1;
            ServiceResponse response = await AnalyticServices.GetCustomerTransactions(_phone, page);
            if (response.Code == 0)
            {
                _page = page;
                // A fresh load replaces the list, while a next-page load appends to it.
                if (!nextPage)
                {
                    _history.Clear();
                }
                foreach (var transaction in (List<CustomerTransactionModel>)response.Content)
                {
                    _history.Add(transaction);
                }
                // Only updated on success, so a failed request leaves the previous empty-state
                // visible.
                EmptyLabel.IsVisible = _history.Count == 0;
            }
            _isLoading = false;
        }

        async void HistoryListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // The next page is asked for when the last loaded row comes into view.
            if (!_isLoading && _history.Count > 0 && e.Item == _history.Last())
            {
                await Load(true);
            }
        }

        async void AddPoints_Clicked(object sender, EventArgs e)
        {
            // Relies on PointsEntry_TextChanged having already reduced the text to whole digits.
            var adjustmentPoints = ulong.Parse(PointsEntry.Text);
            if (adjustmentPoints == 0)
            {
                return;
            }
            // A per-transaction limit of 100,000, separate from the balance cap enforced while
            // typing.
            if (adjustmentPoints > 100000ul)
            {
                await PopupNavigation.Instance.PushAsync(new MessagePopup
                {
                    Header = "Limit Exceeded",
                    Message = "The maximum amount that can be earned in one transaction is 100,000 ★",
                    CloseButtonStyle = (Style)Application.Current.Resources["DangerButtonSmall"],
                    FontAwesomeIconText = "\uF071"
                });
                return;
            }

            (sender as Button).ShowBusy(true);
            // PointsEntry_TextChanged keeps the sum within Constants.MaxPoints.
            ulong newBalance = _points + adjustmentPoints;
            // The server receives the resulting balance, not the delta: with 250 points and 40
            // entered, 290 is sent.
            ServiceResponse result = await CustomerServices.UpdateCustomer(_id, "points", newBalance);
            if (result.Code == 0)
            {
                // The analytic's own response is not checked; the local state is updated whenever
                // the balance update succeeded.
                await AnalyticServices.AddAnalytic(adjustmentPoints, "earned", _phone, _name);
                // _points changes before PointsEntry is reset, so the TextChanged cap and the
                // reward filter in UpdateBalance both use the new balance.
                _points = newBalance;
                _earned += adjustmentPoints;
                PointsEntry.Text = "0";
                UpdateBalance();
                // Reloads from page 1 so the new transaction shows at the top of the history.
                await Load();
                await PopupNavigation.Instance.PushAsync(new MessagePopup
                {
                    Header = Utility.Translate("Success"),
                    Message = $"+{adjustmentPoints} ★",
                    AnimationName = "Star"
                });
            }
            else
            {
                await ShowError(result);
            }
            (sender as Button).HideBusy(true);
        }

        async void Reward_Clicked(object sender, EventArgs e)
        {
            // BindableLayout gives each reward button its RewardModel as BindingContext.
            var reward = (RewardModel)(sender as Button).BindingContext;
            await PopupNavigation.Instance.PushAsync(new ConfirmationPopup(async () =>
            {
                // Computed only when the user confirms, from the balance at that moment: 300
                // points and a 100-point reward send 200.
                ulong newBalance = _points - reward.Cost;
                ServiceResponse result = await CustomerServices.UpdateCustomer(_id, "points", newBalance);
                if (result.Code == 0)
                {
                    await AnalyticServices.AddAnalytic(reward.Cost, "redeemed", _phone, _name);
                    _points = newBalance;
                    _redeemed += reward.Cost;
                    UpdateBalance();
                    await Load();
                }
                else
                {
                    await ShowError(result);
                }
            })
            {
                Header = Utility.Translate("RedeemReward"),
                Message = $"{reward.Description}  {reward.Cost} ★",
                SubmitButtonText = Utility.Translate("Confirm"),
                AnimationName = "Reward"
            });
        }

        async void SaveNotes_Clicked(object sender, EventArgs e)
        {
            (sender as Button).ShowBusy(true);
            // A null editor text is sent as an empty string.
            ServiceResponse result = await CustomerServices.UpdateCustomer(_id, "notes", NotesEditor.Text ?? string.Empty);
            (sender as Button).HideBusy(true);
            if (result.Code == 0)
            {
                await PopupNavigation.Instance.PushAsync(new MessagePopup { Header = Utility.Translate("Saved") });
            }
            else
            {
                await ShowError(result);
            }
        }

        async void Edit_Clicked(object sender, EventArgs e)
        {
            // The popup receives three callbacks. The name callback only updates local state. The
            // phone callback reloads the history because Load queries by phone. Close is passed so
            // the popup can dismiss this page.
            await PopupNavigation.Instance.PushAsync(new MultiChoicePopup(_id, _name, _phone, _points,
                async name =>
                {
                    _name = name;
                    NameLabel.Text = name;
                },
                async phone =>
                {
                    _phone = phone;
                    PhoneLabel.Text = phone;
                    await Load();
                },
                Close));
        }

        async void Close_Clicked(object sender, EventArgs e)
        {
            await Close();
        }

        async Task Close()
        {
            // In the modal case, a page is popped only if the top modal's stack contains this
            // page, so an unrelated modal is not dismissed. _onClose then runs whether or not a
            // pop happened.
            if (_isModal)
            {
                var modalPage = Navigation.ModalStack.LastOrDefault();
                if (modalPage != null && modalPage.Navigation.NavigationStack.Contains(this))
                {
                    await Navigation.PopModalAsync();
                }
                if (_onClose != null)
                {
                    await _onClose();
                }
            }
            else if (Navigation.NavigationStack.Contains(this))
            {
                // A pushed page is removed directly from the navigation stack instead of being
                // popped.
                Navigation.RemovePage(this);
            }
        }

        Task ShowError(ServiceResponse response)
        {
            // Used for every failed UpdateCustomer call, with text taken from the response.
            return PopupNavigation.Instance.PushAsync(new MessagePopup
            {
                Header = Utility.Translate("AnErrorOccured"),
                Message = response.GetMessage()
            });
        }

        void Decrement_Clicked(object sender, EventArgs e)
        {
            var currentValue = ulong.Parse(PointsEntry.Text);
            // Stops at zero instead of wrapping the unsigned value.
            PointsEntry.Text = (currentValue > 0 ? currentValue - 1 : currentValue).ToString();
        }

        void Increment_Clicked(object sender, EventArgs e)
        {
            // May exceed the cap for a moment; PointsEntry_TextChanged clamps the new text.
            PointsEntry.Text = (ulong.Parse(PointsEntry.Text) + 1).ToString();
        }

        void PointsEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whole numbers only, capped so the balance never passes Constants.MaxPoints.
            ulong cap = Constants.MaxPoints - _points;
            // Parsing as double accepts decimals and signs. Math.Round uses banker's rounding, so
            // 12.6 becomes 13 and 2.5 becomes 2. Negatives become 0 through Math.Max, and empty or
            // non-numeric text becomes "0". Rewriting Text raises this event again, but the second
            // pass yields the same string, so it settles.
            if (double.TryParse(PointsEntry.Text, out var val))
            {
                var rounded = (ulong)Math.Max(0, Math.Round(val));
                PointsEntry.Text = (rounded > cap ? cap : rounded).ToString();
            }
            else
            {
                PointsEntry.Text = "0";
            }
            // At zero the decrement button is greyed out and stops taking touches.
            bool isZero = PointsEntry.Text == "0";
            DecrementButton.TextColor = DecrementButton.BorderColor = (Color)Application.Current.Resources[isZero ? "LightGray" : "SnapGreen"];
            DecrementButton.InputTransparent = isZero;
        }

        private sealed partial class PointsHistoryTemplate
        {
            /// <summary>
            /// Builds one history row in code. The left half shows the Change amount with a star
            /// icon, both coloured by ChangeColor, with AdjustedBy underneath. The right half shows
            /// Date and Time. All of these are bindings by property name on each history item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var changeLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0)
                };
                changeLabel.SetBinding(Label.TextProperty, "Change");
                changeLabel.SetDynamicResource(Label.FontFamilyProperty, "SemiBoldFont");
                changeLabel.SetBinding(Label.TextColorProperty, "ChangeColor");

                var starLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Text = "\uF005",
                    Margin = new Thickness(3, 0, 0, 0)
                };
                starLabel.SetDynamicResource(VisualElement.StyleProperty, "FontAwesomeLabel");
                starLabel.SetBinding(Label.TextColorProperty, "ChangeColor");

                var changeStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 3)
                };
                changeStack.Children.Add(changeLabel);
                changeStack.Children.Add(starLabel);

                var adjustedByLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 3)
                };
                adjustedByLabel.SetBinding(Label.TextProperty, "AdjustedBy");

                var leftStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(leftStack, 0);
                leftStack.Children.Add(changeStack);
                leftStack.Children.Add(adjustedByLabel);

                var dateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 3),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                dateLabel.SetBinding(Label.TextProperty, "Date");

                var timeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 3),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                timeLabel.SetBinding(Label.TextProperty, "Time");

                var rightStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(rightStack, 1);
                rightStack.Children.Add(dateLabel);
                rightStack.Children.Add(timeLabel);

                var grid = new Grid
                {
                    Padding = new Thickness(20, 0)
                };
                // Two equal star columns split the row in half between the left and right stacks.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(leftStack);
                grid.Children.Add(rightStack);

                // A disabled cell cannot be selected or tapped, so history rows are display only.
                var cell = new ViewCell
                {
                    IsEnabled = false
                };
                cell.View = grid;
                return cell;
            }
        }
    }
}

/*
 * Builds the profile page's view tree in code: a background image, a pull-to-refresh list whose
 * header holds account labels, buttons and three statistics sections, then a menu button and a
 * busy overlay stacked above it. The fields keep controls for other partial code to fill; the data
 * grids, empty labels and delete button start hidden.
 */
using CalvaLio.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvaLio.Pages.DashboardPages.ProfilePages
{
    public partial class ProfilePage : ContentPage
    {
        ListView CompanyListView;
        StackLayout CompanyNameContainer;
        Label CompanyNameLabel, EmailOrUsernameLabel, AccountTypeLabel, JoinDateLabel,
            AllTimeCustomersLabel, AllTimeEarnedLabel, AllTimeRedeemedLabel,
            Last30DaysEmptyLabel, Last30DaysCustomersLabel, Last30DaysEarnedLabel, Last30DaysRedeemedLabel,
            Last7DaysEmptyLabel, Last7DaysCustomersLabel, Last7DaysEarnedLabel, Last7DaysRedeemedLabel;
        Button EditNameButton, ChangePhoneFormatButton, DeleteButton;
        Grid AllTimeDataContainer, AllTimeChartContainer, Last30DaysDataContainer, Last30DaysChartContainer,
            Last7DaysDataContainer, Last7DaysChartContainer;
        CalvaLio.Controls.BusyScreen BusyScreen;

        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var changePasswordButton = new Button
            {
                Style = StaticResource<Style>("TextButton"),
                Text = Translate("ChangePassword"),
                TextColor = StaticResource<Color>("SnapGreen"),
                Margin = new Thickness(0)
            };
            changePasswordButton.Clicked += ChangePassword_Clicked;

            var menuButton = new Button
            {
                Style = StaticResource<Style>("MenuButtonStyle")
            };
            menuButton.Clicked += Menu_Clicked;

            Content = new Grid
            {
                Children = {
                    new Image
                    {
                        Source = StaticResource<ImageSource>("BackgroundImage"),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill
                    },
                    (CompanyListView = new ListView
                    {
                        IsPullToRefreshEnabled = true,
                        Header = new StackLayout
                        {
                            Padding = new Thickness(0, 35, 0, 0),
                            Children = {
                                (CompanyNameContainer = new StackLayout
                                {
                                    Margin = new Thickness(30d, 0d, 0d, 0d),
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.Center,
                                    Children = {
                                        (CompanyNameLabel = new Label
                                        {
                                            FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large"),
                                            Margin = new Thickness(0d, 6d),
                                            LineBreakMode = LineBreakMode.WordWrap,
                                        }),
                                        (EditNameButton = new Button
                                        {
                                            Style = StaticResource<Style>("FontAwesomeButton"),
                                            Text = "\uF304",
                                        }),
                                    }
                                }),
                                (EmailOrUsernameLabel = new Label
                                {
                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                    Margin = new Thickness(0d, 2d, 0d, 0d),
                                }),
                                (AccountTypeLabel = new Label
                                {
                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                    Margin = new Thickness(0d, 8d, 0d, 0d),
                                }),
                                (JoinDateLabel = new Label
                                {
                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                    Margin = new Thickness(0d, 8d, 0d, 0d),
                                }),
                                (ChangePhoneFormatButton = new Button
                                {
                                    Style = StaticResource<Style>("TextButton"),
                                    Text = Translate("ChangePhoneFormat"),
                                    TextColor = StaticResource<Color>("SnapGreen"),
                                    Margin = new Thickness(0d, 8d, 0d, 0d),
                                }),
                                changePasswordButton,
                                new StackLayout
                                {
                                    Margin = new Thickness(20d, 20d, 20d, 10d),
                                    Children = {
                                        new Label
                                        {
                                            Text = "All Time:",
                                            HorizontalOptions = LayoutOptions.Start,
                                            FontFamily = StaticResource<string>("SemiBoldFont")
                                        },
                                        (AllTimeDataContainer = new Grid
                                        {
                                            IsVisible = false,
                                            Children = {
                                                (AllTimeChartContainer = new Grid
                                                {
                                                    HeightRequest = 120,
                                                    WidthRequest = 120,
                                                    Margin = new Thickness(0d, -30d, 0d, 0d),
                                                    HorizontalOptions = LayoutOptions.End,
                                                }),
                                                new StackLayout
                                                {
                                                    Children = {
                                                        (AllTimeCustomersLabel = new Label
                                                        {
                                                            FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                            HorizontalOptions = LayoutOptions.Start,
                                                        }),
                                                        new StackLayout
                                                        {
                                                            Orientation = StackOrientation.Horizontal,
                                                            Margin = new Thickness(10d, 6d),
                                                            Children = {
                                                                (AllTimeEarnedLabel = new Label
                                                                {
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(0)
                                                                }),
                                                                new Label
                                                                {
                                                                    Style = StaticResource<Style>("FontAwesomeLabel"),
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(3, 0),
                                                                    Text = "\uF005",
                                                                    TextColor = StaticResource<Color>("SnapYellow")
                                                                },
                                                            }
                                                        },
                                                        new StackLayout
                                                        {
                                                            Orientation = StackOrientation.Horizontal,
                                                            Margin = new Thickness(10d, 6d),
                                                            Children = {
                                                                (AllTimeRedeemedLabel = new Label
                                                                {
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(0)
                                                                }),
                                                                new Label
                                                                {
                                                                    Style = StaticResource<Style>("FontAwesomeLabel"),
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(3, 0),
                                                                    Text = "\uF005",
                                                                    TextColor = StaticResource<Color>("SnapLightYellow")
                                                                },
                                                            }
                                                        },
                                                    }
                                                },
                                            }
                                        }),
                                        new BoxView
                                        {
                                            Style = StaticResource<Style>("HorizontalLine"),
                                            Margin = new Thickness(0, 20)
                                        },
                                        new Label
                                        {
                                            Text = "Last 30 Days:",
                                            HorizontalOptions = LayoutOptions.Start,
                                            FontFamily = StaticResource<string>("SemiBoldFont")
                                        },
                                        (Last30DaysEmptyLabel = new Label
                                        {
                                            FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                            HorizontalOptions = LayoutOptions.Start,
                                            Text = Translate("NotEnoughData"),
                                            IsVisible = false
                                        }),
                                        (Last30DaysDataContainer = new Grid
                                        {
                                            IsVisible = false,
                                            Children = {
                                                (Last30DaysChartContainer = new Grid
                                                {
                                                    HeightRequest = 120,
                                                    WidthRequest = 120,
                                                    Margin = new Thickness(0d, -30d, 0d, 0d),
                                                    HorizontalOptions = LayoutOptions.End,
                                                }),
                                                new StackLayout
                                                {
                                                    Children = {
                                                        (Last30DaysCustomersLabel = new Label
                                                        {
                                                            FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                            HorizontalOptions = LayoutOptions.Start,
                                                        }),
                                                        new StackLayout
                                                        {
                                                            Orientation = StackOrientation.Horizontal,
                                                            Margin = new Thickness(10d, 6d),
                                                            Children = {
                                                                (Last30DaysEarnedLabel = new Label
                                                                {
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(0)
                                                                }),
                                                                new Label
                                                                {
                                                                    Style = StaticResource<Style>("FontAwesomeLabel"),
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(3, 0),
                                                                    Text = "\uF005",
                                                                    TextColor = StaticResource<Color>("SnapYellow")
                                                                },
                                                            }
                                                        },
                                                        new StackLayout
                                                        {
                                                            Orientation = StackOrientation.Horizontal,
                                                            Margin = new Thickness(10d, 6d),
                                                            Children = {
                                                                (Last30DaysRedeemedLabel = new Label
                                                                {
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(0)
                                                                }),
                                                                new Label
                                                                {
                                                                    Style = StaticResource<Style>("FontAwesomeLabel"),
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(3, 0),
                                                                    Text = "\uF005",
                                                                    TextColor = StaticResource<Color>("SnapLightYellow")
                                                                },
                                                            }
                                                        },
                                                    }
                                                },
                                            }
                                        }),
                                        new BoxView
                                        {
                                            Style = StaticResource<Style>("HorizontalLine"),
                                            Margin = new Thickness(0, 20)
                                        },
                                        new Label
                                        {
                                            Text = "Last 7 Days:",
                                            HorizontalOptions = LayoutOptions.Start,
                                            FontFamily = StaticResource<string>("SemiBoldFont")
                                        },
                                        (Last7DaysEmptyLabel = new Label
                                        {
                                            FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                            HorizontalOptions = LayoutOptions.Start,
                                            Text = Translate("NotEnoughData"),
                                            IsVisible = false
                                        }),
                                        (Last7DaysDataContainer = new Grid
                                        {
                                            IsVisible = false,
                                            Children = {
                                                (Last7DaysChartContainer = new Grid
                                                {
                                                    HeightRequest = 120,
                                                    WidthRequest = 120,
                                                    Margin = new Thickness(0d, -30d, 0d, 0d),
                                                    HorizontalOptions = LayoutOptions.End,
                                                }),
                                                new StackLayout
                                                {
                                                    Children = {
                                                        (Last7DaysCustomersLabel = new Label
                                                        {
                                                            FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                            HorizontalOptions = LayoutOptions.Start,
                                                        }),
                                                        new StackLayout
                                                        {
                                                            Orientation = StackOrientation.Horizontal,
                                                            Margin = new Thickness(10d, 6d),
                                                            Children = {
                                                                (Last7DaysEarnedLabel = new Label
                                                                {
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(0)
                                                                }),
                                                                new Label
                                                                {
                                                                    Style = StaticResource<Style>("FontAwesomeLabel"),
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(3, 0),
                                                                    Text = "\uF005",
                                                                    TextColor = StaticResource<Color>("SnapYellow")
                                                                },
                                                            }
                                                        },
                                                        new StackLayout
                                                        {
                                                            Orientation = StackOrientation.Horizontal,
                                                            Margin = new Thickness(10d, 6d),
                                                            Children = {
                                                                (Last7DaysRedeemedLabel = new Label
                                                                {
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(0)
                                                                }),
                                                                new Label
                                                                {
                                                                    Style = StaticResource<Style>("FontAwesomeLabel"),
                                                                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small"),
                                                                    Margin = new Thickness(3, 0),
                                                                    Text = "\uF005",
                                                                    TextColor = StaticResource<Color>("SnapLightYellow")
                                                                },
                                                            }
                                                        },
                                                    }
                                                },
                                            }
                                        }),
                                    }
                                },
                                (DeleteButton = new Button
                                {
                                    Style = StaticResource<Style>("TextButton"),
                                    Text = Translate("DeleteAccount"),
                                    TextColor = StaticResource<Color>("FailureRed"),
                                    IsVisible = false
                                }),
                            }
                        },
                        Footer = new Grid
                        {
                            Padding = new Thickness(0d, 10d)
                        }
                    }),
                    menuButton,
                    (BusyScreen = new CalvaLio.Controls.BusyScreen())
                }
            };

            CompanyListView.Refreshing += CompanyListView_Refreshing;
            EditNameButton.Clicked += EditNameButton_Clicked;
            ChangePhoneFormatButton.Clicked += ChangePhoneFormat_Clicked;
            DeleteButton.Clicked += Delete_Clicked;
        }

        static T StaticResource<T>(string key)
        {
            var value = Application.Current.Resources[key];
            // OnPlatform resources convert implicitly to T, picking the current platform's value.
            if (value is OnPlatform<T> onPlatform)
                return onPlatform;
            return (T)value;
        }

        static string Translate(string key)
        {
            // Extension resolved directly, without a service provider.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}

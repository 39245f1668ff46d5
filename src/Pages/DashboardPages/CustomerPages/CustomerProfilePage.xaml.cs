using Xamarin.Forms;

namespace CalvaLio.Pages.DashboardPages.CustomerPages
{
    public partial class CustomerProfilePage : ContentPage
    {
        private sealed partial class PointsHistoryTemplate
        {
            /// <summary>
            /// Builds one history row as a ViewCell whose bindings resolve against each item's
            /// Change, ChangeColor, AdjustedBy, Date and Time properties; a missing property leaves
            /// that label blank rather than throwing.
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
                // The glyph only renders as a star when the FontAwesomeLabel style supplies the
                // icon font; a dynamic resource lets the style arrive or change after the template
                // is built.
                starLabel.SetDynamicResource(VisualElement.StyleProperty, "FontAwesomeLabel");
                // Shares ChangeColor with the change text so the number and its star always show
                // the same colour.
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
                // Column indices must match the two star columns defined on the grid below; both
                // children default to column 0 without these calls.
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
                // Two equal star widths split the row in half, so a long AdjustedBy truncates at
                // the midpoint instead of pushing the date and time off screen.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(leftStack);
                grid.Children.Add(rightStack);

                // Disabled so rows stay read-only and show no selection highlight when tapped.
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

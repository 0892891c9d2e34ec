/*
 * Builds two page templates and stores them in the application resources under fixed keys. Each
 * template is a white grid whose wide first column shows the page's own content through a
 * ContentPresenter, with a one-unit second column holding a vertical divider line. The second
 * template adds a header row above the content that shows the page title. Color resources are read
 * inside each factory, so they are looked up each time a template is applied, not when it is
 * registered.
 */
using FoodJournal.Controls;
using Xamarin.Forms;

namespace FoodJournal
{
    public partial class App
    {
        /// <summary>
        /// Called right after InitializeComponent, so MenuPage.xaml and AppNavigation find both
        /// templates in the application resources.
        /// </summary>
        private void AddMenuPageTemplates()
        {
            Resources["MenuPageTemplate"] = CreateVerticalLineTemplate();
            Resources["UWPMenuPageTemplate"] = CreateDayHeaderTemplate();
        }

        private ControlTemplate CreateVerticalLineTemplate()
        {
            return new ControlTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 0,
                    BackgroundColor = Color.White,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(1) }
                    }
                };

                // No row or column is set, so the presenter lands in column 0, the star column.
                // The content fills all the width except the one-unit divider column.
                grid.Children.Add(new ContentPresenter());

                var verticalLine = new BoxView { WidthRequest = 1 };
                Grid.SetColumn(verticalLine, 1);
                // Casting the lookup result throws if this color key is missing or is not a Color.
                // That would happen when the template is applied, not at startup.
                verticalLine.Color = (Color)Resources["MenuVerticalLineColor"];
                grid.Children.Add(verticalLine);

                return grid;
            });
        }

        private ControlTemplate CreateDayHeaderTemplate()
        {
            return new ControlTemplate(() =>
            {
                var rootGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.White,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(1) }
                    }
                };

                var headerGrid = new Grid
                {
                    HeightRequest = 54,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, "IsTitleVisible");
                headerGrid.BackgroundColor = (Color)Resources["DayHeaderBackgroundColor"];
                headerGrid.Effects.Add(new AcrylicEffect());

                var titleLabel = new Label
                {
                    Margin = new Thickness(8, 0, 0, 0),
                    FontFamily = "sans-serif-light",
                    FontSize = 24,
                    VerticalOptions = LayoutOptions.Center
                };
                titleLabel.SetBinding(Label.TextProperty, new TemplateBinding("Title"));
                titleLabel.TextColor = (Color)Resources["DayHeaderFontColor"];
                headerGrid.Children.Add(titleLabel);
                rootGrid.Children.Add(headerGrid);

                var contentGrid = new Grid();
                // Row 1 is the star row, so the content takes whatever height the auto-sized
                // header row leaves.
                Grid.SetRow(contentGrid, 1);
                contentGrid.Children.Add(new ContentPresenter());
                rootGrid.Children.Add(contentGrid);

                var verticalLine = new BoxView { WidthRequest = 1 };
                Grid.SetColumn(verticalLine, 1);
                // The divider spans both rows, so it runs beside the header as well as the
                // content.
                Grid.SetRowSpan(verticalLine, 2);
                verticalLine.Color = (Color)Resources["MenuVerticalLineColor"];
                rootGrid.Children.Add(verticalLine);

                return rootGrid;
            });
        }
    }
}

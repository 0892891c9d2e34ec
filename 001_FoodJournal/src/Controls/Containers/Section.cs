/*
 * A vertical group whose first child is a horizontal header holding a label bound to Title and,
 * when set, HeaderRightView. Children added later go below the header.
 */
using Xamarin.Forms;

namespace FoodJournal.Controls.Containers
{
    /// <summary>
    /// A titled group of rows: a header with Title (and HeaderRightView on its right), then the
    /// children.
    /// </summary>
    public class Section : StackLayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Section));

        private readonly StackLayout header = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 20, 0, 5) };

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public View HeaderRightView
        {
            // The title label always sits at index 0, so the view right after it is the right
            // view.
            get => header.Children.Count > 1 ? header.Children[1] : null;
            // Setting appends rather than replaces, so a second assignment adds another view while
            // the getter still returns the first.
            set => header.Children.Add(value);
        }

        public Section()
        {
            Spacing = 0;
            var title = new Label { Style = (Style)Application.Current.Resources["LabelCellHeader"], VerticalOptions = LayoutOptions.End };
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            header.Children.Add(title);
            Children.Add(header);
        }
    }
}

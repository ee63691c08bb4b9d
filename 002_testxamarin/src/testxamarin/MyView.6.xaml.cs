/*
 * Builds, in code, the list cell for one device row: a grid holding one horizontal stack with an
 * id badge, a name label and 24 bars. The labels bind to IdDevice, ColorID and TenDuAn on the
 * row's binding context. Each bar binds its width and colour to DataGet through two converters,
 * passing its own slot number so the converters can pick that slot's value. FindResource looks up
 * those converters.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace testxamarin
{
    [DesignTimeVisible(false)]
    public partial class MyView : ContentPage
    {
        /// <summary>
        /// Bar parameters run from 1 up to this count, one bar per slot.
        /// </summary>
        private const int BarCount = 24;

        public MyView()
        {
            InitializeComponent ();
        }

        private ViewCell CreateDeviceRow()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(0),
                ColumnSpacing = 0,
                Padding = new Thickness(0)
            };
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SemiLight");
            // A single row of fixed height 10, which leaves room for the 8-high bars.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var stack = new StackLayout
            {
                Spacing = 1,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(stack, 0);
            Grid.SetColumnSpan(stack, 1);
            Grid.SetRow(stack, 0);

            var idLabel = new Label
            {
                Margin = new Thickness(0, 0, 5, 0),
                WidthRequest = 24,
                MaxLines = 1,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 8,
                FontFamily = "Arial",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            idLabel.SetBinding(Label.TextProperty, "IdDevice");
            // The badge background comes from each item's ColorID, so every device keeps its own
            // colour.
            idLabel.SetBinding(VisualElement.BackgroundColorProperty, "ColorID");
            stack.Children.Add(idLabel);

            var nameLabel = new Label
            {
                Margin = new Thickness(0),
                FontSize = 9,
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, "TenDuAn");
            nameLabel.SetDynamicResource(Label.TextColorProperty, "TextBlack");
            stack.Children.Add(nameLabel);

            // Looked up once per row and shared by all bars; only the parameter differs between
            // bars.
            var sizeConverter = (IValueConverter)FindResource("ConverterSize");
            var colorConverter = (IValueConverter)FindResource("ConverterColor");

            for (int index = 1; index <= BarCount; index++)
            {
                // The parameter is passed as a string, so the third bar gets "3".
                string parameter = index.ToString();
                var bar = new BoxView
                {
                    HeightRequest = 8,
                    Margin = new Thickness(0)
                };
                // Both bindings read the same DataGet value: one converter turns it into a width,
                // the other into a colour.
                bar.SetBinding(VisualElement.WidthRequestProperty, new Binding("DataGet", converter: sizeConverter, converterParameter: parameter));
                bar.SetBinding(VisualElement.BackgroundColorProperty, new Binding("DataGet", converter: colorConverter, converterParameter: parameter));
                stack.Children.Add(bar);
            }

            grid.Children.Add(stack);
            return new ViewCell { View = grid };
        }

        private object FindResource(string key)
        {
            // A key found in the page's own resources wins over the application-wide one.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}

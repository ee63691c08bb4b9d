/*
 * Builds in code the list cell for one inverter: a six-row grid whose child views bind by path
 * name to whatever BindingContext the cell receives, so each path must exist as a property on that
 * item. CreateDeviceCell lays out the grid, and the small factory helpers make icons, value
 * labels, style lookups and chart-with-legend blocks. Image names go through PlatformImage so one
 * name works on Android, iOS and UWP. Several views share a grid cell and are placed apart by left
 * margins or stacked, and this relies on the order in which they are added.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microcharts.Forms;
using testxamarin.Services;
using testxamarin.ViewModels;
using testxamarin.Views;
using Xamarin.Forms;

namespace testxamarin
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Returns a new ViewCell each call, so no views are shared between rows. Rows 0–3 hold
        /// text at 20/18/18/18 units, and rows 4 and 5 hold the two charts. Column 0 sizes to its
        /// content, which is the 20-wide status strip, and column 1 takes the remaining width.
        /// </summary>
        private ViewCell CreateDeviceCell()
        {
            var grid = new Grid
            {
                RowSpacing = 2,
                Margin = new Thickness(0, 1, 0, 0),
                ColumnSpacing = 15,
                Padding = new Thickness(5, 8, 5, 8)
            };
            // A dynamic resource, unlike the FindStyle lookups, follows later replacement of
            // "SemiLight" in the resources.
            grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SemiLight");

            grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 18 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 18 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 18 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 115 });
            grid.RowDefinitions.Add(new RowDefinition { Height = 114 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var errorFrame = new Frame
            {
                WidthRequest = 20,
                HeightRequest = 40,
                HasShadow = false
            };
            errorFrame.SetBinding(VisualElement.BackgroundColorProperty, "ColorError");
            // The frame, the IR label and the inverter image all sit in column 0. Children added
            // later draw on top, so the image covers the IR label, which covers this error frame.
            AddToGrid(grid, errorFrame, 0, 0, 3, 1);

            var irLabel = new Label
            {
                Padding = new Thickness(0, 2, 0, 2),
                Margin = new Thickness(0, 0, 0, 2),
                WidthRequest = 20,
                MaxLines = 1,
                VerticalOptions = LayoutOptions.End,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center
            };
            irLabel.SetBinding(Label.TextProperty, "IR");
            irLabel.SetBinding(VisualElement.BackgroundColorProperty, "ColorIR");
            irLabel.SetBinding(Label.TextColorProperty, "ColorIRText");
            // Spans one row more than the frame. With VerticalOptions End it sits at the bottom of
            // rows 0–3, below the image area.
            AddToGrid(grid, irLabel, 0, 0, 4, 1);

            var inverterImage = new Image
            {
                Margin = new Thickness(-2, -3, -3, -3),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = PlatformImage("Inverter")
            };
            AddToGrid(grid, inverterImage, 0, 0, 3, 1);

            var idLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 20,
                FontSize = 14,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            idLabel.SetBinding(VisualElement.BackgroundColorProperty, "ColorSelection");
            idLabel.SetBinding(Label.TextProperty, "IdDevice");
            // Row 0 of column 1 holds four views in one cell, kept apart only by left margins. The
            // 20-wide id is at 0, the serial at 25, the thermometer icon at 180 (ending at 192),
            // and the temperature at 197. Widening an item means moving the margins after it.
            AddToGrid(grid, idLabel, 0, 1, 1, 2);

            var serialLabel = new Label
            {
                Margin = new Thickness(25, 1, 0, 0),
                FontSize = 14,
                TextColor = Color.FromHex("#242424"),
                FontAttributes = FontAttributes.Bold
            };
            serialLabel.SetBinding(Label.TextProperty, "SN");
            AddToGrid(grid, serialLabel, 0, 1, 1, 2);

            var temperatureLabel = new Label
            {
                Margin = new Thickness(197, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                Style = FindStyle("ValueLabel"),
                WidthRequest = 45,
                HorizontalTextAlignment = TextAlignment.Center
            };
            temperatureLabel.SetBinding(Label.TextProperty, "TempString");
            temperatureLabel.SetBinding(Label.TextColorProperty, "ColorTempText");
            temperatureLabel.SetBinding(VisualElement.BackgroundColorProperty, "ColorTemp");
            AddToGrid(grid, temperatureLabel, 0, 1, 1, 2);

            var temperatureImage = new Image
            {
                Margin = new Thickness(180, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 12,
                Source = PlatformImage("temp")
            };
            AddToGrid(grid, temperatureImage, 0, 1, 1, 2);

            var statusRow = CreateValueRow();
            statusRow.Children.Add(CreateIcon("status"));
            // Each value row is a run of icon and bound-label pairs. The text and styling come
            // only from the bound property and the "ValueLabel" style.
            statusRow.Children.Add(CreateValueLabel("TrangThai"));
            statusRow.Children.Add(CreateIcon("ic_calories"));
            statusRow.Children.Add(CreateValueLabel("CongXuat"));
            AddToGrid(grid, statusRow, 1, 1, 1, 2);

            var errorRow = CreateValueRow();
            errorRow.Children.Add(CreateIcon("error"));
            errorRow.Children.Add(CreateValueLabel("Loi"));
            errorRow.Children.Add(CreateIcon("total"));
            errorRow.Children.Add(CreateValueLabel("E_TodayString"));
            AddToGrid(grid, errorRow, 2, 1, 1, 2);

            var voltageRow = CreateValueRow();
            voltageRow.BackgroundColor = Color.FromHex("#E2E2E2");
            voltageRow.Padding = new Thickness(2);
            voltageRow.Children.Add(CreateIcon("electric"));
            voltageRow.Children.Add(CreateValueLabel("DienAp"));
            AddToGrid(grid, voltageRow, 3, 1, 1, 2);

            var lastTimeLabel = new Label
            {
                TextColor = Color.Gray,
                FontSize = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            lastTimeLabel.SetBinding(Label.TextProperty, "ThoiGianTruoc");
            // Shares row 3 with the voltage row. HorizontalOptions End pushes the timestamp to the
            // right edge so the two do not overlap while both are short.
            AddToGrid(grid, lastTimeLabel, 3, 1, 1, 2);

            // Each chart area spans both columns, filling the 115- and 114-unit rows.
            AddToGrid(grid, CreateChartArea("BieuDoChart", "TenDo1", "TenCam1", new Thickness(0, 2, 0, 0)), 4, 0, 1, 3);
            AddToGrid(grid, CreateChartArea("BieuDoChart2", "TenDo2", "TenCam2", new Thickness(0)), 5, 0, 1, 3);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Sets the attached row, column and span properties before adding the view to the grid.
        /// </summary>
        private static void AddToGrid(Grid grid, View view, int row, int column, int rowSpan, int columnSpan)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            Grid.SetRowSpan(view, rowSpan);
            Grid.SetColumnSpan(view, columnSpan);
            grid.Children.Add(view);
        }

        /// <summary>
        /// Android and iOS get the bare name, left for the native resource lookup. UWP gets a
        /// packaged file path, so "temp" becomes "Assets/temp.png". The return converts the
        /// OnPlatform value to ImageSource right away, using the platform that is current at that
        /// moment.
        /// </summary>
        private static ImageSource PlatformImage(string name)
        {
            var source = new OnPlatform<ImageSource>();
            source.Platforms.Add(new On
            {
                Platform = new List<string> { Device.Android, Device.iOS },
                Value = name
            });
            source.Platforms.Add(new On
            {
                Platform = new List<string> { Device.UWP },
                Value = "Assets/" + name + ".png"
            });
            return source;
        }

        /// <summary>
        /// Checks the page's own resources first, then the application's. Returns null if the key
        /// is absent in both or the value is not a Style. The lookup happens once, at the call, so
        /// the label keeps the style it found even if the resource changes later.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }

        /// <summary>
        /// Horizontal and start-aligned, so the row is only as wide as its children rather than
        /// stretching across the cell.
        /// </summary>
        private static StackLayout CreateValueRow()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// Fixes the width at 12 so icons line up with the 12-wide thermometer in row 0.
        /// </summary>
        private static Image CreateIcon(string name)
        {
            return new Image
            {
                WidthRequest = 12,
                Source = PlatformImage(name)
            };
        }

        /// <summary>
        /// Instance method because FindStyle reads the page's Resources.
        /// </summary>
        private Label CreateValueLabel(string path)
        {
            var label = new Label
            {
                Style = FindStyle("ValueLabel"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// Both the chart and the legend go into one single-cell grid and overlap, with the legend
        /// pushed down by its top margin. The chart is 90 high and the legend margin is 96, leaving
        /// a 6-unit gap. The legend colours are fixed here; only the series names come from the
        /// bound paths.
        /// </summary>
        private static Grid CreateChartArea(string chartPath, string redNamePath, string orangeNamePath, Thickness chartMargin)
        {
            var area = new Grid();

            var chart = new ChartView
            {
                Margin = chartMargin,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 90,
                BackgroundColor = Color.Transparent
            };
            chart.SetBinding(ChartView.ChartProperty, chartPath);
            area.Children.Add(chart);

            var legend = new StackLayout
            {
                Margin = new Thickness(0, 96, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            // The red box is inset 4 from the left edge. The orange box's 6-unit margin separates
            // it from the first name label.
            legend.Children.Add(CreateLegendBox(4, Color.Red));
            legend.Children.Add(CreateLegendLabel(redNamePath));
            legend.Children.Add(CreateLegendBox(6, Color.Orange));
            legend.Children.Add(CreateLegendLabel(orangeNamePath));
            area.Children.Add(legend);

            return area;
        }

        /// <summary>
        /// Square 9×9 swatch. Start alignment on both axes keeps it from stretching to the row
        /// height.
        /// </summary>
        private static BoxView CreateLegendBox(double left, Color color)
        {
            return new BoxView
            {
                Margin = new Thickness(left, 0, 0, 0),
                WidthRequest = 9,
                HeightRequest = 9,
                BackgroundColor = color,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        /// <summary>
        /// Text colour is a dynamic resource, so it follows changes to "TextBlack". The text itself
        /// comes from the binding path.
        /// </summary>
        private static Label CreateLegendLabel(string path)
        {
            var label = new Label
            {
                Margin = new Thickness(0),
                FontSize = 8,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            label.SetDynamicResource(Label.TextColorProperty, "TextBlack");
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}

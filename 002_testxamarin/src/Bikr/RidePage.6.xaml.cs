/*
 * Builds the row template for the page's item list in code. Each row is a one-row grid holding a
 * horizontal strip of three labels, with an on/off switch laid over it. The row's binding context
 * must expose NamePro, Title, Value, IsVisible and IsChecked, since those are the bound property
 * names.
 */
using Xamarin.Forms;
using System.Diagnostics;
using Xamarin.Forms.Xaml;
using testxamarin.Helper;
using testxamarin;
using testxamarin.Entities;
using WebApi.Entities;
using WpfApplication1.GetDataApi;
using testxamarin.Resx;
using SkiaSharp.Views.Forms;
using SkiaSharp;

namespace Bikr
{
    	public partial class RidePage : ContentPage
    	{
        	private DataTemplate CreateItemTemplate()
        	{
            		// The factory runs once per created cell, so each row gets its own controls
            		// and its own subscription to the toggle handler.
            		return new DataTemplate(() =>
            		{
                			var grid = new Grid
                			{
                    				Margin = new Thickness(0, 1, 0, 0),
                    				RowSpacing = 2
                			};
                			// A dynamic resource rather than a fixed color, so the background
                			// follows the SemiLight resource and changes when it does.
                			grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SemiLight");
                			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                			var stack = new StackLayout
                			{
                    				Orientation = StackOrientation.Horizontal,
                    				HorizontalOptions = LayoutOptions.FillAndExpand,
                    				Margin = new Thickness(0, 2, 0, 0)
                			};

                			// Fixed widths of 70 and 100 on the first two labels keep the columns
                			// aligned across rows.
                			var nameLabel = new Label
                			{
                    				WidthRequest = 70,
                    				Margin = new Thickness(10, 0, 0, 0),
                    				VerticalOptions = LayoutOptions.Center,
                    				FontSize = 11,
                    				FontAttributes = FontAttributes.Bold,
                    				TextColor = Color.Black
                			};
                			nameLabel.SetBinding(Label.TextProperty, "NamePro");
                			stack.Children.Add(nameLabel);

                			var titleLabel = new Label
                			{
                    				WidthRequest = 100,
                    				Margin = new Thickness(10, 0, 0, 0),
                    				VerticalOptions = LayoutOptions.Center,
                    				FontSize = 11,
                    				TextColor = Color.Black
                			};
                			titleLabel.SetBinding(Label.TextProperty, "Title");
                			stack.Children.Add(titleLabel);

                			var valueLabel = new Label
                			{
                    				Margin = new Thickness(15, 0, 0, 0),
                    				VerticalOptions = LayoutOptions.Center,
                    				FontSize = 11,
                    				TextColor = Color.Black
                			};
                			valueLabel.SetBinding(Label.TextProperty, "Value");
                			stack.Children.Add(valueLabel);

                			// The stack and the switch are both added without a row or column, so
                			// both sit in cell 0,0; End alignment keeps the switch at the right
                			// edge.
                			grid.Children.Add(stack);

                			var toggle = new Switch
                			{
                    				VerticalOptions = LayoutOptions.Center,
                    				HorizontalOptions = LayoutOptions.End,
                    				Margin = new Thickness(0, 0, 10, 0)
                			};
                			toggle.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
                			toggle.SetBinding(Switch.IsToggledProperty, "IsChecked");
                			// Toggled fires on any change of IsToggled, including changes made by
                			// the IsChecked binding, not only on user taps.
                			toggle.Toggled += HandleSwitchToggledByUser;
                			grid.Children.Add(toggle);

                			return new ViewCell { View = grid };
            		});
        	}
    	}
}

/*
 * Code-behind for the inverter page: the constructor builds the XAML layout, and a touch handler
 * wired to the TouchEffect on the chart grid writes each press, move and release to debug output.
 */
using Microcharts;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static testxamarin.Controller.Loader;

namespace Bikr
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RidePage : ContentPage
    {

        public RidePage()
        {
            // Must run before any named view from the XAML is used, since it creates those views
            // and attaches the XAML event handlers.
            InitializeComponent();
        }

        public void OnTouchEffectAction(object sender, TouchTracking.TouchActionEventArgs args)
        {
            // Any other action type matches no case and is not logged.
            switch (args.Type)
            {
                case TouchTracking.TouchActionType.Pressed:
                    System.Diagnostics.Debug.WriteLine($"Touch started {args.Id}");
                    break;
                case TouchTracking.TouchActionType.Moved:
                    System.Diagnostics.Debug.WriteLine($"Touch moved {args.Id}");
                    break;
                case TouchTracking.TouchActionType.Released:
                    System.Diagnostics.Debug.WriteLine($"Touch ended {args.Id}");
                    break;
            }
        }
    }
}

/*
 * Charts logged inverter readings against the hour of day on an OxyPlot model, and draws an
 * inverter picture with SkiaSharp. When a switch toggles, HandleSwitchToggledByUser compares each
 * property in listthuoctinh with the model's series by title. It removes lines for unchecked
 * properties and adds lines for checked ones, building each line only once from listdvInverter and
 * caching it on the property. It then removes every axis but the first and adds one per distinct
 * unit, or brings back the default power axis and the three default series when nothing is
 * checked. LoadData fetches an inverter bitmap, which OnCanvasViewPaintSurface stretches over the
 * canvas view, then steps the background through images from MakeRequestMonthAsync.
 */
using Microcharts;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using WebApi.Entities;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bikr
{
    public partial class RidePage : ContentPage
    {

        private void HandleSwitchToggledByUser(object sender, ToggledEventArgs e)
        {
            // Unless luachon is 2, Button_Clicked_2 runs first with the same arguments, before any
            // series are compared.
            if ( luachon != 2 )
            {
                 Button_Clicked_2(sender, e);
            }
        
            int soLuongCheck = 0;
            // isDelete turns true when any series is removed or added in the loop below, and only
            // then are the axes rebuilt.
            bool isDelete = false;
            for ( var i = 0; i < listthuoctinh.Count; i++ )
            {
            
            bool kiemTraTonTai = false;
                // Series match properties by Title equal to NamePro; the loop breaks right after
                // RemoveAt, so the shifted indices are never read.
                for ( var j = 0; j < oxyplot.Model.Series.Count; j++ )
                {
                    if ( listthuoctinh[i].NamePro == oxyplot.Model.Series[j].Title )
                    {
                        if ( listthuoctinh[i].IsChecked == false )
                        {
                            isDelete = true;
                            oxyplot.Model.Series.RemoveAt(j);
                            break;
                        }
                        else
                        {
                            kiemTraTonTai = true;
                            soLuongCheck++;
                            break;
                        }
                    }
                }
                // A checked property with no series on the plot gets one. Its LineSeries is built
                // only while lineoxy is null, so later toggles re-add the same object with its
                // points and MaxValue/MinValue already set.
                if ( listthuoctinh[i].IsChecked == true && kiemTraTonTai == false )
                {
                    if( listthuoctinh[i].lineoxy == null )
                    {
                    // A line is built only for a property with a non-empty unit; the unit becomes
                    // YAxisKey, so the line binds to the axis keyed by that unit in the rebuild
                    // below.
                    if(listthuoctinh[i].donvi != null && listthuoctinh[i].donvi.Length > 0)
                    {
                                var color1 = GetColorNext();
                                listthuoctinh[i].lineoxy = new LineSeries { LineStyle = LineStyle.Solid, Color = color1 };
                                listthuoctinh[i].lineoxy.Title = listthuoctinh[i].NamePro;
                                listthuoctinh[i].lineoxy.StrokeThickness = 2;
                                listthuoctinh[i].lineoxy.BrokenLineThickness = 2;
                                listthuoctinh[i].lineoxy.YAxisKey = listthuoctinh[i].donvi;

                                listthuoctinh[i].lineoxy.MarkerSize = 2;
                                // With MarkerType.None, the marker size, stroke and fill set here
                                // are not drawn.
                                listthuoctinh[i].lineoxy.MarkerType = MarkerType.None;
                                listthuoctinh[i].lineoxy.MarkerStroke = color1;
                                listthuoctinh[i].lineoxy.MarkerFill = color1;
                                listthuoctinh[i].lineoxy.MarkerStrokeThickness = 1.0;

                                var isParseInt = false;
                                // The first record decides the cast for all records. If the
                                // runtime type name of its value contains "Int", every value is
                                // unboxed as int, otherwise as double. This reads
                                // listdvInverter[0], so the list must hold at least one record
                                // here.
                                if ( listdvInverter[0][listthuoctinh[i].NamePro].GetType().ToString().Contains("Int") ) { isParseInt = true; }

                                // Each point's X is the record time as hours since midnight, so
                                // 13:30 gives 13.5. MaxValue and MinValue widen to cover every
                                // value and later set the range of the unit axis.
                                for ( var j = 0; j < listdvInverter.Count; j++ )
                                {
                                    if ( isParseInt ) {
                                        var dt = (int)listdvInverter[j][listthuoctinh[i].NamePro];
                                        if ( dt > listthuoctinh[i].MaxValue ) { listthuoctinh[i].MaxValue = dt; }
                                        if ( dt < listthuoctinh[i].MinValue ) { listthuoctinh[i].MinValue = dt; }

                                        listthuoctinh[i].lineoxy.Points.Add(
                                           new DataPoint(listdvInverter[j].Datetime.Value.TimeOfDay.TotalHours, dt));
                                    }
                                    else {
                                        var dt = (double)listdvInverter[j][listthuoctinh[i].NamePro];
                                        if ( dt > listthuoctinh[i].MaxValue ) { listthuoctinh[i].MaxValue = dt; }
                                        if ( dt < listthuoctinh[i].MinValue ) { listthuoctinh[i].MinValue = dt; }

                                        listthuoctinh[i].lineoxy.Points.Add(
                                            new DataPoint(listdvInverter[j].Datetime.Value.TimeOfDay.TotalHours, dt));
                                    }
                                }

                                CheckListPoint(listthuoctinh[i].lineoxy);



                    }
                    }
                    soLuongCheck++;
                    isDelete = true;
                    // Reached for every checked property not yet on the plot, including a line
                    // cached from an earlier toggle.
                    oxyplot.Model.Series.Add(listthuoctinh[i].lineoxy);
                    }

            }


            if ( isDelete )
            {
                // isNewCapNhat is raised whenever the set of plotted lines changes.
                isNewCapNhat = true;
                // Scanning from the end, the break means only the last series tagged "linexoa" is
                // removed.
                for ( int i = oxyplot.Model.Series.Count - 1; i >= 0; i-- )
                {
                    if (oxyplot.Model.Series[i].Tag != null && oxyplot.Model.Series[i].Tag.ToString() == "linexoa" )
                    {
                        oxyplot.Model.Series.RemoveAt(i);
                        break;
                    }
                }
                // The loop stops before index 0, so the first axis stays and all unit axes are
                // rebuilt from the checked properties.
                for ( int i = oxyplot.Model.Axes.Count - 1; i > 0; i-- )
                {
                    oxyplot.Model.Axes.RemoveAt(i);
                }

                // dv counts the unit axes added so far and picks each new axis's placement.
                var dv = 0;
                bool isTonTai = false;
                for ( int i = 0; i < listthuoctinh.Count; i++ )
                {


                    if ( listthuoctinh[i].IsChecked == true )
                    {
                        isTonTai = true;
                        bool ktdvTonTai = false;
                        // A later property with the same unit widens the existing axis instead of
                        // adding one. MajorStep then becomes a tenth of that property's own range,
                        // not of the widened axis. E.g. an axis 0..100 and a property 10..200 give
                        // Maximum 200 and MajorStep (200-10)/10 = 19.
                        for ( int j = 0; j < oxyplot.Model.Axes.Count; j++ )
                        {
                            if ( listthuoctinh[i].donvi == oxyplot.Model.Axes[j].Key )
                            {
                                ktdvTonTai = true;
                                if ( listthuoctinh[i].MaxValue > oxyplot.Model.Axes[j].Maximum )
                                {
                                    oxyplot.Model.Axes[j].Maximum = listthuoctinh[i].MaxValue;
                                    oxyplot.Model.Axes[j].MajorStep = (listthuoctinh[i].MaxValue - listthuoctinh[i].MinValue) / 10;
                                }
                                if ( listthuoctinh[i].MinValue < oxyplot.Model.Axes[j].Minimum )
                                {
                                    oxyplot.Model.Axes[j].Minimum = listthuoctinh[i].MinValue;
                                    oxyplot.Model.Axes[j].MajorStep = (listthuoctinh[i].MaxValue - listthuoctinh[i].MinValue) / 10;
                                }

                                break;
                            }
                        }


                        if ( ktdvTonTai == false )
                        {
                            // The first unit goes on the left and the second on the right. Any
                            // further unit gets a hidden right axis, so its line still has an axis
                            // with a matching key. E.g. checked units V, A, V, Hz give V left, A
                            // right, V widened and Hz hidden. If a property's MaxValue equals its
                            // MinValue, MajorStep is 0.
                            if ( dv == 0 )
                            {
                                oxyplot.Model.Axes.Add(new OxyPlot.Axes.LinearAxis()
                                {
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    Maximum = listthuoctinh[i].MaxValue,
                                    Minimum = listthuoctinh[i].MinValue,
                                    MajorStep = (listthuoctinh[i].MaxValue - listthuoctinh[i].MinValue) / 10,

                                    AxislineThickness = 2,
                                    AxislineColor = OxyColors.DarkGray,
                                    Title = listthuoctinh[i].donvi,
                                    MinorTickSize = 4,
                                    MajorTickSize = 7,
                                    FontSize = 8,
                                    TicklineColor = OxyColors.DarkGray,
                                    MajorGridlineStyle = LineStyle.Dash,
                                    MajorGridlineThickness = 0.5,
                                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                                    Key = listthuoctinh[i].donvi
                                }) ;

                            }
                            else if ( dv == 1 )
                            {
                                // dv is 1 in this branch, so AxisDistance is (1-1)*36 = 0.
                                oxyplot.Model.Axes.Add(new OxyPlot.Axes.LinearAxis()
                                {
                                    Position = OxyPlot.Axes.AxisPosition.Right,
                                    Maximum = listthuoctinh[i].MaxValue,
                                    Minimum = listthuoctinh[i].MinValue,
                                    MajorStep = (listthuoctinh[i].MaxValue - listthuoctinh[i].MinValue) / 10,

                                    AxislineThickness = 2,
                                    AxislineColor = OxyColors.DarkGray,
                                    Title = listthuoctinh[i].donvi,
                                    MinorTickSize = 4,
                                    MajorTickSize = 7,
                                    FontSize = 8,
                                    TicklineColor = OxyColors.DarkGray,
                                    MajorGridlineStyle = LineStyle.Dash,
                                    MajorGridlineThickness = 0.5,
                                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                                    Key = listthuoctinh[i].donvi,
                                    AxisDistance = (dv - 1)*36
                                });
                            }
                            else
                            {
                                oxyplot.Model.Axes.Add(new OxyPlot.Axes.LinearAxis()
                                {
                                    Position = OxyPlot.Axes.AxisPosition.Right,
                                    Maximum = listthuoctinh[i].MaxValue,
                                    Minimum = listthuoctinh[i].MinValue,
                                    MajorStep = (listthuoctinh[i].MaxValue - listthuoctinh[i].MinValue) / 10,

                                    AxislineThickness = 2,
                                    AxislineColor = OxyColors.DarkGray,
                                    Title = listthuoctinh[i].donvi,
                                    MinorTickSize = 4,
                                    MajorTickSize = 7,
                                    FontSize = 8,
                                    TicklineColor = OxyColors.DarkGray,
                                    MajorGridlineStyle = LineStyle.Dash,
                                    MajorGridlineThickness = 0.5,
                                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                                    Key = listthuoctinh[i].donvi,
                                    IsAxisVisible = false
                                });
                            }
                            dv += 1;
                        }
                    }
                }
                // With any property checked, the three default series are taken off the plot so
                // only the property lines show.
                if ( isTonTai )
                {
                    oxyplot.Model.Series.Remove(listInverter);
                    oxyplot.Model.Series.Remove(listloi);
                    oxyplot.Model.Series.Remove(listcanhbao);

                }
                else
                {
                    // The default axis is keyed "kWh" and runs from 0 to the largest Pac with ten
                    // steps; e.g. a peak of 50 gives MajorStep 5. Pac.Value requires every record
                    // to carry a Pac value.
                    oxyplot.Model.Axes.Add(new OxyPlot.Axes.LinearAxis()
                    {
                        Position = OxyPlot.Axes.AxisPosition.Left,
                        Maximum = listdvInverter.Max(p => p.Pac.Value),
                        Minimum = 0,
                        MajorStep = listdvInverter.Max(p => p.Pac.Value) / 10,

                        AxislineThickness = 2,
                        AxislineColor = OxyColors.DarkGray,
                        MinorTickSize = 4,
                        MajorTickSize = 7,
                        FontSize = 8,
                        TicklineColor = OxyColors.DarkGray,
                        MajorGridlineStyle = LineStyle.Dash,
                        MajorGridlineThickness = 0.5,
                        MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                        Key = "kWh",
                    }) ;
                    oxyplot.Model.Series.Add(listInverter);
                    oxyplot.Model.Series.Add(listloi);
                    oxyplot.Model.Series.Add(listcanhbao);

                    // Sorts by the text of the checked flag followed by Title, descending.
                    // Clearing ItemsSource first makes the list view drop its old items before it
                    // takes the reordered list.
                    listthuoctinh = listthuoctinh.OrderByDescending(p => p.IsChecked.ToString() + p.Title).ToList();
                    listView.ItemsSource = null;
                    listView.ItemsSource = listthuoctinh;
                }
                // Passing true makes OxyPlot reread the series data before redrawing, so added or
                // removed lines and the new axes appear.
                oxyplot.Model.InvalidatePlot(true);

            }
        }
       
            
        
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var imageInfo = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvass = surface.Canvas;
            // Nothing is drawn until LoadData has set bitmap. The bitmap is stretched over the
            // whole surface rectangle, and the null paint leaves drawing at its defaults.
            if (bitmap != null)
            {
                canvass.DrawBitmap(bitmap, imageInfo.Rect, null);
            }
        }
        /// <summary>
        /// Being async void, its callers cannot await it or observe its exceptions.
        /// </summary>
        private async void LoadData(int inv)
        {
            // Only inverter numbers up to 6 load; a larger number returns with nothing changed.
            if ( inv > 6 ) { return; }
            try
            {
                // The picture for inverter number inv is fetched and kept in bitmap, which the
                // paint handler draws on the next repaint.
                bitmap = GetDataApiService.GetImageStream("https://images.example/shareimage/SolroTor/SolroTor/6%20INVERTER/IN%20"+inv+".png");
                canvas = new SKCanvas(bitmap);
                // Months 1 through 18 are awaited one after another, and the canvas view is
                // invalidated after each so it repaints. An exception anywhere ends the sequence
                // quietly and leaves the last image that was set in place.
                for ( int i = 1; i <= 18; i++ )
                {
                    background.Source = await MakeRequestMonthAsync(inv, i);
                    canvasView.InvalidateSurface();
                }


            }
            catch ( Exception )
            {

            }
        }
    }
}

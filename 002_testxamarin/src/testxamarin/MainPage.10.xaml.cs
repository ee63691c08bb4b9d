/*
 * Code-behind for a page that draws an OxyPlot time chart and several bar charts. Taps on the time
 * chart arrive as an integer position, which is mapped onto the current range of the first axis. A
 * tap that comes within 200 ms of the previous one toggles a five-times zoom; any other tap
 * redraws a single vertical marker series. The taps share the fields lastclick, zoom and
 * selectLine, and they need oxyplot.Model to be set with its time axis at index 0. The other
 * methods turn DeviceLog records into an OxyPlot bar model of daily energy per device and into
 * Microcharts bar charts of per-string voltage and voltage-times-current.
 */
using Microcharts;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using WebApi.Entities;

namespace testxamarin
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Returns the Y of the series point nearest to x, and puts that point's X in xasis. Only
        /// points less than half a major step of the first axis from x count. On a tie the
        /// right-hand point wins. When no point is in range, both the result and xasis are 0.
        /// </summary>
        private double FindPoinNearXAxis(LineSeries s,double x,out double xasis)
        {
            
            double val2 = 0;
            // The value 1000000 marks that no left-hand point has been found yet.
            double xdis = 1000000;
            xasis = 0;
            for (int i = 0; i < s.Points.Count(); i++)
            {               
                // Points at or left of x keep overwriting the candidate, so the last one within
                // range is kept.
                if (s.Points[i].X <= x)
                {
                    if(x - s.Points[i].X < oxyplot.Model.Axes[0].MajorStep / 2)
                    {
                      
                        xdis = s.Points[i].X;
                        val2 = s.Points[i].Y;
                    }
                }


                // The first right-hand point within range ends the scan, so this assumes the
                // points are sorted by X.
                if (s.Points[i].X > x)
                {
                    if (s.Points[i].X - x < oxyplot.Model.Axes[0].MajorStep / 2)
                    {
                        if (xdis != 1000000)
                        {
                            // Example with a half step of 1.5 and x = 10: a left point at 9
                            // (distance 1) beats a right point at 10.5 (distance 0.5) only if 1 <
                            // 0.5. It doesn't, so 10.5 is returned.
                            if ((x - xdis) < (s.Points[i].X - x))
                            {
                                xasis = xdis;
                                return val2;
                            }
                        }

                        xasis = s.Points[i].X;
                        return s.Points[i].Y;
                    }
                }


            }
            // No right-hand point was in range, so a left-hand candidate is used if there is one.
            if (xdis != 1000000)
            {
                xasis = xdis;
                return val2;
            }
            return 0;
        }
        /// <summary>
        /// Clears and hides every Label in stValue, so all of its children must be Labels or the
        /// cast throws. It returns 0 in every case, since val is never changed.
        /// </summary>
        private double SetValue(double x)
        {
            double val = 0;
            for (int i = 0; i < stValue.Children.Count; i++)
            {
                var lb = (Label)stValue.Children[i];
                lb.Text = "";
                lb.IsVisible = false;
            }
            return val;
        }
        /// <summary>
        /// Only int identifiers are handled; any other value is ignored, and lastclick is not
        /// updated.
        /// </summary>
        public void onTabPressed(object componentIdentifier)
        {
            if (componentIdentifier is int)
            {
                int v = (int)componentIdentifier;
                {
                    double xmax = oxyplot.Model.Axes[0].ActualMaximum;
                    double xmin = oxyplot.Model.Axes[0].ActualMinimum;
                    // The position is treated as one of 300 steps across the visible range. With
                    // the range at 0–24, v = 150 gives x = 24 / 300 × 150 = 12.
                    double x = (xmax - xmin) / 300 * v + xmin;


                    // This tap counts as a double tap if it comes less than 200 ms after the
                    // previous int tap. The first of those two taps has already drawn a marker.
                    if ((DateTime.Now - lastclick).TotalMilliseconds < 200)
                    {
                        stepzoom = (int)componentIdentifier;
                        if (zoom == false)
                        {
                            // Zooms in five times around the tapped x and divides the major step
                            // by the same factor, so the grid keeps its density. For example, a
                            // step of 3 becomes 0.6.
                            ZoomAt(oxyplot.Model.Axes[0], 5, x);
                            oxyplot.Model.Axes[0].MajorStep = oxyplot.Model.Axes[0].MajorStep / 5;
                            oxyplot.Model.InvalidatePlot(false);
                            zoom = true;
                        }
                        else
                        {
                            // Zooming out restores the fixed 0–24 range with step 3. Reset() drops
                            // the zoom so that Minimum and Maximum apply again.
                            zoom = false;
                            oxyplot.Model.Axes[0].MajorStep = 3;
                            oxyplot.Model.Axes[0].Minimum = 0;
                            oxyplot.Model.Axes[0].Maximum = 24;
                            oxyplot.Model.Axes[0].Reset();
                            oxyplot.Model.InvalidatePlot(true);
                        }

                    }
                    else
                    {
                        // Only one marker series exists at a time, because the previous one is
                        // removed before a new one is made.
                        if (selectLine != null)
                        {
                            oxyplot.Model.Series.Remove(selectLine);
                        }

                        // The marker is a two-point vertical line on the axis keyed "p", drawn in
                        // white with alpha 100 so that it is partly transparent.
                        selectLine = new LineSeries
                        {

                            MarkerType = MarkerType.None,

                            MarkerSize = 2,
                            MarkerStroke = OxyColors.White,
                            YAxisKey = "p",
                            Color = OxyColor.FromArgb(100, 255, 255, 255),
                            StrokeThickness = 2,
                            MarkerFill = OxyColors.SkyBlue,
                            MarkerStrokeThickness = 5,
                        };
                        double xasis = SetValue(x);
                        // If xasis is 0, the line goes at the tapped x; otherwise it goes at
                        // xasis.
                        if (xasis == 0)
                        {
                            selectLine.Points.Add(new DataPoint(x, 0));
                            selectLine.Points.Add(new DataPoint(x, 10));
                            oxyplot.Model.Series.Add(selectLine);
                            oxyplot.Model.InvalidatePlot(true);
                        }
                        else
                        {
                            selectLine.Points.Add(new DataPoint(xasis, 0));
                            selectLine.Points.Add(new DataPoint(xasis, 10));
                            oxyplot.Model.Series.Add(selectLine);
                            oxyplot.Model.InvalidatePlot(true);
                        }

                    }

                    // Set after both branches, so a third quick tap counts as another double tap
                    // and toggles the zoom back.
                    lastclick = DateTime.Now;
                }

            }
        }
        /// <summary>
        /// Zooms the first axis by a factor of 2 around the axis value 10.0, then redraws without
        /// updating the data.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            ZoomAt(oxyplot.Model.Axes[0], 2, 10.0);
            oxyplot.Model.InvalidatePlot(false);
        }
        /// <summary>
        /// The model may not be set yet when the page is first sized, hence the null check.
        /// </summary>
        private void MainPage_SizeChanged(object sender, EventArgs e)
        {
            if (oxyplot.Model != null)
                oxyplot.Model.InvalidatePlot(false);
        }
        /// <summary>
        /// Zooms the axis by factor around x. If x is omitted, it uses the value at the screen
        /// midpoint of the visible range.
        /// </summary>
        public void ZoomAt(Axis axis, double factor, double x = double.NaN)
        {
            if (double.IsNaN(x))
            {
                // The midpoint is taken in screen coordinates and mapped back, so on a non-linear
                // axis it is the visual centre, not the arithmetic mean.
                var m = (axis.Transform(axis.ActualMaximum) + axis.Transform(axis.ActualMinimum)) * 0.5;
                x = axis.InverseTransform(m);
            }

            axis.ZoomAt(factor, x);
        }
        /// <summary>
        /// Builds a horizontal bar model with one bar per device showing E_today. Each IdDevice and
        /// E_today must be non-null, because .Value throws on null. The listbarPdc field is
        /// replaced on each call.
        /// </summary>
        PlotModel CreateBarchartPdc(List<DeviceLog> list)
        {
            // The height grows 30 units per device plus 60; for example, 4 devices give 180.
            chartSoSanhInverter.HeightRequest = 30 * list.Count + 60;
            var pm = new PlotModel();
                     
            pm.Title = Resx.AppResources.sanluongin;
            var xvalue = new List<int>();            
            listbarPdc = new List<BarItem>();
            // The list is walked in reverse. The left category axis fills from the bottom, so this
            // puts list[0] at the top. Categories and bars are added in the same loop, so their
            // indexes match.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                xvalue.Add(list[i].IdDevice.Value);
                var barItem1 = new BarItem { Value = list[i].E_today.Value, Color = OxyColor.Parse("#5E838D") };
                listbarPdc.Add(barItem1);
            }
            pm.PlotAreaBorderColor = OxyColors.Transparent;
            
            pm.TextColor = OxyColors.DarkGray;
            pm.LegendTitleColor = OxyColors.DarkGray;
            
            // The categories are device ids; this axis shows them on the left, so the bars run
            // horizontally.
            pm.Axes.Add(new CategoryAxis()
            {
                AxislineStyle = LineStyle.Solid,
                AxislineColor = OxyColors.DarkGray,
                MinorTickSize = 0,
                MajorGridlineStyle = LineStyle.None,
                MinorGridlineStyle = LineStyle.Solid,
                Position = AxisPosition.Left,
                Key = "IdDevice",
                ItemsSource = xvalue
            });
            // Lets add a bar series to the plot...
            var barSeries = new BarSeries()
            {
                ItemsSource = listbarPdc,
                BarWidth = 35,
                TextColor = OxyColors.WhiteSmoke,
                LabelPlacement = OxyPlot.Series.LabelPlacement.Inside,
                LabelFormatString = "{0:.0} kWh "               
            };
            pm.Series.Add(barSeries);
            return pm;
        }
        /// <summary>
        /// Returns false only when both currents are positive, their sum times vdc is above 6500,
        /// and they differ by at least 20% of their mean. Otherwise it returns true.
        /// </summary>
        bool NguongLoi(double st1,double st2,double vdc)
        {
            // Using !(x > 0) also treats NaN as not positive.
            if (!(st1 > 0) || !(st2 > 0)) return true;
            if (!((st1 + st2) * vdc > 6500)) return true;
            // The difference is taken relative to the mean. For st1 = 10 and st2 = 8: 2 × 2 / 18 ≈
            // 0.222, which is not below 0.2, so the result is false. With st2 = 9: 2 / 19 ≈ 0.105,
            // so the result is true.
            double kq1 = Math.Abs(st1 - st2) * 2.0 / (st1 + st2);
            double kq2 = 0.2;
            if (kq1 < kq2)
                return true;
            else return false;
        }
        BarChart CreateBarchartVdc(DeviceLog device)
        {
            if (device.TypeDevice / 100000000 == 2)
            {
                device.TypeDevice = device.TypeDevice;
            }
            var chart = new BarChart();
        
            var Loai = 3;
            // Loai is the number of voltage inputs to show. It is 12 when TypeDevice is null, and
            // otherwise the two digits above the millions. For example, 206000000 / 1000000 = 206,
            // and 206 % 100 = 6. A result of 0 shows no bars.
            if (device.TypeDevice == null) Loai = 12;
            else
                Loai = (device.TypeDevice.Value / 1000000) % 100;
            var ListValue = new List<Microcharts.Entry>();
            double Max = 0;
            // Lifted comparisons are false for a null Vdc, so null inputs never set Max. Only
            // inputs within Loai are counted.
            if (device.Vdc1 > Max && Loai >= 1)
            { Max = (double)device.Vdc1; }
            if (device.Vdc2 > Max && Loai >= 2)
            { Max = (double)device.Vdc2; }
            if (device.Vdc3 > Max && Loai >= 3) 
            {Max = (double)device.Vdc3; }
            if (device.Vdc4 > Max && Loai >= 4) 
            { Max = (double)device.Vdc4; }
            if (device.Vdc5 > Max && Loai >= 5) 
            { Max = (double)device.Vdc5; }
            if (device.Vdc6 > Max && Loai >= 6) 
            { Max = (double)device.Vdc6; }
            if (device.Vdc7 > Max && Loai >= 7) 
            {Max = (double)device.Vdc7; }
            if (device.Vdc8 > Max && Loai >= 8) 
            { Max = (double)device.Vdc8; }
            if (device.Vdc9 > Max && Loai >= 9) 
            {Max = (double)device.Vdc9; }
            if (device.Vdc10 > Max && Loai >=10) 
            { Max = (double)device.Vdc10; }
            if (device.Vdc11 > Max && Loai >= 11)
            { Max = (double)device.Vdc11; }
            if (device.Vdc12 > Max && Loai >=12) 
            {Max = (double)device.Vdc12; }

            // A bar is added only for non-null inputs within Loai, in order V1 to V12.
            if (device.Vdc1 != null && Loai >= 1)
                ListValue.Add(CreateBar((double)device.Vdc1, "V1"));
            if (device.Vdc2 != null && Loai >= 2)
                ListValue.Add(CreateBar((double)device.Vdc2, "V2"));
            if (device.Vdc3 != null && Loai >= 3)
                ListValue.Add(CreateBar((double)device.Vdc3, "V3"));
            if (device.Vdc4 != null && Loai >= 4)
                ListValue.Add(CreateBar((double)device.Vdc4, "V4"));
            if (device.Vdc5 != null && Loai >= 5)
                ListValue.Add(CreateBar((double)device.Vdc5, "V5"));
            if (device.Vdc6 != null && Loai >= 6)
                ListValue.Add(CreateBar((double)device.Vdc6, "V6"));
            if (device.Vdc7 != null && Loai >= 7)
                ListValue.Add(CreateBar((double)device.Vdc7, "V7"));
            if (device.Vdc8 != null && Loai >= 8)
                ListValue.Add(CreateBar((double)device.Vdc8, "V8"));
            if (device.Vdc9 != null && Loai >= 9)
                ListValue.Add(CreateBar((double)device.Vdc9, "V9"));
            if (device.Vdc10 != null && Loai >= 10)
                ListValue.Add(CreateBar((double)device.Vdc10, "V10"));
            if (device.Vdc11 != null && Loai >= 11)
                ListValue.Add(CreateBar((double)device.Vdc11, "V11"));
            if (device.Vdc12 != null && Loai >= 12)
                ListValue.Add(CreateBar((double)device.Vdc12, "V12"));

            chart.Entries = ListValue;
            chart.BackgroundColor = SKColor.Parse("#FAF9F9");
            chart.Margin = 5;
            
            // With no positive voltage, the scale is set to 100, so the chart still has a non-zero
            // maximum.
            if (Max == 0) Max = 100;
            chart.MaxValue = (float)Max;
            chart.LabelTextSize = 25;
            return chart;
        }
         /// <summary>
         /// Charts the product Vdc × Idc for each of the twelve inputs, divided by 1000. Unlike the
         /// voltage chart, no type-based input count is applied.
         /// </summary>
         BarChart CreateBarchartPdc(DeviceLog device)
        {
            var chart = new Microcharts.BarChart();
            var ListValue = new List<Microcharts.Entry>();
            double Max = 0;
            // A product is null if either factor is null, and the comparison is then false, so
            // that input doesn't affect Max.
            if ((device.Vdc1 * device.Idc1) > Max) { Max = (double)device.Vdc1 * (double)device.Idc1; }
            if ((device.Vdc2 * device.Idc2) > Max) { Max = (double)device.Vdc2 * (double)device.Idc2; }
            if ((device.Vdc3 * device.Idc3) > Max) { Max = (double)device.Vdc3 * (double)device.Idc3; }
            if ((device.Vdc4 * device.Idc4) > Max) { Max = (double)device.Vdc4 * (double)device.Idc4; }
            if ((device.Vdc5 * device.Idc5) > Max) { Max = (double)device.Vdc5 * (double)device.Idc5; }
            if ((device.Vdc6 * device.Idc6) > Max) { Max = (double)device.Vdc6 * (double)device.Idc6; }
            if ((device.Vdc7 * device.Idc7) > Max) { Max = (double)device.Vdc7 * (double)device.Idc7; }
            if ((device.Vdc8 * device.Idc8) > Max) { Max = (double)device.Vdc8 * (double)device.Idc8; }
            if ((device.Vdc9 * device.Idc9) > Max) { Max = (double)device.Vdc9 * (double)device.Idc9; }
            if ((device.Vdc10 * device.Idc10) > Max) { Max = (double)device.Vdc10 * (double)device.Idc10; }
            if ((device.Vdc11 * device.Idc11) > Max) { Max = (double)device.Vdc11 * (double)device.Idc11; }
            if ((device.Vdc12 * device.Idc12) > Max) { Max = (double)device.Vdc12 * (double)device.Idc12; }
            // Each non-null Vdc needs its Idc as well, because casting a null Idc throws. For
            // example, 600 × 9 / 1000 gives a bar of 5.4.
            if (device.Vdc1 != null)
                ListValue.Add(CreateBar((((double)device.Vdc1) * (double)device.Idc1 / 1000), "P1"));
            if (device.Vdc2 != null)
                ListValue.Add(CreateBar(((double)device.Vdc2 * (double)device.Idc2) / 1000, "P2"));
            if (device.Vdc3 != null)
                ListValue.Add(CreateBar(((double)device.Vdc3 * (double)device.Idc3) / 1000, "P3"));
            if (device.Vdc4 != null)
                ListValue.Add(CreateBar(((double)device.Vdc4 * (double)device.Idc4) / 1000, "P4"));
            if (device.Vdc5 != null)
                ListValue.Add(CreateBar(((double)device.Vdc5 * (double)device.Idc5) / 1000, "P5"));
            if (device.Vdc6 != null)
                ListValue.Add(CreateBar(((double)device.Vdc6 * (double)device.Idc6) / 1000, "P6"));
            if (device.Vdc7 != null)
                ListValue.Add(CreateBar(((double)device.Vdc7 * (double)device.Idc7) / 1000, "P7"));
            if (device.Vdc8 != null)
                ListValue.Add(CreateBar(((double)device.Vdc8 * (double)device.Idc8) / 1000, "P8"));
            if (device.Vdc9 != null)
                ListValue.Add(CreateBar(((double)device.Vdc9 * (double)device.Idc9) / 1000, "P9"));
            if (device.Vdc10 != null)
                ListValue.Add(CreateBar(((double)device.Vdc10 * (double)device.Idc10) / 1000, "P10"));
            if (device.Vdc11 != null)
                ListValue.Add(CreateBar(((double)device.Vdc11 * (double)device.Idc11) / 1000, "P11"));
            if (device.Vdc12 != null)
                ListValue.Add(CreateBar(((double)device.Vdc12 * (double)device.Idc12) / 1000, "P12"));
            chart.Entries = ListValue;
            chart.BackgroundColor = SKColor.Parse("#FAF9F9");
            chart.Margin = 5;
            // Max is divided by 1000 like the bars so that the scale matches them. With no
            // positive product, the scale becomes 1000 / 1000 = 1.
            if (Max == 0) Max = 1000;
            chart.MaxValue = (float)Max / 1000;
            chart.LabelTextSize = 25;
            return chart;
        }
    }
}

/*
 * Loads one device's log for the chosen day, sorts it by time and builds an OxyPlot model whose
 * bottom axis is the time of day in hours (0 to 24) and whose left axis is power. The latest
 * record fills the power, energy and revenue labels and the property list. Touch handling turns
 * the finger's X position back into hours: moving draws a cursor line, releasing snaps it to the
 * nearest record found by GetGroup, and a quick second tap switches between full-day and zoomed
 * views. These handlers share the sorted listdvInverter and identify the cursor line by its
 * "linexoa" tag, while run, cleared when the page disappears, stops image requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Networkservice;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using testxamarin;
using testxamarin.Entities;
using TouchTracking;
using WebApi.Entities;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using Resx = testxamarin.Resx;

namespace Bikr
{
public partial class RidePage : ContentPage
{
    /// <summary>
    /// Rebuilds the whole chart for iddevice and the day shown in datepicker, then rebuilds the
    /// property list from the latest record; for iddevice &lt;= 0 nothing is fetched, and the list
    /// is built from whatever listdvInverter already holds.
    /// </summary>
    private async void LoadInverterPlot(int iddevice)
    {
        var startOfData = DateTime.Now.Date;
        startOfData = startOfData.Subtract(TimeSpan.FromDays(1));
        string FormatString = "H:mm";
        // The argument is an axis value in hours, not milliseconds; only the time part is
        // formatted, so for example 13.5 becomes startOfData plus 13.5 hours and prints "13:30".
        Func<double, string> LabelFormatter = milliseconds => startOfData.Add(TimeSpan.FromHours(milliseconds)).ToString(FormatString);
        // The old main series is detached from the current model before the field is cleared, so a
        // later load never leaves it drawn twice.
        if (this.listInverter != null)
        {
            oxyplot.Model.Series.Remove(listInverter);
        }
        listInverter = null;
        if (iddevice > 0)
        {
            // Only the date part of the picker is passed, so the request always covers a whole
            // day.
            listdvInverter = await GetDataApiService.GetDeviceLogBySNNonPage(new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), IdProject, iddevice);
            // The busy indicator is hidden and the picker re-enabled before the empty check, so
            // the page is unlocked even when no records come back.
            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                if (listdvInverter == null || listdvInverter.Count == 0)
                {
                    return;
                }

                // Ascending time order is required here: the last element is taken as the latest
                // reading below, and GetGroup's nearest-record search depends on it.
                listdvInverter=listdvInverter.OrderBy(p => p.Datetime).ToList() ;
                this.lbPower.Text = listdvInverter[listdvInverter.Count - 1].Pac.Value.ToString("N0");
                this.lbToday.Text = listdvInverter[listdvInverter.Count - 1].E_today.Value.ToString("N0");
            // Revenue is today's energy times the app-wide price times 1000, truncated to an int
            // and formatted as currency without decimals, e.g. 12.5 × 2 × 1000 gives 25000.
            this.lbDoanhThu.Text =((int)(listdvInverter[listdvInverter.Count - 1].E_today.Value * ((App)Xamarin.Forms.Application.Current).giadienEvn * 1000)).ToString("C0");
                var plotModel1 = new PlotModel();
                plotModel1.Axes.Add(new LinearAxis()
                {
                    LabelFormatter = LabelFormatter,
                    IsZoomEnabled = true,
                    Position = AxisPosition.Bottom,
                    Maximum = 24,
                    Minimum = 0,
                    AxislineThickness = 2,
                    AxislineColor = OxyColors.DarkGray,
                    MajorStep = 3,
                    MinorTickSize = 4,
                    MajorTickSize = 10,
                    FontSize = 10,
                    TicklineColor = OxyColors.DarkGray,
                    MajorGridlineStyle = LineStyle.Dash,
                    MajorGridlineThickness = 0.5,
                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                    TextColor = OxyColors.Black,

                });
                // The left axis runs from 0 to the day's peak Pac with ten major steps, e.g. a
                // 5000 peak gives steps of 500; its "kWh" key is what every series and the cursor
                // line bind to.
                plotModel1.Axes.Add(new LinearAxis()
                {
                    Position = AxisPosition.Left,
                    Maximum =listdvInverter.Max(p => p.Pac.Value),
                    Minimum = 0,
                    MajorStep = listdvInverter.Max(p => p.Pac.Value)/10,
                    AxislineThickness = 2,
                    AxislineColor = OxyColors.DarkGray,
                    MinorTickSize = 4,
                    MajorTickSize = 7,
                    FontSize = 8,
                    TicklineColor = OxyColors.DarkGray,
                    MajorGridlineStyle = LineStyle.Dash,
                    MajorGridlineThickness = 0.5,
                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                    Key = "kWh"
                });

                plotModel1.LegendTextColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.LegendTitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.PlotAreaBorderColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.SubtitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.TextColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.SelectionColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.TitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                // All three area series share one shape, filled from their line down to zero; each
                // point is placed at its record's time of day in hours.
                listcanhbao = new AreaSeries { Title = Resx.AppResources.canhbao, LineStyle = LineStyle.Solid, Color = OxyColors.Orange, Color2 = OxyColors.Transparent, Fill = OxyColors.Orange, StrokeThickness = 2,
                    MarkerSize = 1,
                    MarkerType = MarkerType.Circle,
                    MarkerStroke = OxyColors.DarkOrange,
                    MarkerFill = OxyColors.DarkOrange,
                    MarkerStrokeThickness = 2,
                    YAxisKey = "kWh"
                    
                };
                listloi = new AreaSeries { Title = Resx.AppResources.loitb, LineStyle = LineStyle.Solid, Color = OxyColors.Red, Color2 = OxyColors.Transparent, Fill = OxyColors.Red, StrokeThickness = 2,
                    MarkerSize = 1,
                    MarkerType = MarkerType.Circle,
                    MarkerStroke = OxyColors.DarkRed,
                    MarkerFill = OxyColors.DarkRed,
                    MarkerStrokeThickness = 2,
                    YAxisKey = "kWh"
                    
                };
                listInverter = new AreaSeries {  Title = Resx.AppResources.ondinh, LineStyle = LineStyle.Solid, Color = OxyColor.Parse("#65858F"), Color2 = OxyColors.Transparent, Fill = OxyColor.Parse("#65858F"), StrokeThickness = 2,
                     MarkerSize = 1,
                    MarkerType = MarkerType.Circle,
                    MarkerStroke = OxyColors.DarkCyan,
                    MarkerFill=OxyColors.DarkCyan,
                    MarkerStrokeThickness=2,
                    YAxisKey = "kWh"
                    };


                // Holds plus markers at half the peak power for the records whose Fault_code
                // matches the page's Fault_code, and is only added to the chart when that field is
                // set.
                var selectLine=new LineSeries { Title = Resx.AppResources.vitriloi, LineStyle=LineStyle.None,Color=OxyColors.Black, StrokeThickness=1, MarkerSize = 2 , MarkerType=MarkerType.Plus,
                    MarkerStroke = OxyColors.Black,
                    MarkerFill = OxyColors.Black,
                    MarkerStrokeThickness = 1
                };
                var maxpac = listdvInverter.Max(p => p.Pac.Value);
                // Keeps the most recent positive Pac seen so far, so a fault record with no output
                // can still be drawn at the last known power level, or at 0 if none has been seen
                // yet.
                double gioloi = 0;
                 for (int i = 0; i < listdvInverter.Count; i++)
                 {
                  if(listdvInverter[i].Pac>0)
                     {
                        gioloi = listdvInverter[i].Pac.Value;
                    }
                    // For fault records with output, the fault area is drawn at a quarter of Pac
                    // (4000 gives 1000). Every other non-fault record adds a zero point, so the
                    // fault series has one point per record.
                    if (listdvInverter[i].Fault_code > 0)
                        if (listdvInverter[i].Pac > 0)
                        {
                       listloi.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours,listdvInverter[i].Pac.Value/4));
                        }

                        else
                     {
                          listloi.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, gioloi));
                     }
                    else
                     {
                     listloi.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, 0));
                     }
                     // The listcanhbao series follows Pac exactly where Status > 0 and drops to 0
                     // elsewhere.
                     if (listdvInverter[i].Status > 0)
                     {
                         listcanhbao.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, listdvInverter[i].Pac.Value));
                     }
                     else
                     {
                         listcanhbao.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, 0));
                     }
                     if (Fault_code == listdvInverter[i].Fault_code)
                     {
                         selectLine.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, maxpac/2));
                     }

                     listInverter.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, listdvInverter[i].Pac.Value));

                }
                

                CheckListPoint(listInverter);
                CheckListPoint(listcanhbao);
                CheckListPoint(listloi);

                // OxyPlot draws series in the order they are added, so the fault and status areas
                // are painted over the main power curve.
                plotModel1.Series.Add(listInverter);
                plotModel1.Series.Add(listcanhbao);
                plotModel1.Series.Add(listloi);
            if (Fault_code != null)
            {
                plotModel1.Series.Add(selectLine);
            }
                // Assigning a new model replaces any earlier zoom and any earlier cursor line.
                oxyplot.Model = plotModel1;
        }
        listthuoctinh = new List<ThuocTinh>();
        if (listdvInverter != null && listdvInverter.Count > 0)
        {

            for (int i = 0; i < ListProperties.Length; i++)
            {
                try
                {
                    // A property is listed only if the earliest record has a value for that name,
                    // but the value shown is taken from the latest record.
                    if (listdvInverter[0][ListProperties[i]] != null)
                    {
                        var s = new ThuocTinh();
                        s.Title = nameProperties[ListProperties[i]];
                        s.IsChecked = false;
                            s.NamePro = ListProperties[i];
                            
                        // Units pair with ListProperties by index, and properties past the end of
                        // donvi are shown without a unit.
                        if (i < donvi.Length)
                        {
                        s.donvi = donvi[i];
                                s.Value = listdvInverter[listdvInverter.Count - 1][ListProperties[i]].ToString() + " " + donvi[i];
                        }
                        else
                        {
                            s.Value = listdvInverter[listdvInverter.Count - 1][ListProperties[i]].ToString();
                        }

                        listthuoctinh.Add(s);

                    }

                }
                catch (Exception)
                {
                }
            }
            // IsChecked is concatenated ahead of the title, and since every entry was just set
            // unchecked, the list ends up sorted by Title.
            listthuoctinh = listthuoctinh.OrderBy(p => p.IsChecked + p.Title).ToList();
            listView.ItemsSource =listthuoctinh;
        }
    }

    protected override void OnDisappearing()
    {
        // Clearing run makes later MakeRequestMonthAsync calls return null at once.
        run = false;
        base.OnDisappearing();
    }

    /// <summary>
    /// Returns the record whose time of day is nearest to gio hours, e.g. with records at 10.0 and
    /// 10.5 and gio 10.2, the later one is 0.3 away and the earlier 0.2, so 10.0 is returned. A tie
    /// goes to the later record, a time before the first record returns the first, and a time after
    /// the last returns the last.
    /// </summary>
    private DeviceLog GetGroup(double gio)
    {
        if (listdvInverter == null)
        {
            return null;
        }

        for (int i = 0; i < listdvInverter.Count; i++)
        {
            if (listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours - gio > 0)
            {
                if (i == 0)
                {
                    return listdvInverter[i];
                }

                if (listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours - gio >
                    gio - listdvInverter[i - 1].Datetime.Value.TimeOfDay.TotalHours)
                {
                    return listdvInverter[i - 1];
                }
                else return listdvInverter[i];
            }
        } return listdvInverter[listdvInverter.Count - 1];
    }
    /// <summary>
    /// Snaps a touch position to the nearest record, passes that record to LoadLoi and LoadContent,
    /// and redraws the vertical cursor line at the record's own time rather than at the raw touch
    /// position.
    /// </summary>
    private void LoadBieuDoDong(double truc1)
    {
        
            var gio = GetGroup(truc1);
        if (gio != null)
        {
            {
                LoadLoi(gio);
                LoadContent(gio);
                truc1 = gio.Datetime.Value.TimeOfDay.TotalHours;

                // The index is stepped back after each removal, because the next series shifts
                // into slot j and would otherwise be skipped.
                for (int j = 0; j < oxyplot.Model.Series.Count; j++)
                    {
                        if (oxyplot.Model.Series[j].Tag != null)
                        {
                            if (oxyplot.Model.Series[j].Tag.ToString() == "linexoa")
                            {
                                oxyplot.Model.Series.Remove(oxyplot.Model.Series[j]);
                                j--;
                            }
                        }
                    }
                    var keyyaxis = "";
                // Axes[1] is the left power axis added second in LoadInverterPlot, so the line
                // spans from 0 to its maximum on that axis key.
                if (oxyplot.Model.Axes.Count >= 2)
                {
                    keyyaxis = oxyplot.Model.Axes[1].Key;
                    selectLine = new LineSeries
                    {
                        Tag = "linexoa",
                        MarkerType = MarkerType.None,
                        MarkerSize = 2,
                        MarkerStroke = OxyColors.White,
                        Color = OxyColors.LightBlue,
                        StrokeThickness = 2,
                        MarkerFill = OxyColors.SkyBlue,
                        MarkerStrokeThickness = 5,
                        YAxisKey = keyyaxis
                    };
                    selectLine.Points.Add(new DataPoint(truc1, 0));
                    selectLine.Points.Add(new DataPoint(truc1, oxyplot.Model.Axes[1].Maximum));
                    oxyplot.Model.Series.Add(selectLine);
                    // Passing true makes OxyPlot re-read the changed series data rather than only
                    // repaint.
                    oxyplot.Model.InvalidatePlot(true);
                }
            }
        }
    }
    private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            var p = args.Location;
            double truc1 = 0;

        // Touches that arrive before any chart is loaded are ignored.
        if(oxyplot.Model == null || oxyplot.Model.Axes == null || oxyplot.Model.Axes.Count == 0)
        {
            return;
        }

        switch (args.Type)
            {
                // While dragging, the cursor follows the finger freely without snapping, and only
                // for positions strictly inside 0 to 24 hours.
                case TouchActionType.Moved:

                    truc1 = oxyplot.Model.Axes[0].InverseTransform(p.X);
                    if (truc1 > 0 && truc1 < 24)
                    {
                        for (int j = 0; j < oxyplot.Model.Series.Count; j++)
                        {
                            if (oxyplot.Model.Series[j].Tag != null)
                            {
                                if (oxyplot.Model.Series[j].Tag.ToString() == "linexoa")
                                {
                                    oxyplot.Model.Series.Remove(oxyplot.Model.Series[j]);
                                    j--;
                                }
                            }
                        }
                        var keyyaxis = "";
                        if (oxyplot.Model.Axes.Count >= 2)
                        {
                            keyyaxis = oxyplot.Model.Axes[1].Key;
                            selectLine = new LineSeries
                            {
                                Tag = "linexoa",
                                MarkerType = MarkerType.None,
                                MarkerSize = 2,
                                MarkerStroke = OxyColors.White,
                                Color = OxyColors.LightBlue,
                                StrokeThickness = 2,
                                MarkerFill = OxyColors.SkyBlue,
                                MarkerStrokeThickness = 5,
                                YAxisKey = keyyaxis
                            };
                            selectLine.Points.Add(new DataPoint(truc1, 0));
                            selectLine.Points.Add(new DataPoint(truc1, oxyplot.Model.Axes[1].Maximum));
                            oxyplot.Model.Series.Add(selectLine);
                            oxyplot.Model.InvalidatePlot(true);
                        }
                    }
                    break;
                case TouchActionType.Released:
                    // The line snaps on release, while the zoom below still uses this raw,
                    // unsnapped hour value.
                    truc1 = oxyplot.Model.Axes[0].InverseTransform(p.X);
                    LoadBieuDoDong(truc1);
                    // A second release within 300 ms and within 10 units of the previous release's
                    // X counts as a double tap.
                    if ((DateTime.Now-lantruoc).TotalMilliseconds < 300 && Math.Abs(p.X-truclan1)<10)
                    {
                     try
                        {
                            // At the full 0–24 view, the axis zooms by a factor of 8 around the
                            // tap; at 12 hours this gives roughly 10.5 to 13.5. Any other view is
                            // reset to the full day.
                            if (oxyplot.Model.Axes[0].ActualMaximum == 24 && oxyplot.Model.Axes[0].ActualMinimum == 0)
                            {
                                oxyplot.Model.Axes[0].Reset();
                                oxyplot.Model.Axes[0].ZoomAt(8, truc1);
                                oxyplot.Model.Axes[0].MajorStep = 0.3;
                                oxyplot.Model.InvalidatePlot(true);
                            }
                            else
                            {
                                oxyplot.Model.Axes[0].Reset();
                                oxyplot.Model.Axes[0].MajorStep = 2.4;
                                oxyplot.Model.InvalidatePlot(true);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                        // The time and position are stored on every release, so each tap is
                        // compared only with the one just before it.
                        lantruoc = DateTime.Now;
                    truclan1 = p.X;
                    break;
                default:
                break;
            }
        }

        private void OnCanvasViewPaintSurface2(object sender, SKPaintSurfaceEventArgs args)
        {
            // Every paint of this canvas only clears it.
            args.Surface.Canvas.Clear();
        }
    /// <summary>
    /// Returns null at once once the page has disappeared; otherwise it builds an image path from
    /// inv and st and, on a pool thread, draws the fetched bitmap onto canvas at the origin. Any
    /// exception is turned into a null result.
    /// </summary>
    private async Task<ImageSource> MakeRequestMonthAsync(int inv, int st)
    {
        if (run == false)
        {
            return null;
        }
        return await Task.Run<ImageSource>(() =>
        {
            try
            {

                var test = GetDataApiService.GetImageStream("https://melrevel.blob.core.windows.net/shareimage/SolroTor/SolroTor/IN%20" + inv.ToString() + "/IN%20" + inv.ToString() + "%20(" + st.ToString() + ").png");
                canvas.DrawBitmap(test, 0, 0, null);
                System.IO.Stream modelImage =null;
                test.Dispose();
                return ImageSource.FromStream(() => modelImage);
            }
            catch (Exception)
            {
                return null;
            }
        });
    }
        private void Switch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Picks the next chart colour from App.AlistColor by counting the properties that already
        /// have a line, wrapping the index modulo 28.
        /// </summary>
        private OxyColor GetColorNext()
        {
           var a= listthuoctinh.Where(p => p.lineoxy != null).Count();
           return App.AlistColor[a%28].ToOxyColor();
        }


    }
}

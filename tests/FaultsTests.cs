/*
 * Drives the faults page and the device page it opens, checking the current and history fault
 * lists, the project filter, the device page's plot, picture, bar charts and property switches,
 * and a meter's property list. All tests but the meter one reach the faults page through
 * OpenFaults, so they depend on the dashboard showing its red fault box first. UI reads and writes
 * go through Driver.OnMain. The history test changes Driver.Store under its Lock and undoes the
 * change in finally, so later tests in the shared "app" collection see the seeded data.
 */
using System.Collections;
using System.Linq;
using testxamarin;
using WebApi.Entities;
using Xamarin.Forms;
using Xunit;

namespace SolarEye.Tests
{
    /// <summary>
    /// Sharing the "app" collection with the other test classes keeps xUnit from running them in
    /// parallel, which matters because they all work on the same Driver.Store.
    /// </summary>
    [Collection("app")]
    public class FaultsTests
    {
        /// Opens the faults page from the dashboard once the plant's ongoing fault shows.
        static (App app, Page page) OpenFaults()
        {
            var (app, view, _) = MyViewTests.Dashboard();
            // Clicking btLoi only after bvLoi turns red makes sure the dashboard has loaded the
            // ongoing fault that the first test expects in the current list.
            Driver.Until(() => view.FindByName<BoxView>("bvLoi").BackgroundColor == Color.Red);
            Driver.Click(view, "btLoi");
            Driver.Until(() => Driver.Top(app) is LoiPage);
            // The page is read on the main thread once it is on top, so callers get the LoiPage
            // instance itself.
            return (app, Driver.OnMain(() => Driver.Top(app)));
        }

        /// <summary>
        /// The items are copied into a new list on the main thread, so callers can enumerate them
        /// from the test thread; a null ItemsSource gives an empty list instead of throwing.
        /// </summary>
        static IList Rows(Page p) => Driver.OnMain(() => p.FindByName<ListView>("listview").ItemsSource?.Cast<object>().ToList() ?? new());

        [Fact]
        public void FaultsListCurrentAndHistoryFilterByProjectAndOpenTheDevicePage()
        {
            var (app, page) = OpenFaults();
            // The page opens on the current faults, and this row is asserted at once, with no
            // wait.
            Assert.Contains(Rows(page).Cast<BangMaLoi>(), r => r.TenLoiTT == "Grid over voltage");

            Driver.Click(page, "bt2");
            // The wait on the isolation fault confirms that bt2 has reloaded the list as the
            // history.
            Driver.Until(() => Rows(page).Cast<BangMaLoi>().Any(r => r.TenLoiTT == "Isolation fault"));

            var picker = Driver.OnMain(() => page.FindByName<Picker>("pickerBieudo"));
            // Setting SelectedIndex and then opening and closing the picker stands for a user's
            // choice; index 1 is expected to leave only DA001 rows.
            Driver.OnMain(() => picker.SelectedIndex = 1);
            Driver.OpenAndClose(picker);
            Assert.All(Rows(page).Cast<BangMaLoi>(), r => Assert.Equal("DA001", r.project.IdProjectString));

            // NotifyRowTapped with a null cell raises the list's tap for the first item, which
            // should push the device page.
            Driver.OnMain(() => { page.FindByName<ListView>("listview").NotifyRowTapped(0, cell: null); return true; });
            Driver.Until(() => Driver.Top(app) is Bikr.RidePage);
        }

        [Fact]
        public void DevicePagePlotsTheDayAndDrawsMonthAndYearBars()
        {
            var (app, faults) = OpenFaults();
            Driver.OnMain(() => { faults.FindByName<ListView>("listview").NotifyRowTapped(0, cell: null); return true; });
            Driver.Until(() => Driver.Top(app) is Bikr.RidePage);
            var page = Driver.OnMain(() => Driver.Top(app));
            var plot = Driver.OnMain(() => page.FindByName<OxyPlot.Xamarin.Forms.PlotView>("oxyplot"));
            // The day's readings count as loaded once any line series has points, since the model
            // may be null or empty while the load runs.
            Driver.Until(() => plot.Model?.Series.OfType<OxyPlot.Series.LineSeries>().Any(l => l.Points.Count > 0) == true);

            // The inverter's picture, fetched through GetImageStream, is what its canvas paints.
            var canvas = Driver.OnMain(() => page.FindByName<SkiaSharp.Views.Forms.SKCanvasView>("canvasView"));
            byte alpha = 0;
            // alpha starts at 0 and becomes 255 once the painted surface has an opaque pixel at
            // (10, 10).
            canvas.PaintSurface += (s, e) => { using var shot = e.Surface.Snapshot(); using var pixels = SkiaSharp.SKBitmap.FromImage(shot); alpha = pixels.GetPixel(10, 10).Alpha; };
            // Each poll invalidates the surface to force another PaintSurface, because the picture
            // may arrive after the first paint.
            Driver.Until(() => { canvas.InvalidateSurface(); return alpha == 255; });

            var chart = Driver.OnMain(() => page.FindByName<Microcharts.Forms.ChartView>("chartView"));
            Driver.Click(page, "bt3");
            // bt3 is expected to show a month, so at least 28 entries, the shortest month's day
            // count; bt4 then shows a year of 12.
            Driver.Until(() => chart.Chart?.Entries.Count() >= 28);
            Driver.Click(page, "bt4");
            Driver.Until(() => chart.Chart?.Entries.Count() == 12);
            // The day button shows the day's figures alone.
            Driver.Click(page, "bt1");
            // Both visibilities are checked with no wait, so the switch must happen within the
            // click.
            Assert.False(Driver.OnMain(() => chart.IsVisible));
            Assert.True(Driver.OnMain(() => page.FindByName<Grid>("gridToday").IsVisible));

            // A property without a unit has no line to add.
            var status = Driver.OnMain(() => ((System.Collections.Generic.List<testxamarin.Entities.ThuocTinh>)page.FindByName<ListView>("listView").ItemsSource)
                .First(t => t.NamePro == "Status" && t.donvi == null));
            // The test only needs this toggle to finish without error before the next one; it
            // asserts nothing about the plot here.
            Driver.OnMain(() => ((Grid)Driver.Row(page.FindByName<ListView>("listView"), status)).Children.OfType<Switch>().Single().IsToggled = true);

            // A property's switch, in the page's own row template, adds its line to the plot.
            var property = Driver.OnMain(() => ((System.Collections.Generic.List<testxamarin.Entities.ThuocTinh>)page.FindByName<ListView>("listView").ItemsSource)
                .First(t => !t.IsChecked && t.donvi?.Length > 0));
            // Driver.Row finds the view the list built for that item, so the switch toggled is the
            // one in the page's own template.
            var row = (Grid)Driver.Row(Driver.OnMain(() => page.FindByName<ListView>("listView")), property);
            Driver.OnMain(() => row.Children.OfType<Switch>().Single().IsToggled = true);
            // The added series is found by the property's NamePro as its title.
            Driver.Until(() => plot.Model.Series.Any(l => l.Title == property.NamePro));
        }

        static Page OpenDevicePage(App app, Page faults)
        {
            Driver.OnMain(() => { faults.FindByName<ListView>("listview").NotifyRowTapped(0, cell: null); return true; });
            Driver.Until(() => Driver.Top(app) is Bikr.RidePage);
            var page = Driver.OnMain(() => Driver.Top(app));
            // The datepicker turning enabled is taken as the end of the page's first load, so
            // callers change the date only after it.
            Driver.Until(() => page.FindByName<DatePicker>("datepicker").IsEnabled);
            return page;
        }

        [Fact]
        public void DevicePageReloadsAMonthAfterADayWithoutReadings()
        {
            var (app, faults) = OpenFaults();
            var page = OpenDevicePage(app, faults);
            var datepicker = Driver.OnMain(() => page.FindByName<DatePicker>("datepicker"));
            // A day before the inverter was installed has no readings.
            Driver.OnMain(() => datepicker.Date = new System.DateTime(2021, 6, 15));
            Driver.OpenAndClose(datepicker);
            // This wait lets the empty day finish before bt3 asks for the month, which is the
            // order the test guards.
            Driver.Until(() => datepicker.IsEnabled);
            Driver.Click(page, "bt3");
            Driver.OpenAndClose(datepicker);
            // The longer limit of 15 allows for the month load; the page must end enabled and with
            // aBusy stopped rather than stuck after the empty day.
            Driver.Until(() => datepicker.IsEnabled && !page.FindByName<ActivityIndicator>("aBusy").IsRunning, 15);
        }

        [Fact]
        public void MeterPageListsItsTransformerRatios()
        {
            var (app, view, list) = MyViewTests.Dashboard();
            // The first dashboard project supplies the name, the id string and the project object
            // that the page constructor takes.
            var project = Driver.OnMain(() => list.ItemsSource.Cast<WpfApplication1.GetDataApi.ProjectSanLuongModel>().First());
            // The page a plant's meter row opens: type 2, the meter's number and serial.
            Driver.OnMain(() => view.Navigation.PushAsync(new Bikr.RidePage(2, 3, null, null, project.TenDuAn, project.IdProjectString, "MTR1A0003", System.DateTime.Today, null, project)));
            Driver.Until(() => Driver.Top(app) is Bikr.RidePage);
            var page = Driver.OnMain(() => Driver.Top(app));
            // The property list is ready once ItemsSource is a non-empty ThuocTinh list.
            Driver.Until(() => page.FindByName<ListView>("listView").ItemsSource is System.Collections.Generic.List<testxamarin.Entities.ThuocTinh> l && l.Count > 0);
            var shown = Driver.OnMain(() => (System.Collections.Generic.List<testxamarin.Entities.ThuocTinh>)page.FindByName<ListView>("listView").ItemsSource);
            // The meter's E_today property must be listed under the ratio title.
            Assert.Contains(shown, t => t.NamePro == "E_today" && t.Title == "Tỉ lệ biến áp");

            // The serial number's switch plots nothing; the ratio's adds its line.
            void Toggle(string name) => Driver.OnMain(() => ((Grid)Driver.Row(page.FindByName<ListView>("listView"), shown.First(t => t.NamePro == name))).Children.OfType<Switch>().Single().IsToggled = true);
            Toggle("SN");
            Toggle("E_today");
            var plot = Driver.OnMain(() => page.FindByName<OxyPlot.Xamarin.Forms.PlotView>("oxyplot"));
            // Only the E_today series is awaited; the SN toggle before it must not keep the later
            // one from adding its line.
            Driver.Until(() => plot.Model.Series.Any(l => l.Title == "E_today"));
        }

        [Fact]
        public void HistoryListsAPlantAddedAfterTheDashboardLoaded()
        {
            var (app, page) = OpenFaults();
            // The fault belongs to project 2 and runs from 9:00 to 10:00 two days back.
            var fault = new ApiServer.FaultRec { IdProject = 2, IdDevice = 1, Fault_code = 1, Status = 1, Start = System.DateTime.Today.AddDays(-2).AddHours(9), End = System.DateTime.Today.AddDays(-2).AddHours(10) };
            // The user's new project and its fault are added together under the store's lock.
            lock (Driver.Store.Lock) { Driver.Store.Users.First(u => u.username == "nguyenvana").projects.Add(2); Driver.Store.Faults.Add(fault); }
            try
            {
                Driver.Click(page, "bt2");
                // Clicking bt2 on the already open page must fetch the history again, so DA002
                // rows show the client did not reuse the plant list from the dashboard's load.
                Driver.Until(() => Rows(page).Cast<BangMaLoi>().Any(r => r.project?.IdProjectString == "DA002"), 15);
                // The DA002 row's index is looked up so the tap opens that plant's device rather
                // than the first row.
                Driver.OnMain(() => { page.FindByName<ListView>("listview").NotifyRowTapped(Rows(page).Cast<BangMaLoi>().ToList().FindIndex(r => r.project.IdProjectString == "DA002"), cell: null); return true; });
                Driver.Until(() => Driver.Top(app) is Bikr.RidePage);
            }
            finally
            {
                // Both additions are taken back in finally so later tests see the original user
                // and fault list even when an assertion fails.
                lock (Driver.Store.Lock) { Driver.Store.Users.First(u => u.username == "nguyenvana").projects.Remove(2); Driver.Store.Faults.Remove(fault); }
            }
        }
    }
}

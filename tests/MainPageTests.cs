/*
 * Exercises the plant page reached by tapping the first dashboard project: its device logs,
 * weather, grid power curve and charts, saving the string configuration, the chart picker and plot
 * tap, its navigation buttons, its timers, and odd device data. OpenPlant sets the dashboard date
 * before the tap, so daysAgo picks the day the page loads. Tests that alter the store's devices or
 * logs do it under Driver.Store.Lock and put them back in finally, mostly through Invalidate.
 * Dialog tests listen on Host.Output and remove the handler in finally.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using HeadlessHost;
using testxamarin;
using WebApi.Entities;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;
using Xunit;

namespace SolarEye.Tests
{
    [Collection("app")]
    public class MainPageTests
    {
        static (App app, Page page, ProjectSanLuongModel project) OpenPlant(int daysAgo = 0)
        {
            var (app, view, list) = MyViewTests.Dashboard();
            // The date is set before the tap, since the plant page opens on the dashboard's date.
            Driver.OnMain(() => view.FindByName<DatePicker>("datepicker").Date = System.DateTime.Today.AddDays(-daysAgo));
            var project = Driver.OnMain(() => list.ItemsSource.Cast<ProjectSanLuongModel>().First());
            // Row 0 is tapped, matching the project read just before.
            Driver.OnMain(() => { list.NotifyRowTapped(0, cell: null); return true; });
            Driver.Until(() => Driver.Top(app) is MainPage);
            return (app, Driver.OnMain(() => Driver.Top(app)), project);
        }

        [Fact]
        public void PlantPageOpensWithTheDaysLogsMeterAndWeatherAndItsViewsReload()
        {
            var (app, page, project) = OpenPlant();
            // The title button must show the tapped project's name.
            Assert.Equal(project.TenDuAn, Driver.OnMain(() => page.FindByName<Button>("lbTenDuAn").Text));
            Driver.Until(() => page.FindByName<ListView>("listview").ItemsSource is List<DeviceLog> rows && rows.Count > 0);
            // The weather counts as loaded once lbTemp ends with °C.
            Driver.Until(() => page.FindByName<Label>("lbTemp").Text?.EndsWith("°C") == true);
            // The meter's readings become the grid power curve.
            Driver.Until(() => page.FindByName<OxyPlot.Xamarin.Forms.PlotView>("oxyplot").Model?.Series.OfType<OxyPlot.Series.AreaSeries>()
                .Any(s => s.Title == SchedulesTests.ResourceText("congsuatluoi") && s.Points.Count > 0) == true);

            // Day view: another date reloads that day's logs.
            var datepicker = Driver.OnMain(() => page.FindByName<DatePicker>("datepicker"));
            // Two days back differs from the day the page opened on, so every row carrying that
            // date proves the reload.
            var day = System.DateTime.Today.AddDays(-2);
            Driver.OnMain(() => datepicker.Date = day);
            Driver.OpenAndClose(datepicker);
            Driver.Until(() => page.FindByName<ListView>("listview").ItemsSource is List<DeviceLog> rows && rows.Count > 0 && rows.All(r => r.Datetime.Value.Date == day));

            var chart = Driver.OnMain(() => page.FindByName<Microcharts.Forms.ChartView>("chartView"));
            Driver.Click(page, "bt3");
            // As on the device page, bt3 must give at least 28 entries and bt4 exactly 12.
            Driver.Until(() => chart.Chart?.Entries.Count() >= 28);
            Driver.Click(page, "bt4");
            Driver.Until(() => chart.Chart?.Entries.Count() == 12);
        }

        [Fact]
        public void SavingStringConfigurationPostsTheListedDevices()
        {
            // A past day ends on a morning block at the plant, when the strings carry current.
            var (app, page, project) = OpenPlant(daysAgo: 1);
            // The logs must be loaded before saving, because the save posts the devices the list
            // holds.
            Driver.Until(() => page.FindByName<ListView>("listview").ItemsSource is List<DeviceLog> rows && rows.Count > 0);
            // shown collects each line the host writes; the concurrent queue lets the UI thread
            // add lines while the test reads them.
            var shown = new ConcurrentQueue<string>();
            Host.Output += shown.Enqueue;
            try
            {
                // Clearing thongsodaunoi first means anything found there afterwards came from
                // this save.
                lock (Driver.Store.Lock) Driver.Store.Seed.thongsodaunoi.Clear();
                // The first toolbar item is activated before the second, the same pair the next
                // test uses to save.
                Driver.OnMain(() => { ((IMenuItemController)page.ToolbarItems[0]).Activate(); return true; });
                Driver.OnMain(() => { ((IMenuItemController)page.ToolbarItems[1]).Activate(); return true; });
                // Once a prompt has appeared, every queued dialog is taken off the queue, and only
                // those whose text starts with prompt: get an answer.
                Driver.Until(() => shown.Any(l => l.StartsWith("prompt:")));
                while (Host.Dialogs.TryDequeue(out var d)) if (d.Text.StartsWith("prompt:")) d.Answer("YOUR_PIN");
                // The system Message alert ends the save; only then is the store checked for the
                // posted devices.
                Driver.Until(() => shown.Any(l => l.StartsWith("alert: system Message")));
                lock (Driver.Store.Lock) Assert.NotEmpty(Driver.Store.Seed.thongsodaunoi);
            }
            finally { Host.Output -= shown.Enqueue; }
        }

        [Fact]
        public void SavingWithAnotherChartTypeOnlyAsksForTheStringChart()
        {
            var (app, page, project) = OpenPlant();
            var shown = new ConcurrentQueue<string>();
            Host.Output += shown.Enqueue;
            try
            {
                lock (Driver.Store.Lock) Driver.Store.Seed.thongsodaunoi.Clear();
                // Picker index 1 picks another chart type, so the save must end in the alert with
                // no prompt shown and nothing posted.
                Driver.OnMain(() => { page.FindByName<Picker>("pickerBieudo").SelectedIndex = 1; return true; });
                Driver.OnMain(() => { ((IMenuItemController)page.ToolbarItems[0]).Activate(); return true; });
                Driver.OnMain(() => { ((IMenuItemController)page.ToolbarItems[1]).Activate(); return true; });
                Driver.Until(() => shown.Any(l => l.StartsWith("alert: system Message")));
                Assert.DoesNotContain(shown, l => l.StartsWith("prompt:"));
                lock (Driver.Store.Lock) Assert.Empty(Driver.Store.Seed.thongsodaunoi);
            }
            finally { Host.Output -= shown.Enqueue; }
        }

        [Fact]
        public void ChartPickerSwitchesTheQuantityAndTappingThePlotMarksATime()
        {
            var (app, page, project) = OpenPlant(daysAgo: 1);
            var list = Driver.OnMain(() => page.FindByName<ListView>("listview"));
            Driver.Until(() => list.ItemsSource is List<DeviceLog> rows && rows.Count > 0);
            var picker = Driver.OnMain(() => page.FindByName<Picker>("pickerBieudo"));
            // Index 2 is expected to make each row's BieuDoChart the very object of its BieuDoVdc.
            Driver.OnMain(() => picker.SelectedIndex = 2);
            Driver.OpenAndClose(picker);
            Assert.All(Driver.OnMain(() => (List<DeviceLog>)list.ItemsSource), r => Assert.Same(r.BieuDoVdc, r.BieuDoChart));
            // Each device row shows its serial and the chart the picker chose.
            var device = Driver.OnMain(() => ((List<DeviceLog>)list.ItemsSource)[0]);
            // Driver.All flattens the row's view tree, so labels and charts nested in the template
            // are found.
            var row = Driver.All(Driver.Row(list, device)).ToList();
            Assert.Contains(row.OfType<Label>(), l => l.Text == device.SN);
            Assert.Same(device.BieuDoVdc, row.OfType<Microcharts.Forms.ChartView>().First().Chart);

            var plot = Driver.OnMain(() => page.FindByName<OxyPlot.Xamarin.Forms.PlotView>("oxyplot"));
            // The touch effect sits on the plot's parent grid, so the touch is sent through that
            // grid.
            var touch = Driver.OnMain(() => ((Grid)plot.Parent).Effects.OfType<TouchTracking.TouchEffect>().Single());
            Driver.OnMain(() =>
            {
                // Axes[0].Transform(10) turns hour 10 into a screen x, so the Released touch lands
                // on 10:00; 50 is only a y inside the plot.
                var x = plot.Model.Axes[0].Transform(10);
                touch.OnTouchAction(plot.Parent, new TouchTracking.TouchActionEventArgs(TouchTracking.TouchActionType.Released, new Point(x, 50)));
                return true;
            });
            // The tap must set lbH to that hour, leave only rows at 10:00 and add a series tagged
            // linexoa; all three are checked with no wait.
            Assert.StartsWith("H=10:", Driver.OnMain(() => page.FindByName<Label>("lbH").Text));
            Assert.All(Driver.OnMain(() => (List<DeviceLog>)list.ItemsSource), r => Assert.Equal(10, r.Datetime.Value.Hour));
            Assert.Contains(Driver.OnMain(() => plot.Model.Series.ToList()), s => (string)s.Tag == "linexoa");
            // The string current chart's scale reaches its largest string.
            var inverters = Driver.OnMain(() => ((List<DeviceLog>)list.ItemsSource).Where(r => r.IS1 != null).ToList());
            Assert.Contains(inverters, r => r.BieuDoIdc.Entries.Max(e => e.Value) > 1);
            Assert.All(inverters, r => Assert.True(r.BieuDoIdc.MaxValue >= r.BieuDoIdc.Entries.Max(e => e.Value)));
        }

        [Fact]
        public void PlantPageButtonsOpenTheOtherPages()
        {
            var (app, page, project) = OpenPlant();
            var list = Driver.OnMain(() => page.FindByName<ListView>("listview"));
            Driver.Until(() => list.ItemsSource is List<DeviceLog> rows && rows.Count > 0);
            // Opens runs an action, waits for a page of type T, pops it and waits for the plant
            // page to be on top again, so each check starts from the same page.
            void Opens<T>(System.Action open)
            {
                Driver.OnMain(() => { open(); return true; });
                Driver.Until(() => Driver.Top(app) is T);
                Driver.OnMain(() => page.Navigation.PopAsync());
                Driver.Until(() => Driver.Top(app) == page);
            }
            // Buttons are found by the resource text they show.
            void Tap(string resource) => Driver.Click(SchedulesTests.ButtonShowing(page, SchedulesTests.ResourceText(resource)));
            Opens<LoiPage>(() => Tap("loi"));
            Opens<ViewLichCatGiam>(() => Tap("lichcatgiam"));
            Opens<MapPage>(() => Tap("bando"));
            // The first toolbar item is activated before the third, which opens MyPage.
            Opens<MyPage>(() =>
            {
                ((IMenuItemController)page.ToolbarItems[0]).Activate();
                ((IMenuItemController)page.ToolbarItems[2]).Activate();
            });
            // Tapping a device row must open RidePage.
            Opens<Bikr.RidePage>(() => list.NotifyRowTapped(0, cell: null));
        }

        /// Yesterday's logs of the plant as the server keeps them; a test that changes them puts them back with Invalidate.
        static List<ApiServer.LogRec> Yesterday() => Driver.Store.Day(Driver.Store.Project("DA001"), System.DateTime.Today.AddDays(-1));

        static List<DeviceLog> Rows(Page page)
        {
            // Rows waits for a non-empty log list before returning it, so callers can index into
            // it.
            Driver.Until(() => page.FindByName<ListView>("listview").ItemsSource is List<DeviceLog> rows && rows.Count > 0);
            return Driver.OnMain(() => (List<DeviceLog>)page.FindByName<ListView>("listview").ItemsSource);
        }

        [Fact]
        public void LeavingThePageStopsItsTimersAndComingBackStartsThemAgain()
        {
            // The plant stood still from 13:00 yesterday, so each tick of the power-flow timer paints
            // the boxes gray.
            lock (Driver.Store.Lock) foreach (var r in Yesterday().Where(r => r.T.Hour >= 13)) r.Pac = 0;
            try
            {
                var (app, page, project) = OpenPlant(daysAgo: 1);
                Rows(page);
                // 0kW confirms that the page read the changed logs.
                Assert.Equal("0kW", Driver.OnMain(() => page.FindByName<Label>("lbPac").Text));
                var box = Driver.OnMain(() => page.FindByName<BoxView>("boxAc"));
                Driver.Click(SchedulesTests.ButtonShowing(page, SchedulesTests.ResourceText("loi")));
                Driver.Until(() => Driver.Top(app) is LoiPage);
                // With LoiPage on top, the box is set red and must still be red a second later,
                // since a running timer would have painted it gray.
                Driver.OnMain(() => box.BackgroundColor = Color.Red);
                System.Threading.Thread.Sleep(1000);
                Assert.Equal(Color.Red, Driver.OnMain(() => box.BackgroundColor));
                Driver.OnMain(() => page.Navigation.PopAsync());
                Driver.Until(() => Driver.Top(app) == page);
                // Back on the page, the timer must repaint the box gray within the wait's limit of
                // 5.
                Driver.Until(() => box.BackgroundColor == Color.Gray, 5);
            }
            finally { Driver.Store.Invalidate(); }
        }

        [Fact]
        public void PlantWhoseDevicesHaveNoPositiveIdStillLoads()
        {
            List<ApiServer.DeviceRec> devices;
            // Negating IdLocal makes each device id zero or negative, and the same negation in
            // finally restores it, because negating twice gives the original: 3 becomes -3 and
            // then 3 again.
            lock (Driver.Store.Lock) { devices = Driver.Store.DevicesOf(Driver.Store.Project("DA001")); foreach (var d in devices) d.IdLocal = -d.IdLocal; }
            try
            {
                var (app, page, project) = OpenPlant(daysAgo: 1);
                // Every row must keep that non-positive IdDevice rather than the page dropping the
                // devices.
                Assert.All(Rows(page), r => Assert.True(r.IdDevice <= 0));
            }
            finally { lock (Driver.Store.Lock) foreach (var d in devices) d.IdLocal = -d.IdLocal; }
        }

        [Fact]
        public void StringChartsTakeChannelsThatOnlyLaterLogsCarry()
        {
            try
            {
                lock (Driver.Store.Lock)
                {
                    var logs = Yesterday();
                    // Inverter 1's first log lacks string 3, which its later logs carry: at 8:00 its
                    // strings run well, and at 11:00 both inverters' strings run even, so that block
                    // counts for the mean deviation chart.
                    logs.First(r => r.Dev.IdLocal == 1).IS[2] = null;
                    // Meters are skipped, and k covers only the first four string indexes.
                    foreach (var r in logs.Where(r => !r.Dev.IsMeter && (r.T.TimeOfDay == new System.TimeSpan(11, 0, 0) || r.T.TimeOfDay == new System.TimeSpan(8, 0, 0))))
                        for (int k = 0; k < 4; k++) r.IS[k] = 8;
                }
                var (app, page, project) = OpenPlant(daysAgo: 1);
                var rows = Rows(page);
                // Label 2 in BieuDoLechDongTrungBinh and M2 in BieuDoLechDongSangChieu show that
                // inverter 1's string 3 was taken from its later logs.
                Assert.Contains(rows.First(r => r.IdDevice == 1).BieuDoLechDongTrungBinh.Entries, e => e.Label == "2");
                Assert.Contains(rows.First(r => r.IdDevice == 1).BieuDoLechDongSangChieu.Entries, e => e.Label == "M2");
            }
            finally { Driver.Store.Invalidate(); }
        }

        [Fact]
        public void PlantWithAnInverterOfThreeStringsPerInputStillLoads()
        {
            // Inverter 4 has three inputs of three strings, so its strings 7 and 8 make a pair of the
            // first inverter's kind whose input current Idc4 it never reports; at 10:00 both run.
            var inverter = new ApiServer.DeviceRec { Id = 5, IdLocal = 4, IdProject = 1, SN = "INV1A0004", Name = "Inverter 4", TypeDevice = 103030000, PowerType = 50 };
            lock (Driver.Store.Lock)
            {
                // Invalidate follows the Add, so that Yesterday returns logs for the new inverter
                // that the loop then edits.
                Driver.Store.Devices.Add(inverter);
                Driver.Store.Invalidate();
                // Indexes 6 and 7 hold strings 7 and 8.
                foreach (var r in Yesterday().Where(r => r.Dev == inverter && r.T.TimeOfDay == new System.TimeSpan(10, 0, 0))) r.IS[6] = r.IS[7] = 8;
            }
            try
            {
                var (app, page, project) = OpenPlant(daysAgo: 1);
                // The chart must list exactly M1, M2 and M3, in that order.
                Assert.Equal(new[] { "M1", "M2", "M3" }, Rows(page).First(r => r.IdDevice == 4).BieuDoLechDong.Entries.Select(e => e.Label));
            }
            finally { lock (Driver.Store.Lock) Driver.Store.Devices.Remove(inverter); Driver.Store.Invalidate(); }
        }

        [Fact]
        public void PowerAxisReachesTheLowestGridReading()
        {
            try
            {
                lock (Driver.Store.Lock)
                {
                    // Only the 10:00 meter reading is edited, and the grid curve and power axis
                    // are then checked against its negative value.
                    var meter = Yesterday().First(r => r.Dev.IsMeter && r.T.TimeOfDay == new System.TimeSpan(10, 0, 0));
                    meter.IS[13] = -300000;
                    meter.IS[16] = 500;
                }
                var (app, page, project) = OpenPlant(daysAgo: 1);
                var plot = Driver.OnMain(() => page.FindByName<OxyPlot.Xamarin.Forms.PlotView>("oxyplot"));
                // Grid finds the area series titled with the congsuatluoi resource text, or null
                // while the model is still being built.
                OxyPlot.Series.AreaSeries Grid() => plot.Model?.Series.OfType<OxyPlot.Series.AreaSeries>().FirstOrDefault(s => s.Title == SchedulesTests.ResourceText("congsuatluoi"));
                Driver.Until(() => Grid() != null);
                // Model and series are read in one main-thread call, so both come from the same
                // plot build.
                var (model, grid) = Driver.OnMain(() => (plot.Model, Grid()));
                // Axes[1] is taken as the power axis, and its Minimum must equal the reading
                // exactly.
                Assert.Equal(-300000, Driver.OnMain(() => model.Axes[1].Minimum));
                Assert.Contains(grid.Points, p => p.Y == -300000);
            }
            finally { Driver.Store.Invalidate(); }
        }
    }
}

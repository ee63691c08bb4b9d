/*
 * Drives the running app headlessly through the day dashboard and its inverter, month and push
 * views, and checks what they show against the shared backing Store. Each test logs in by saving
 * credentials before Driver.Start, reads controls by name on the main thread through
 * Driver.OnMain, and polls with Driver.Until because the page fills in asynchronously. Tests that
 * change Store entities do it under Store.Lock and undo it in a finally block, so later tests in
 * the collection see the original data. Reported and the push test gather lines the host prints
 * while an action runs.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using HeadlessHost;
using PushDemo.Services;
using testxamarin;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;
using Xunit;

namespace SolarEye.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, so these tests and SchedulesTests,
    /// also in "app", never share the host and store at the same time.
    /// </summary>
    [Collection("app")]
    public class MyViewTests
    {
        /// Logs in as nguyenvana (project DA001) and waits for the day dashboard's rows.
        internal static (App app, MyView page, ListView list) Dashboard()
        {
            // The saved login must be stored before Driver.Start, which is why the call blocks
            // with Wait.
            Xamarin.Essentials.SecureStorage.SetAsync("cahepass", "[\"nguyenvana\",\"solar2024\"]").Wait();
            var app = Driver.Start();
            Driver.Until(() => Driver.Top(app) is MyView);
            // The page is read on the main thread because the app's elements belong to it.
            var page = (MyView)Driver.OnMain(() => Driver.Top(app));
            var list = Driver.OnMain(() => page.FindByName<ListView>("listview"));
            // The rows arrive after the page shows, so callers may rely on a non-empty source, for
            // example when they call Single on it.
            Driver.Until(() => list.ItemsSource is IEnumerable rows && rows.Cast<object>().Any());
            return (app, page, list);
        }

        [Fact]
        public void DayDashboardMergesYieldLiveValuesAndFaults()
        {
            var (app, page, list) = Dashboard();
            // Single also asserts that this user sees exactly one project row.
            var row = Driver.OnMain(() => list.ItemsSource.Cast<ProjectSanLuongModel>().Single());
            Assert.Equal("DA001", row.IdProjectString);
            // The fault text reaches the row later than the row itself, so the indexer is polled
            // rather than read once.
            Driver.Until(() => row["TextF2"] is string text && text.Contains("Grid over voltage"));
            // The row shows the plant, its inverters' badges and the fault line.
            var shown = Driver.OnMain(() => Driver.All(Driver.Row(list, row)).OfType<Label>().Where(l => l.IsVisible).ToList());
            Assert.Contains(shown, l => l.Text == row.TenDuAn);
            // A badge matches only when both its text is the inverter id and its colour is the
            // row's colour for that slot.
            Assert.Contains(shown, l => l.Text == row.id2.ToString() && l.BackgroundColor == row.color2);
            Assert.Contains(shown, l => l.Text == row.TextF2);
            // The capacity label uses the "N0" format: thousands separators and no decimals, so
            // 1234.5 shows as 1,235 in an English culture.
            Assert.Equal(Driver.Store.Projects[0].CongXuatPin.Value.ToString("N0"), Driver.OnMain(() => page.FindByName<Label>("lbSoDuAn").Text));
            // The solar atlas gives the month's total; the row keeps its daily mean, a few kWh per kWp in the south.
            Driver.Until(() => row.BucXaH != 4);
            Assert.InRange(row.BucXaH, 3, 6);
        }

        [Fact]
        public void MonthViewAndDatePickerReloadFiguresForTheChosenDate()
        {
            var (app, page, list) = Dashboard();
            var row = Driver.OnMain(() => list.ItemsSource.Cast<ProjectSanLuongModel>().Single());
            // Today's yield is kept so that the reload after the date change can be seen as a
            // different value.
            var today = row.SanLuong;
            var picker = Driver.OnMain(() => page.FindByName<DatePicker>("datepicker"));
            Driver.OnMain(() => picker.Date = DateTime.Today.AddDays(-2));
            Driver.Until(() => list.ItemsSource.Cast<ProjectSanLuongModel>().Single().SanLuong != today);

            // bt2 switches to the month view, whose chart has one entry for each day of the month.
            Driver.Click(page, "bt2");
            var chart = Driver.OnMain(() => page.FindByName<Microcharts.Forms.ChartView>("chartView"));
            // For example a 30-day month expects 30 entries; the wait also needs the total label
            // to carry its kWh unit.
            var days = DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
            Driver.Until(() => chart.Chart.Entries.Count() == days && page.FindByName<Label>("lbP").Text?.Contains("kWh") == true);
            var month = Driver.OnMain(() => page.FindByName<Label>("lbP").Text);
            Assert.True(Driver.OnMain(() => chart.Chart.Entries.Count(e => e.Value > 0.01)) > 0);

            // This month has 28 days, so the chart count and a total different from the earlier
            // month show that the reload followed the picker.
            Driver.OnMain(() => picker.Date = new DateTime(2026, 2, 1));
            // The picker is opened and closed as a user would do before the wait starts.
            Driver.OpenAndClose(picker);
            Driver.Until(() => chart.Chart.Entries.Count() == 28 && page.FindByName<Label>("lbP").Text != month);

            // A second press of the month button keeps the day that the day view goes back to.
            Driver.Click(page, "bt2");
            // After the second month press, bt1 goes back to the day view, and the picker must
            // still hold the date chosen two days back.
            Driver.Click(page, "bt1");
            Assert.Equal(DateTime.Today.AddDays(-2), Driver.OnMain(() => picker.Date));
        }

        /// The lines the host reports while the action runs, the main thread's queue drained.
        static System.Collections.Generic.List<string> Reported(Action action)
        {
            // A concurrent queue is used because the host may raise Output off the test thread.
            var shown = new System.Collections.Concurrent.ConcurrentQueue<string>();
            Host.Output += shown.Enqueue;
            // A trivial OnMain call returns only after work queued on the main thread before it,
            // so lines from posted work are gathered before unsubscribing.
            try { action(); Driver.OnMain(() => true); }
            finally { Host.Output -= shown.Enqueue; }
            return shown.ToList();
        }

        [Fact]
        public void DashboardLoadsWhenATodaysReadingHasNoCapacityCode()
        {
            var inverter = Driver.Store.Devices.First(d => d.SN == "INV1A0001");
            var project = Driver.Store.Projects.First(p => p.IdProjectString == "DA001");
            // The flags are set under the store's lock because the app's backend reads the store
            // while the test runs.
            lock (Driver.Store.Lock) { inverter.NoNameDv = true; project.SoInThayStatus = 1; }
            try
            {
                // Slots follow the project's serial list, then every reading of the group.
                var (app, page, list) = Dashboard();
                var row = Driver.OnMain(() => list.ItemsSource.Cast<ProjectSanLuongModel>().Single());
                // Slot 1 must hold device 1 while the project flag is set, and again after the
                // refresh with the flag cleared.
                Assert.Equal(1, row["id1"]);
                lock (Driver.Store.Lock) project.SoInThayStatus = 0;
                // The old source is kept so that a new list reference proves the refresh finished.
                var before = Driver.OnMain(() => list.ItemsSource);
                // SendRefreshing raises the pull-to-refresh the user would do.
                Driver.OnMain(() => { list.SendRefreshing(); return true; });
                Driver.Until(() => list.ItemsSource != before && list.ItemsSource.Cast<ProjectSanLuongModel>().Single()["id1"] is 1);
            }
            finally
            {
                // The restore sits in finally, so an assertion failure still leaves the shared
                // store as other tests expect it.
                lock (Driver.Store.Lock) { inverter.NoNameDv = false; project.SoInThayStatus = 0; }
            }
        }

        [Fact]
        public void ChartRowOfAPlantWithoutYieldRowsOpensNothing()
        {
            // Yield rows of a serial holding "??" are dropped, so the second plant has none.
            var user = Driver.Store.Users.First(u => u.username == "nguyenvana");
            var inverter = Driver.Store.Devices.First(d => d.SN == "INV2B0001");
            // Project 2 is added to the user, and its inverter's serial gets the "??" that drops
            // its yield rows.
            lock (Driver.Store.Lock) { user.projects.Add(2); inverter.SN = "INV2B??01"; }
            try
            {
                var (app, page, list) = Dashboard();
                // bt3 switches the list to rows of DataHienHanh, one view of both plants.
                Driver.Click(page, "bt3");
                Driver.Until(() => list.ItemsSource is System.Collections.Generic.List<WebApi.Entities.DataHienHanh> rows && rows.Any(r => r.IdProjectString == "DA002"));
                var rows = Driver.OnMain(() => list.ItemsSource.Cast<WebApi.Entities.DataHienHanh>().ToList());
                // Tapping the plant without yield rows must report no "error:" line, and the next
                // assertion checks that the dashboard stays on top.
                Assert.DoesNotContain(Reported(() => Driver.OnMain(() => { list.NotifyRowTapped(rows.FindIndex(r => r.IdProjectString == "DA002"), cell: null); return true; })),
                    l => l.StartsWith("error:"));
                Assert.IsType<MyView>(Driver.OnMain(() => Driver.Top(app)));
                Driver.OnMain(() => { list.NotifyRowTapped(rows.FindIndex(r => r.IdProjectString == "DA001"), cell: null); return true; });
                // The plant with yield rows does open its MainPage.
                Driver.Until(() => Driver.Top(app) is MainPage);
            }
            finally
            {
                lock (Driver.Store.Lock) { user.projects.Remove(2); inverter.SN = "INV2B0001"; }
                Driver.Store.Invalidate();
            }
        }

        [Fact]
        public void InverterButtonsShowEachGroupsEfficiencyFigures()
        {
            var (app, page, list) = Dashboard();
            Driver.Click(page, "bt3");
            Driver.Until(() => list.ItemsSource is System.Collections.Generic.List<WebApi.Entities.DataHienHanh> rows && rows.Count > 0);
            // An inverter row: its id and 24 string bars coloured by each string's current.
            var inverter = Driver.OnMain(() => list.ItemsSource.Cast<WebApi.Entities.DataHienHanh>().First(r => r.IdDevice != null));
            var view = Driver.Row(list, inverter);
            Assert.Contains(Driver.All(view).OfType<Label>(), l => l.Text == inverter.IdDevice.ToString());
            var bars = Driver.All(view).OfType<BoxView>().ToList();
            Assert.Equal(24, bars.Count);
            // A non-default colour shows the bars were coloured by their string currents.
            Assert.NotEqual(Color.Default, bars[0].BackgroundColor);
            // The buttons are pressed out of order; each press must turn its button light blue and
            // reload a non-empty list.
            foreach (var i in new[] { 2, 5, 1 })
            {
                Driver.Click(page, "btIn" + i);
                Driver.Until(() => page.FindByName<Button>("btIn" + i).BackgroundColor == Color.LightBlue
                    && list.ItemsSource is System.Collections.Generic.List<WebApi.Entities.DataHienHanh> rows && rows.Count > 0);
            }
        }

        [Fact]
        public void InverterButtonPressedBeforeTheFirstLoadShowsTheInvertersOnceLoaded()
        {
            Xamarin.Essentials.SecureStorage.SetAsync("cahepass", "[\"nguyenvana\",\"solar2024\"]").Wait();
            var app = Driver.Start();
            Driver.Until(() => Driver.Top(app) is MyView);
            var page = (MyView)Driver.OnMain(() => Driver.Top(app));
            var list = Driver.OnMain(() => page.FindByName<ListView>("listview"));
            // Unlike Dashboard, bt3 is pressed before the first rows arrive, and the press must
            // report no error.
            Assert.DoesNotContain(Reported(() => Driver.Click(page, "bt3")), l => l.StartsWith("error:"));
            Driver.Until(() => list.ItemsSource is System.Collections.Generic.List<WebApi.Entities.DataHienHanh> rows && rows.Count > 0);
        }

        [Fact]
        public void PushRegistersUserTagAndActionReachesTheDashboard()
        {
            var config = Path.Combine(Driver.DataFolder, "config");
            // Deleting the file first means that its reappearance with the expected content proves
            // this start wrote it.
            File.Delete(config);
            var (app, page, list) = Dashboard();
            Driver.Until(() => File.Exists(config) && File.ReadAllText(config) == "111111");
            lock (Driver.Store.Lock)
                Assert.Contains(Driver.Store.Installations.Values, o => o["tags"]?.ToJsonString().Contains("\"2\"") == true);

            var shown = new System.Collections.Concurrent.ConcurrentQueue<string>();
            Host.Output += shown.Enqueue;
            try
            {
                // The action is triggered on the host's main thread, as the platform's push
                // receiver would deliver it.
                void Push() => Host.Invoke(() => ServiceContainer.Resolve<IPushDemoNotificationActionService>().TriggerAction("DA001"));
                Push();
                Driver.Until(() => shown.Any(l => l.StartsWith("alert: Solar | DA001")));

                // The dashboard under the faults page still shows the alert.
                Driver.Until(() => page.FindByName<BoxView>("bvLoi").BackgroundColor == Color.Red);
                // btLoi opens the faults page above the dashboard, which the next Push must still
                // reach.
                Driver.Click(page, "btLoi");
                Driver.Until(() => Driver.Top(app) is LoiPage);
                Assert.Contains(Reported(Push), l => l.StartsWith("alert: Solar | DA001"));

                // The login page has no dashboard under it, so the action is ignored.
                File.Delete(Driver.SavedLogin);
                // With the saved login deleted, the restart shows the login page.
                Driver.Start();
                Assert.DoesNotContain(Reported(Push), l => l.StartsWith("alert:"));
            }
            finally { Host.Output -= shown.Enqueue; }
        }
    }
}

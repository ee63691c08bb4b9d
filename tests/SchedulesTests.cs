/*
 * Tests the schedule overview page opened from a dashboard button and MyPage, where schedules are
 * posted and deleted. Helpers find buttons by the text the app shows, read from its own resource
 * set, answer queued host dialogs in the order they are raised, and read list rows on the main
 * thread. A posted schedule goes through confirm dialogs, and the row count shows whether anything
 * was stored. Tests that add store rows or hook host output undo this in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HeadlessHost;
using testxamarin;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;
using Xunit;

namespace SolarEye.Tests
{
    /// <summary>
    /// Sharing the "app" collection with MyViewTests keeps all these tests sequential on one host
    /// and store.
    /// </summary>
    [Collection("app")]
    public class SchedulesTests
    {
        /// Logs in as nguyenvana (project DA001), waits for the dashboard and taps its button with the given text.
        internal static App FromDashboard(string buttonText)
        {
            var (app, _, _) = MyViewTests.Dashboard();
            // The button is looked up on the main thread because that walks the live element tree.
            Driver.Click(Driver.OnMain(() => ButtonShowing(Driver.Top(app), buttonText)));
            return app;
        }

        /// The app's own text for a resource name, as its pages show it.
        internal static string ResourceText(string name) =>
            new System.Resources.ResourceManager("testxamarin.Resx.AppResources", typeof(App).Assembly).GetString(name);

        /// <summary>
        /// Depth-first: the element itself comes first, then each logical child's whole subtree in
        /// order.
        /// </summary>
        internal static IEnumerable<Element> All(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        /// <summary>
        /// First throws when no button shows the text, which fails the test at the lookup.
        /// </summary>
        internal static Button ButtonShowing(Element e, string text) => All(e).OfType<Button>().First(b => b.Text == text);

        /// Answers the next dialog, whose text must contain the given words.
        internal static void Answer(string contains, string answer)
        {
            Dialog d = null;
            // Waits until the host has queued a dialog; dialogs are taken in the order they were
            // raised.
            Driver.Until(() => Host.Dialogs.TryDequeue(out d));
            Assert.Contains(contains, d.Text);
            d.Answer(answer);
        }

        /// The list's rows; read on the main thread.
        static List<LichCatGiam> Rows(ListView list) => list.ItemsSource?.Cast<LichCatGiam>().ToList() ?? new List<LichCatGiam>();

        static (App app, MyPage page, ListView list) OpenMyPage()
        {
            var app = FromDashboard(ResourceText("lichcatgiam"));
            Driver.Until(() => Driver.Top(app) is ViewLichCatGiam);
            var list = Driver.OnMain(() => Driver.Top(app).FindByName<ListView>("listview"));
            Driver.Until(() => Rows(list).Count > 0);
            // Tapping the first schedule opens MyPage for it.
            Driver.OnMain(() => { list.NotifyRowTapped(0, cell: null); return true; });
            Driver.Until(() => Driver.Top(app) is MyPage);
            var page = (MyPage)Driver.OnMain(() => Driver.Top(app));
            // MyPage has its own list named "listview", which is different from the overview's.
            return (app, page, Driver.OnMain(() => page.FindByName<ListView>("listview")));
        }

        [Fact]
        public void OverviewShowsTodaysSchedulesAndTheHistoryWithItsLoss()
        {
            var app = FromDashboard(ResourceText("lichcatgiam"));
            Driver.Until(() => Driver.Top(app) is ViewLichCatGiam);
            var page = Driver.OnMain(() => Driver.Top(app));
            var list = Driver.OnMain(() => page.FindByName<ListView>("listview"));
            // Schedule 2 is today's and marks the first load; every row shown must start today.
            Driver.Until(() => Rows(list).Any(l => l.Id == 2));
            Assert.All(Driver.OnMain(() => Rows(list)), l => Assert.Equal(DateTime.Today, l.ThoiGianBatDau.Value.Date));

            Driver.Click(page, "bt2");
            // Schedule 1 belongs to the history; the awaited loss matches 2 h × (100 − 50) kW =
            // 100 kWh plus 1 h × (100 − 80) kW = 20 kWh, giving 120.0.
            Driver.Until(() => Rows(list).Any(l => l.Id == 1));
            // yesterday 2 h at 50 of 100 kW, today 1 h at 80 of 100 kW
            Driver.Until(() => page.FindByName<Label>("lbThatThoat").Text == ": 120.0 kWh");

            // A month without schedules shows no rows and no loss, not the month shown before.
            var dpDate = Driver.OnMain(() => page.FindByName<DatePicker>("dpDate"));
            // A year back has no schedules, so the previous month's rows and loss must be cleared.
            Driver.OnMain(() => dpDate.Date = DateTime.Today.AddYears(-1));
            Driver.OpenAndClose(dpDate);
            Driver.Until(() => Rows(list).Count == 0 && page.FindByName<Label>("lbThatThoat").Text == ": 0.0 kWh");
        }

        /// Fills in tomorrow 20:00-21:00 with the given limit and taps the post button.
        static void PostSchedule(MyPage page, ListView list, string maxp) => Driver.OnMain(() =>
        {
            page.FindByName<DatePicker>("dpNgay").Date = DateTime.Today.AddDays(1);
            page.FindByName<TimePicker>("tpTu").Time = new TimeSpan(20, 0, 0);
            page.FindByName<TimePicker>("tpDen").Time = new TimeSpan(21, 0, 0);
            page.FindByName<Entry>("eMaxp").Text = maxp;
            // The post button sits in the list header, so it is searched there by its shown text.
            Driver.Click(ButtonShowing((Element)list.Header, ResourceText("lenlich")));
            return true;
        });

        [Fact]
        public void MyPagePostsAndDeletesAScheduleButNotAnEmptyOneOrAnInverterOneWithoutInverter()
        {
            var (app, page, list) = OpenMyPage();
            // Schedule 3 with status 2 already exists for this project.
            Assert.Contains(Driver.OnMain(() => Rows(list)), l => l.Id == 3 && l.status == 2);
            int before = Driver.OnMain(() => Rows(list).Count);
            void Post(string maxp) => PostSchedule(page, list, maxp);

            // An empty limit still asks for confirmation, but the count check further on shows it
            // posted nothing.
            Post("");
            Answer(ResourceText("banmuonthemlichcatgiam"), "yes");

            // Type index 1 with no inverter picked raises a second dialog asking for one, and
            // nothing is posted.
            Driver.OnMain(() => page.FindByName<Picker>("pickchonloai").SelectedIndex = 1);
            Post("40000");
            Answer(ResourceText("banmuonthemlichcatgiam"), "yes");
            Answer(ResourceText("vuilongchonin"), "yes");

            Driver.OnMain(() => page.FindByName<Picker>("pickchonloai").SelectedIndex = 0);
            Post("40000");
            Answer(ResourceText("banmuonthemlichcatgiam"), "yes");
            // the empty one posted nothing: only this one is new
            Driver.Until(() => Rows(list).Count == before + 1);
            var added = Driver.OnMain(() => Rows(list)).Single(l => l.MaxP == 40000);
            // The start combines tomorrow's date with the 20:00 time picker.
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(20), added.ThoiGianBatDau);

            Driver.OnMain(() =>
            {
                // A cell built from the item template and bound to the added row lets its first
                // context action, delete, be activated without a rendered list.
                var cell = (ViewCell)list.ItemTemplate.CreateContent();
                cell.BindingContext = added;
                ((IMenuItemController)cell.ContextActions[0]).Activate();
                return true;
            });
            Driver.Until(() => Rows(list).Count == before && Rows(list).All(l => l.Id != added.Id));
        }

        [Fact]
        public void MyPagePostsAnInverterLimitWithItsSlotsCapacityAndADecimalLimit()
        {
            var (app, view, _) = MyViewTests.Dashboard();
            // Slot 1 holds no inverter, slot 2 inverter 2 of 50 kW.
            var project = new ProjectSanLuongModel { IdProjectString = "DA001", TenDuAn = "Nha may DM Long An", CongXuatPin = 120, CongXuatInverter = 100, id2 = 2, CX2 = 50 };
            var page = Driver.OnMain(() => new MyPage(project));
            Driver.OnMain(() => view.Navigation.PushAsync(page));
            var list = Driver.OnMain(() => page.FindByName<ListView>("listview"));
            long last;
            // The highest id is read under the lock so that rows posted by this test can be found
            // and removed afterwards.
            lock (Driver.Store.Lock) last = Driver.Store.Lich.Max(l => l.Id);
            var shown = new System.Collections.Concurrent.ConcurrentQueue<string>();
            Host.Output += shown.Enqueue;
            try
            {
                void Post(string maxp) => PostSchedule(page, list, maxp);
                Driver.OnMain(() => { page.FindByName<Picker>("pickchonloai").SelectedIndex = 1; page.FindByName<Picker>("pickchonin").SelectedIndex = 0; return true; });
                Post("30000");
                Answer(ResourceText("banmuonthemlichcatgiam"), "yes");
                Driver.Until(() => Rows(list).Any(l => l.Id > last));
                lock (Driver.Store.Lock)
                {
                    var posted = Driver.Store.Lich.Single(l => l.Id > last);
                    Assert.Equal(2, posted.status);
                    // PhanTram holds 50000, the slot's capacity of 50 multiplied by 1000.
                    Assert.Equal(50000, posted.PhanTram);
                }

                // Text that is no number posts nothing; a decimal limit is posted as whole watts.
                Driver.OnMain(() => page.FindByName<Picker>("pickchonloai").SelectedIndex = 0);
                Post("abc");
                Answer(ResourceText("banmuonthemlichcatgiam"), "yes");
                // ToString uses the current culture's decimal separator, matching how the entry
                // text is parsed; a third dialog about limits under 1000 follows.
                Post(12.5.ToString());
                Answer(ResourceText("banmuonthemlichcatgiam"), "yes");
                Answer(ResourceText("banmuonthaphon1000"), "yes");
                // 12.5 is posted as the whole number 12.
                Driver.Until(() => Rows(list).Any(l => l.MaxP == 12));
                Assert.DoesNotContain(shown, l => l.StartsWith("error:"));
            }
            finally
            {
                Host.Output -= shown.Enqueue;
                // Rows posted here are removed even when an assertion fails, so later tests see
                // the original schedules.
                lock (Driver.Store.Lock) Driver.Store.Lich.RemoveAll(l => l.Id > last);
            }
        }

        [Fact]
        public void MyPageToolbarOpensSettingPf()
        {
            var (app, page, _) = OpenMyPage();
            // The first toolbar item is activated directly and must open SettingPf.
            Driver.OnMain(() => { ((IMenuItemController)page.ToolbarItems[0]).Activate(); return true; });
            Driver.Until(() => Driver.Top(app) is SettingPf);
        }
    }
}

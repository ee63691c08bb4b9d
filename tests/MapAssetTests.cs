/*
 * Covers the dashboard's map and asset pages: the plants map, the asset list's delete action and
 * filter toggle, adding and deleting one plant's pins, opening the atlas and directions for a
 * tapped pin, and reading a code from a picture on the scan page. Each test starts from
 * MyViewTests.Dashboard and finds dashboard buttons through DashboardButton by the resource text
 * they show. Results are checked on the page and, for pins and schedules, in Driver.Store under
 * its Lock. Dialogs are answered through SchedulesTests.Answer, and opened pages are read from
 * Host.Output.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using HeadlessHost;
using testxamarin;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace SolarEye.Tests
{
    [Collection("app")]
    public class MapAssetTests
    {
        /// The dashboard button showing the given resource text.
        static Button DashboardButton(Page page, string resource) =>
            Driver.OnMain(() => SchedulesTests.ButtonShowing(page, SchedulesTests.ResourceText(resource)));

        [Fact]
        public void PlantsMapShowsOnePinPerProject()
        {
            var (app, page, list) = MyViewTests.Dashboard();
            Driver.Click(DashboardButton(page, "bando"));
            Driver.Until(() => Driver.Top(app) is MapPage);
            var map = Driver.OnMain(() => Driver.Top(app).FindByName<Map>("map"));
            // Single requires exactly one pin, one for the single project.
            var pin = Driver.OnMain(() => map.Pins.Single());
            Assert.Equal("Nha may DM Long An", pin.Label);
            // The longitude is compared to 3 decimal places.
            Assert.Equal(106.41, pin.Position.Longitude, 3);
        }

        [Fact]
        public void AssetListShowsDevicesDeletesNoScheduleAndFilterToggles()
        {
            var (app, page, list) = MyViewTests.Dashboard();
            Driver.Click(DashboardButton(page, "qlthietbi"));
            Driver.Until(() => Driver.Top(app) is AssetManagerment);
            var assets = Driver.OnMain(() => Driver.Top(app));
            var listview = Driver.OnMain(() => assets.FindByName<ListView>("listview"));
            var rows = Driver.OnMain(() => listview.ItemsSource.Cast<object>().ToList());
            // Eight device rows are expected.
            Assert.Equal(8, rows.Count);

            // Delete removes the device's row from the list, and no schedule.
            int schedules;
            // The schedule count is read before the delete so the test can show it did not change.
            lock (Driver.Store.Lock) schedules = Driver.Store.Seed.lichcatgiam.Count;
            Driver.OnMain(() =>
            {
                // A cell is built from the list's own template and bound to the first row, so its
                // context action acts on that item.
                var cell = (ViewCell)listview.ItemTemplate.CreateContent();
                cell.BindingContext = rows[0];
                ((IMenuItemController)cell.ContextActions.Single()).Activate();
                return true;
            });
            // The store is checked right after Activate, with no wait.
            lock (Driver.Store.Lock) Assert.Equal(schedules, Driver.Store.Seed.lichcatgiam.Count);
            var left = Driver.OnMain(() => listview.ItemsSource.Cast<object>().ToList());
            // The remaining rows must be all the others, in their order.
            Assert.Equal(rows.Skip(1), left);
            var frame = Driver.OnMain(() => assets.FindByName<Frame>("fAdvance"));
            var toggle = Driver.OnMain(() => assets.FindByName<Button>("bAdvance"));
            Driver.Click(toggle);
            // The frame starts shown, so the first click hides it and the second shows it again.
            Assert.False(Driver.OnMain(() => frame.IsVisible));
            Driver.Click(toggle);
            Assert.True(Driver.OnMain(() => frame.IsVisible));
            Assert.Equal("▲", Driver.OnMain(() => toggle.Text));
        }

        [Fact]
        public void OnePlantsPinsAddRefuseEmptyAndDelete()
        {
            var (app, page, list) = MyViewTests.Dashboard();
            var project = Driver.OnMain(() => list.ItemsSource.Cast<ProjectSanLuongModel>().Single());
            // The MapPage is built with the single project, so it shows that plant's own pins, two
            // at first.
            var mapPage = Driver.OnMain(() => new MapPage(project));
            Driver.OnMain(() => page.Navigation.PushAsync(mapPage));
            var map = Driver.OnMain(() => mapPage.FindByName<Map>("map"));
            Driver.Until(() => map.Pins.Count == 2);
            int saved;
            lock (Driver.Store.Lock) saved = Driver.Store.Pins.Count;

            // A map click gives the position for the next pin; btAdd then prompts for its name.
            Driver.OnMain(() => { map.SendMapClicked(new Position(10.7, 106.42)); return true; });
            var add = Driver.OnMain(() => mapPage.FindByName<Button>("btAdd"));
            Driver.Click(add);
            // An empty name is refused: no pin is added and btAdd stays usable for the second try.
            SchedulesTests.Answer("prompt", "");
            Driver.Click(add);
            SchedulesTests.Answer("prompt", "Inverter room");
            // A named pin is added third, with its label, and btAdd is hidden afterwards.
            Driver.Until(() => map.Pins.Count == 3 && map.Pins[2].Label == "Inverter room" && !add.IsVisible);
            lock (Driver.Store.Lock)
            {
                // The store has one more pin with that label, so the add reached the server.
                Assert.Equal(saved + 1, Driver.Store.Pins.Count);
                Assert.Equal("Inverter room", Driver.Store.Pins.Last().Label);
            }

            // Clicking the marker must show btXoa, and deleting brings both the map and the store
            // back to their earlier counts.
            Driver.OnMain(() => map.Pins[2].SendMarkerClick());
            var del = Driver.OnMain(() => mapPage.FindByName<Button>("btXoa"));
            Assert.True(Driver.OnMain(() => del.IsVisible));
            Driver.Click(del);
            Driver.Until(() => map.Pins.Count == 2);
            lock (Driver.Store.Lock) Assert.Equal(saved, Driver.Store.Pins.Count);
        }

        [Fact]
        public void TappedPinOpensItsSolarAtlasAndDirections()
        {
            var (app, page, list) = MyViewTests.Dashboard();
            Driver.Click(DashboardButton(page, "bando"));
            Driver.Until(() => Driver.Top(app) is MapPage);
            var mapPage = Driver.OnMain(() => Driver.Top(app));
            var shown = new ConcurrentQueue<string>();
            Host.Output += shown.Enqueue;
            try
            {
                Driver.OnMain(() => mapPage.FindByName<Map>("map").Pins[0].SendMarkerClick());
                Driver.Click(mapPage, "btOpenAtlas");
                Driver.Click(mapPage, "btOpenMap");
                // Each click writes an open: line carrying the pin's position; both lines are
                // awaited, since they may come after the clicks return.
                Driver.Until(() => shown.Any(l => l == "open: https://globalsolaratlas.info/detail?s=10.695,106.41&m=site&c=10.695,106.41&pv=small,180,10,1"));
                Driver.Until(() => shown.Any(l => l.StartsWith("open: https://www.google.com/maps/place/+10.695,106.41/@10.695,106.41")));
            }
            finally { Host.Output -= shown.Enqueue; }
        }

        [Fact]
        public void ScanPageReportsTheCodeInAPicture()
        {
            var (app, page, list) = MyViewTests.Dashboard();
            Driver.Click(DashboardButton(page, "qlthietbi"));
            Driver.Until(() => Driver.Top(app) is AssetManagerment);
            // The asset page's first toolbar item opens the scan page.
            Driver.OnMain(() => { ((IMenuItemController)Driver.Top(app).ToolbarItems[0]).Activate(); return true; });
            Driver.Until(() => Driver.Top(app) is Sample.Forms.CustomContinuousScanPage);
            var scanner = Driver.OnMain(() => SchedulesTests.All(Driver.Top(app)).OfType<ZXing.Net.Mobile.Forms.ZXingScannerView>().Single());
            // Scanning must have started before a picture is fed in.
            Driver.Until(() => scanner.IsScanning);

            // The code is drawn as a 120 by 120 QR image, black for set bits and white otherwise,
            // so the scanner view can decode it without a camera.
            var bits = new ZXing.QrCode.QRCodeWriter().encode("INV1A0001", ZXing.BarcodeFormat.QR_CODE, 120, 120);
            var picture = new SkiaSharp.SKBitmap(bits.Width, bits.Height);
            for (int y = 0; y < bits.Height; y++)
                for (int x = 0; x < bits.Width; x++)
                    picture.SetPixel(x, y, bits[x, y] ? SkiaSharp.SKColors.Black : SkiaSharp.SKColors.White);
            // Scan returns the decoded result, and its text must match what was encoded.
            Assert.Equal("INV1A0001", Driver.OnMain(() => scanner.Scan(picture))?.Text);
            // The scan also raises an alert with the code, which is answered here.
            SchedulesTests.Answer("alert: Scanned Barcode | INV1A0001", "OK");
        }
    }
}

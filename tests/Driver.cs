/*
 * Starts the replacement server in-process once, points the client at it, keeps the app's files in
 * a fresh folder, and starts the app the way the start program does.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HeadlessHost;
using Xamarin.Forms;
using Xunit;

namespace SolarEye.Tests
{
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<Driver> { }

    public class Driver
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "solareye-tests-" + Environment.ProcessId);

        public Driver()
        {
            // The client's blocking web calls and the in-process server share the thread pool.
            ThreadPool.SetMinThreads(64, 64);
            var server = ApiServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().GetAwaiter().GetResult();
            Store = (ApiServer.Store)server.Services.GetService(typeof(ApiServer.Store));
            var address = server.Urls.First();
            Environment.SetEnvironmentVariable("SOLAREYE_API_BASE", address);
            Environment.SetEnvironmentVariable("SOLAREYE_WEATHER_BASE", address);
            Environment.SetEnvironmentVariable("SOLAREYE_ATLAS_BASE", address);
            Environment.SetEnvironmentVariable("SOLAREYE_IMAGE_BASE", address);
            Environment.SetEnvironmentVariable("SOLAREYE_PUSH_BACKEND", address + "/");
            Directory.CreateDirectory(Path.GetDirectoryName(SavedLogin));
            Host.Output += line => { Recent.Enqueue(line); while (Recent.Count > 8) Recent.TryDequeue(out _); };
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Host.Init();
        }

        public static ApiServer.Store Store;
        static readonly System.Collections.Concurrent.ConcurrentQueue<string> Recent = new();

        /// The saved login as the host's secure storage keeps it.
        public static string SavedLogin => Path.Combine(DataFolder, "securestorage", "cahepass");

        static testxamarin.App last;

        /// Starts the app as the start program does; the last test's app goes to the background first, as it would on a device, and its unanswered dialogs go with it.
        public static testxamarin.App Start()
        {
            if (last != null) OnMain(() => { Top(last).SendDisappearing(); last.SendSleep(); return true; });
            Host.Dialogs.Clear();
            return last = testxamarin.Droid.MainActivity.Launch();
        }

        public static T OnMain<T>(Func<T> f)
        {
            if (Host.IsMainThread) return f();
            T r = default;
            Host.Invoke(() => { r = f(); });
            return r;
        }

        /// Waits until the condition, checked on the main thread, holds.
        public static void Until(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!OnMain(condition))
            {
                Assert.True(DateTime.Now < end, "timed out; last output:\n" + string.Join("\n", Recent));
                Thread.Sleep(50);
            }
        }

        public static void Click(Button button) => OnMain(() => { ((IButtonController)button).SendClicked(); return true; });

        public static void Click(Page page, string name) => Click(OnMain(() => page.FindByName<Button>(name)));

        /// What the platform reports when the user opens a picker and closes it again.
        public static void OpenAndClose(VisualElement picker) => OnMain(() =>
        {
            picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return true;
        });

        public static Page Top(Application app) => ((NavigationPage)app.MainPage).CurrentPage;

        /// The view the platform shows for a list's item: its template's cell bound to the item.
        public static View Row(ListView list, object item) => OnMain(() =>
        {
            var cell = (ViewCell)Xamarin.Forms.Internals.DataTemplateExtensions.SelectDataTemplate(list.ItemTemplate, item, list).CreateContent();
            cell.BindingContext = item;
            return cell.View;
        });

        /// The view and every view inside it.
        public static System.Collections.Generic.IEnumerable<Element> All(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));
    }
}

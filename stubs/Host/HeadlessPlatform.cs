// Stand-in for the Xamarin.Forms platform (the Android head's renderers): a headless host. It runs a
// main-thread loop (BeginInvokeOnMainThread, timers, async continuations), answers IPlatformServices
// and ISystemResourcesProvider, reports each page shown and each alert, prompt and action sheet, and
// gives the Xamarin.Essentials calls that throw off-device (MainThread, Launcher, Browser, Clipboard,
// SecureStorage) this host's answer.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HarmonyLib;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HeadlessHost
{
    /// <summary>One alert, prompt or action sheet waiting for its answer.</summary>
    public class Dialog
    {
        public string Text { get; internal set; }
        internal Action<string> answer;

        /// <summary>Answers it: for an alert "y"/"yes" or the accept text accepts; for an action sheet the button's text.</summary>
        public void Answer(string line) => answer(line);
    }

    public static class Host
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread mainThread;
        static HttpClient http = new HttpClient();
        /// <summary>Subscriber of the dialog messages, held here since MessagingCenter keeps it only weakly.</summary>
        static readonly object subscriber = new object();

        /// <summary>Every line the host reports (pages shown, dialogs, addresses opened).</summary>
        public static event Action<string> Output = delegate { };
        /// <summary>Dialogs waiting for an answer, oldest first.</summary>
        public static readonly ConcurrentQueue<Dialog> Dialogs = new ConcurrentQueue<Dialog>();
        /// <summary>Text put on the clipboard.</summary>
        public static string Clipboard;

        static void Report(string line) => Output(line);

        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        public static void BeginInvoke(Action action) => queue.Add(action);

        /// <summary>Runs the function on the main thread and waits for the task it returns.</summary>
        public static T Invoke<T>(Func<Task<T>> function)
        {
            var done = new TaskCompletionSource<T>();
            BeginInvoke(async () =>
            {
                try { done.SetResult(await function()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke<bool>(() => { action(); return Task.FromResult(true); });

        /// <summary>Installs the host once: main thread, platform services, dialogs and the Essentials answers.</summary>
        public static void Init()
        {
            if (mainThread != null) return;
            var started = new ManualResetEventSlim();
            mainThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainContext());
                started.Set();
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception ex) { Report("error: " + ex); }
                }
            }) { IsBackground = true, Name = "main" };
            mainThread.Start();
            started.Wait();
            Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices();
                Device.Info = new Info();
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) =>
                    Ask("alert: " + a.Title + " | " + a.Message + " [" + a.Accept + (a.Cancel != null ? "/" + a.Cancel : "") + "]",
                        line => a.SetResult(a.Cancel == null || line == "y" || line == "yes" || line == a.Accept)));
                MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (p, a) =>
                    Ask("prompt: " + a.Title + " | " + a.Message, line => a.SetResult(line)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (p, a) =>
                    Ask("action sheet: " + a.Title + " [" + string.Join("/", a.Buttons ?? Enumerable.Empty<string>()) + "]", line => a.SetResult(line)));
            });
            PatchEssentials();
        }

        static void Ask(string text, Action<string> answer)
        {
            var dialog = new Dialog { Text = text };
            dialog.answer = line => BeginInvoke(() => answer(line));
            Dialogs.Enqueue(dialog);
            Report(text);
        }

        /// <summary>Reports each page the navigation stack shows, with the page's appearing and disappearing.</summary>
        public static void Watch(Application app)
        {
            void Show(Page page)
            {
                Report("page: " + page.GetType().FullName + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            app.ModalPushed += (s, e) => Show(e.Modal);
            if (app.MainPage is NavigationPage nav)
            {
                nav.Pushed += (s, e) =>
                {
                    var stack = nav.Navigation.NavigationStack;
                    if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                    Show(e.Page);
                };
                nav.Popped += (s, e) => { e.Page.SendDisappearing(); Show(nav.CurrentPage); };
                Show(nav.CurrentPage);
            }
            else if (app.MainPage != null)
            {
                Show(app.MainPage);
            }
        }

        static void PatchEssentials()
        {
            var harmony = new Harmony("headless.host");
            void Patch(Type type, string name, string prefix, params Type[] args)
            {
                var method = args.Length == 0 && type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static) is PropertyInfo p
                    ? p.GetGetMethod(true)
                    : type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static, null, args, null);
                harmony.Patch(method, new HarmonyMethod(typeof(Host).GetMethod(prefix, BindingFlags.NonPublic | BindingFlags.Static)));
            }
            Patch(typeof(Xamarin.Essentials.MainThread), "PlatformIsMainThread", nameof(IsMainThreadPrefix));
            Patch(typeof(Xamarin.Essentials.MainThread), "PlatformBeginInvokeOnMainThread", nameof(BeginInvokePrefix), typeof(Action));
            Patch(typeof(Xamarin.Essentials.Launcher), "PlatformOpenAsync", nameof(LauncherPrefix), typeof(Uri));
            Patch(typeof(Xamarin.Essentials.Browser), "PlatformOpenAsync", nameof(BrowserPrefix), typeof(Uri), typeof(Xamarin.Essentials.BrowserLaunchOptions));
            Patch(typeof(Xamarin.Essentials.Clipboard), "PlatformSetTextAsync", nameof(ClipboardPrefix), typeof(string));
            Patch(typeof(Xamarin.Essentials.SecureStorage), "PlatformGetAsync", nameof(SecureGetPrefix), typeof(string));
            Patch(typeof(Xamarin.Essentials.SecureStorage), "PlatformSetAsync", nameof(SecureSetPrefix), typeof(string), typeof(string));
        }

        static bool IsMainThreadPrefix(ref bool __result) { __result = IsMainThread; return false; }
        static bool BeginInvokePrefix(Action action) { BeginInvoke(action); return false; }
        /// <summary>
        /// Launcher and Browser only report the address and complete at once, and Browser answers
        /// true as if the page had opened; on a device Xamarin.Essentials opens it.
        /// </summary>
        static bool LauncherPrefix(Uri uri, ref Task __result) { Report("open: " + uri); __result = Task.CompletedTask; return false; }
        static bool BrowserPrefix(Uri uri, ref Task<bool> __result) { Report("open: " + uri); __result = Task.FromResult(true); return false; }
        /// <summary>
        /// The text is kept only in Host.Clipboard, and the system clipboard is left as it is,
        /// unlike Xamarin.Essentials on a device.
        /// </summary>
        static bool ClipboardPrefix(string text, ref Task __result) { Clipboard = text; __result = Task.CompletedTask; return false; }

        // SecureStorage: the device keeps its key in the keystore; here each value is kept AES-encrypted in
        // securestorage/<key> under the app's data folder, with the key in securestorage/.key beside it.
        static string SecureFile(string key)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "securestorage");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, key);
        }

        static Aes SecureKey()
        {
            var aes = Aes.Create();
            var file = SecureFile(".key");
            if (File.Exists(file)) aes.Key = File.ReadAllBytes(file);
            else File.WriteAllBytes(file, aes.Key);
            return aes;
        }

        static bool SecureGetPrefix(string key, ref Task<string> __result)
        {
            string value = null;
            if (File.Exists(SecureFile(key)))
            {
                var data = File.ReadAllBytes(SecureFile(key));
                using var aes = SecureKey();
                value = Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], data[..16]));
            }
            __result = Task.FromResult(value);
            return false;
        }

        static bool SecureSetPrefix(string key, string data, ref Task __result)
        {
            using var aes = SecureKey();
            File.WriteAllBytes(SecureFile(key), aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(data), aes.IV)).ToArray());
            __result = Task.CompletedTask;
            return false;
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => BeginInvoke(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state); else Invoke(() => d(state));
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// This gives an empty dictionary, so the system styles and resources that Android's
            /// provider supplies do not exist here.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class Info : DeviceInfo
        {
            /// <summary>
            /// The screen is fixed at 1080 by 1920 pixels with a scale of 3, whatever the machine;
            /// Android reads these from the device's display metrics instead.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !IsMainThread;
            /// <summary>
            /// The theme is always Light here, whereas Android follows the device's night-mode
            /// setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => BeginInvoke(action);
            public Ticker CreateTicker() => new HostTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            /// <summary>
            /// These sizes come from one fixed table that ignores the target element type and
            /// useOldSizes; Android's platform services use useOldSizes to choose between different
            /// tables.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Large: return 18;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }
            public Color GetNamedColor(string name) => Color.Default;
            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await http.GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// Isolated storage is not available in this host, so the call throws
            /// NotSupportedException; Android returns the app's isolated store.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// The address is only reported, where Android hands it to another app to open.
            /// </summary>
            public void OpenUriAction(Uri uri) => Report("open: " + uri);
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvoke(() =>
                {
                    if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }
            public void QuitApplication() => Report("quit");
            /// <summary>
            /// Every view measures as 100 by 40 whatever the constraints, while Android measures
            /// the native view, so layouts here are sized differently from a device.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));
        }

        class HostTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => BeginInvoke(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }
}

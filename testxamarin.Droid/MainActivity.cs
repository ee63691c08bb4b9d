/*
 * Stands in for the Android head's MainActivity, which can't run here: installs the headless
 * Xamarin.Forms host, registers the push services, creates the App and starts it. Each line typed
 * on standard input answers the oldest waiting alert, prompt or action sheet; else "type NAME TEXT"
 * types into the shown page's entry NAME and "tap NAME" taps its button NAME, as a user would on
 * the device; any other line is a push action, handed on as the platform's push receiver would.
 */
namespace testxamarin.Droid
{
    using HeadlessHost;
    using PushDemo.Services;
    using System;
    using Xamarin.Forms;

    public static class MainActivity
    {
        /// <summary>Sets up the host and the app the way the head does, and returns the started App.</summary>
        public static App Launch()
        {
            Host.Init();
            PushDemo.Bootstrap.Begin(() => new DeviceInstallationService());
            App app = null;
            Host.Invoke(() =>
            {
                app = new App();
                Application.Current = app;
                Host.Watch(app);
                app.SendStart();
            });
            return app;
        }

        public static void Main()
        {
            Host.Output += Console.WriteLine;
            Launch();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', 3);
                Page shown() => ((NavigationPage)Application.Current.MainPage).CurrentPage;
                if (Host.Dialogs.TryDequeue(out var dialog))
                    dialog.Answer(line);
                else if (words[0] == "type" && words.Length == 3)
                    Host.BeginInvoke(() => shown().FindByName<Entry>(words[1]).Text = words[2]);
                else if (words[0] == "tap" && words.Length == 2)
                    Host.BeginInvoke(() => ((IButtonController)shown().FindByName<Button>(words[1])).SendClicked());
                else
                    Host.Invoke(() => ServiceContainer.Resolve<IPushDemoNotificationActionService>().TriggerAction(line));
            }
        }
    }
}

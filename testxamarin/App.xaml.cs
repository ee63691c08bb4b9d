/*
 * Loads the XAML resources, subscribes to notification actions from a service resolved through
 * ServiceContainer, and shows a login page inside a NavigationPage. Each incoming action's
 * idproject is passed to LoadMainPage on the MyView in that stack, if it holds one.
 */
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using PushDemo.Services;
using PushDemo.Models;

namespace testxamarin
{
    public partial class App : Application
    {
        public double widthListview;
        /// <summary>
        /// The float literal is widened to double, so the stored value differs slightly from 1.938
        /// after about seven significant digits.
        /// </summary>
        public double giadienEvn = 1.938f;
        public double dongmax = 1;

        public App()
        {
            InitializeComponent();
            // The subscription happens before MainPage is assigned, so an action raised in between
            // finds MainPage null and is ignored.
            ServiceContainer.Resolve<IPushDemoNotificationActionService>().ActionTriggered += NotificationActionTriggered;
            MainPage = new NavigationPage(new LoginPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }


        private void NotificationActionTriggered(object sender, PushDemoAction e)
        {
            ShowActionAlert(e);
        }

        private void ShowActionAlert(PushDemoAction action)
        {
            if (MainPage != null)
            {
                var n = (NavigationPage)MainPage;
                if (n.CurrentPage != null)
                {
                    n.Navigation.NavigationStack.OfType<MyView>().LastOrDefault()?.LoadMainPage(action.idproject);
                }
            }
        }


        /// <summary>
        /// Static, so one palette is shared by all code, independent of any App instance.
        /// </summary>
        public static List<Color> AlistColor = new List<Color>
        {
            Color.DarkGoldenrod, 
            Color.DarkSalmon,
            Color.Green, Color.Tomato, Color.Blue, Color.Orange, Color.DarkCyan, Color.DarkViolet, Color.Navy, Color.Chocolate, Color.Crimson, Color.DarkCyan, Color.DarkKhaki, Color.DarkOliveGreen, Color.DarkOrchid, Color.Red, Color.DarkOrange, Color.Black, Color.Pink,
            Color.DarkGreen, Color.Coral, Color.YellowGreen,Color.DarkBlue,
            Color.DeepPink,Color.IndianRed,Color.Honeydew,Color.PaleVioletRed,Color.MidnightBlue,Color.DarkSeaGreen
        };

      
    }
}

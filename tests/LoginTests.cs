/*
 * Checks login from the start page: a normal account reaches MyView and is remembered on the next
 * start, the demo account reaches the DangNhap user list and can open another user's dashboard, a
 * new login works after the server drops every token, and refused credentials leave a reset login
 * page. LoginAs deletes the saved login before starting the app, so each test begins on an empty
 * login page. It then types the credentials and clicks btlogin on the main thread, leaving the
 * caller to wait for the result.
 */
using System.IO;
using System.Collections;
using System.Linq;
using testxamarin;
using Xamarin.Forms;
using Xunit;

namespace SolarEye.Tests
{
    [Collection("app")]
    public class LoginTests
    {
        static App LoginAs(string user, string pass)
        {
            // Without deleting the saved login, Start would skip the login page, as the
            // remembered-login test shows; the empty Password check confirms no earlier
            // credentials were filled in.
            File.Delete(Driver.SavedLogin);
            var app = Driver.Start();
            Driver.OnMain(() =>
            {
                var page = Driver.Top(app);
                Assert.True(string.IsNullOrEmpty(page.FindByName<Entry>("Password").Text));
                page.FindByName<Entry>("Email").Text = user;
                page.FindByName<Entry>("Password").Text = pass;
                Driver.Click(page, "btlogin");
                return true;
            });
            return app;
        }

        [Fact]
        public void NormalUserOpensDashboardAndIsRememberedForNextStart()
        {
            var app = LoginAs("nguyenvana", "solar2024");
            Driver.Until(() => Driver.Top(app) is MyView);
            Assert.True(File.Exists(Driver.SavedLogin));
            // A saved login file exists, yet no file anywhere under the data folder may hold the
            // password as plain text.
            Assert.DoesNotContain(Directory.EnumerateFiles(Driver.DataFolder, "*", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains("solar2024"));

            // A second Start with the saved file in place must reach MyView without any typing.
            var next = Driver.Start();
            Driver.Until(() => Driver.Top(next) is MyView);
        }

        [Fact]
        public void DemoUserOpensUserListAndTappingOneOpensTheirDashboard()
        {
            var app = LoginAs("demouser", "demo123");
            Driver.Until(() => Driver.Top(app) is DangNhap);
            var list = Driver.OnMain(() => Driver.Top(app).FindByName<ListView>("listview"));
            Driver.Until(() => list.ItemsSource != null);
            var users = Driver.OnMain(() => list.ItemsSource.Cast<WpfApplication1.GetDataApi.User>().ToList());
            Assert.Contains(users, u => u.username == "tranthib");

            // The row's index is looked up by username, since the test does not fix the order of
            // the list.
            Driver.OnMain(() => { list.NotifyRowTapped(users.FindIndex(u => u.username == "demo_user"), cell: null); return true; });
            Driver.Until(() => Driver.Top(app) is MyView);

            // The tapped user's own fault history and efficiency figures, whichever user's token the client holds.
            var view = Driver.Top(app);
            var rows = Driver.OnMain(() => view.FindByName<ListView>("listview"));
            // Exactly two rows are expected for the tapped user.
            Driver.Until(() => rows.ItemsSource is IEnumerable r && r.Cast<object>().Count() == 2);
            Driver.Click(view, "bt3");
            Driver.Click(view, "btIn2");
            // btIn2 turning light blue marks that view as chosen before its rows are read as
            // DataHienHanh.
            Driver.Until(() => view.FindByName<Button>("btIn2").BackgroundColor == Color.LightBlue);
            Assert.NotEmpty(Driver.OnMain(() => (System.Collections.Generic.List<WebApi.Entities.DataHienHanh>)rows.ItemsSource));
            Driver.Click(view, "btLoi");
            Driver.Until(() => Driver.Top(app) is LoiPage);
            var faults = Driver.Top(app);
            Driver.Click(faults, "bt2");
            Driver.Until(() => faults.FindByName<ListView>("listview").ItemsSource?.Cast<WebApi.Entities.BangMaLoi>().Any(f => f.TenLoiTT == "Isolation fault") == true);
        }

        [Fact]
        public void LoggingInAgainSendsTheNewLoginsToken()
        {
            var first = LoginAs("nguyenvana", "solar2024");
            Driver.Until(() => Driver.Top(first) is MyView);
            // The server forgets every earlier session, as on its restart.
            lock (Driver.Store.Lock) Driver.Store.Tokens.Clear();
            // With the tokens cleared, only the token from this second login is valid, so a
            // request still carrying the first one would keep the user list from loading.
            var app = LoginAs("demouser", "demo123");
            Driver.Until(() => Driver.Top(app) is DangNhap);
            Driver.Until(() => Driver.Top(app).FindByName<ListView>("listview").ItemsSource != null);
        }

        [Theory]
        [InlineData("nguyenvana", "wrong")]
        [InlineData("nguyenvana", "")]
        public void RejectedLoginClearsFieldsAndReenablesButton(string user, string pass)
        {
            var app = LoginAs(user, pass);
            var page = Driver.Top(app);
            // The button being enabled again and Email being empty together mark the end of the
            // failed attempt; after that the page must still be LoginPage and no login may be
            // saved.
            Driver.Until(() => page.FindByName<Button>("btlogin").IsEnabled && page.FindByName<Entry>("Email").Text == "");
            Assert.Equal("", Driver.OnMain(() => page.FindByName<Entry>("Password").Text));
            Assert.IsType<LoginPage>(Driver.Top(app));
            Assert.False(File.Exists(Driver.SavedLogin));
        }
    }
}

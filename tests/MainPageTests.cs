using System.IO;
using System.Linq;
using testxamarin;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;
using Xunit;

namespace SolarEye.Tests
{
    [Collection("app")]
    public class MainPageTests
    {
        [Fact(Skip = "MainPage hangs the main loop after opening (issue 7, left open)")]
        public void TappingAProjectRowOpensItsPlantPage()
        {
            File.Delete(Driver.SavedLogin);
            var app = Driver.Start();
            Driver.OnMain(() =>
            {
                var page = Driver.Top(app);
                page.FindByName<Entry>("Email").Text = "nguyenvana";
                page.FindByName<Entry>("Password").Text = "solar2024";
                ((IButtonController)page.FindByName<Button>("btlogin")).SendClicked();
                return true;
            });
            Driver.Until(() => Driver.Top(app) is MyView);
            var list = Driver.OnMain(() => Driver.Top(app).FindByName<ListView>("listview"));
            Driver.Until(() => Driver.OnMain(() => list.ItemsSource != null && list.ItemsSource.Cast<object>().Any()));
            var project = Driver.OnMain(() => list.ItemsSource.Cast<ProjectSanLuongModel>().First());

            Driver.OnMain(() => { list.NotifyRowTapped(0, cell: null); return true; });
            Driver.Until(() => Driver.Top(app) is MainPage);
            Assert.Equal(project.TenDuAn, Driver.OnMain(() => Driver.Top(app).FindByName<Button>("lbTenDuAn").Text));
        }
    }
}

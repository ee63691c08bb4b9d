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
        [Fact]
        public void TappingAProjectRowOpensItsPlantPage()
        {
            var (app, view, list) = MyViewTests.Dashboard();
            var project = Driver.OnMain(() => list.ItemsSource.Cast<ProjectSanLuongModel>().First());

            Driver.OnMain(() => { list.NotifyRowTapped(0, cell: null); return true; });
            Driver.Until(() => Driver.Top(app) is MainPage);
            Assert.Equal(project.TenDuAn, Driver.OnMain(() => Driver.Top(app).FindByName<Button>("lbTenDuAn").Text));
        }
    }
}

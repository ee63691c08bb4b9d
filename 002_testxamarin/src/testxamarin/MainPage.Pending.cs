// Temporary: holds MainPage's constructor until MainPage's pieces are merged (issue 7); deleted then.
using System;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;

namespace testxamarin
{
    public partial class MainPage : ContentPage
    {
        public MainPage(ProjectSanLuongModel projectmodel, DateTime date, string SN = null, int? Fault_code = null)
        {
        }
    }
}

/*
 * Code-behind whose constructor only builds the page's XAML-declared controls; it wires up no
 * event handlers or data.
 */
using OxyPlot.Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Xamarin.Essentials;

namespace testxamarin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingPf : ContentPage
    {
        public SettingPf()
        {
            // Named elements such as lbTenDuAn stay null until this call has run.
            InitializeComponent();
        }
    }
}

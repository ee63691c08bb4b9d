/*
 * Signs in as soon as the page is built and, only when a non-empty token comes back, fills the
 * list with users from the service; tapping a row pushes a detail page for that user.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WpfApplication1.GetDataApi;
namespace testxamarin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DangNhap : ContentPage
    {
             
        public DangNhap()
        {
            InitializeComponent();
            // Login is async void, so the constructor returns before sign-in finishes.
            Login();   
        }
        async void Login()
        {
            string token =await GetDataApiService.GetTokenLogin("demo_user", "PASSWORD_PLACEHOLDER");           
            // A null or empty token skips loading, leaving the list empty.
            if(token!=null&&token.Length > 0)
            {
                Load();
            }
        }
        async void Load()
        {
            listview.ItemsSource =await GetDataApiService.GetListUser();
        }
        private void listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items that are not User become null here and are ignored.
            User selectedItem = e.Item as User;
            if(selectedItem!=null)
            {
                MyView page = new MyView(selectedItem.username,"PASSWORD_PLACEHOLDER");
                Navigation.PushAsync(page);
            }
        }
    }
}

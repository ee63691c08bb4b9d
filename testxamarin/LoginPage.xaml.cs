using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testxamarin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        // The saved login's key in the device's secure storage.
        String FileName = "cahepass";
        public LoginPage()
        {
            InitializeComponent();
            // Runs once the app has shown this page, so a fast answer cannot push before the page is in its NavigationPage.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    String saved = await SecureStorage.GetAsync(FileName);
                    if (saved == null) return;
                    List<String> arrr = JsonConvert.DeserializeObject<List<String>>(saved);
                    String email = arrr[0], passs = arrr[1];
                    Login(email, passs);
                }
                catch (Exception ex)
                {

                }
            });
        }

        async void Login(String email,String passs)
        {
            btlogin.IsEnabled = false;
            Email.Text = email;
            Password.Text = passs;
            String data = await WpfApplication1.GetDataApi.GetDataApiService.GetTokenLogin(email, passs);
            if (data != null && data.Length > 0)
            {
                List<String> arr = new List<string>();
                arr.Add(email);
                arr.Add(passs);
                try
                {

                    String text = JsonConvert.SerializeObject(arr);
                    await SecureStorage.SetAsync(FileName, text);
                }
                catch
                {
                }
                if (email != "demouser")
                {
                    MyView sanLuongPage = new MyView(email, passs);
                    await Navigation.PushAsync(sanLuongPage);
                }
                else
                {
                    DangNhap sanLuongPage = new DangNhap();
                    await Navigation.PushAsync(sanLuongPage);
                }
            }
            else
            {
                Email.Text = "";
                Password.Text = "";
            }
            btlogin.IsEnabled = true;
        }

        
        private void Button_Clicked(object sender, EventArgs e)
        {
            Login(Email.Text, Password.Text);
        }
    }
}

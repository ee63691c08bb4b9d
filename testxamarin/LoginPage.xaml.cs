/*
 * Signs a user in with an email and password, either typed in or restored from secure storage when
 * the page is built. A nonempty token from GetTokenLogin counts as success. The pair is then saved
 * back as a JSON array, and the page pushes MyView, or DangNhap for the demouser account.
 * Otherwise the fields are cleared.
 */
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
        String StorageKey = "cahepass";
        public LoginPage()
        {
            InitializeComponent();
            // Runs once the app has shown this page, so a fast answer cannot push before the page is in its NavigationPage.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    String saved = await SecureStorage.GetAsync(StorageKey);
                    if (saved == null) return;
                    List<String> arr = JsonConvert.DeserializeObject<List<String>>(saved);
                    // The stored value is a JSON array holding the email first and the password
                    // second, the same layout Login writes.
                    String email = arr[0], pass = arr[1];
                    Login(email, pass);
                }
                catch (Exception ex)
                {

                }
            });
        }

        async void Login(String email,String pass)
        {
            // The button stays disabled until the request and any page push finish, so a second
            // press cannot start another login meanwhile.
            btlogin.IsEnabled = false;
            Email.Text = email;
            Password.Text = pass;
            String data = await WpfApplication1.GetDataApi.GetDataApiService.GetTokenLogin(email, pass);
            // Any nonempty string counts as success, while null or an empty string counts as a
            // refused login.
            if (data != null && data.Length > 0)
            {
                List<String> arr = new List<string>();
                arr.Add(email);
                arr.Add(pass);
                try
                {

                    String text = JsonConvert.SerializeObject(arr);
                    // A storage error is caught, so a failed save still lets navigation go ahead.
                    await SecureStorage.SetAsync(StorageKey, text);
                }
                catch
                {
                }
                if (email != "demouser")
                {
                    MyView sanLuongPage = new MyView(email, pass);
                    await Navigation.PushAsync(sanLuongPage);
                }
                else
                {
                    DangNhap dangNhapPage = new DangNhap();
                    await Navigation.PushAsync(dangNhapPage);
                }
            }
            else
            {
                // The stored login is left as it was after a refusal.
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

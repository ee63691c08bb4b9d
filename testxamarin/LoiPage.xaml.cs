/*
 * Shows a list of device faults and lets the user switch between current faults and the last ten
 * days of fault history, narrowed by a project picker. The constructor shows the list it is given
 * and fills the picker with a leading "all" entry. The two buttons set the mode field through
 * SetLuaChon and then call LoadData. LoadData fetches and builds the list for that mode, and
 * Filter then applies the picker choice. The mode field and the two cached lists are shared by
 * LoadData and Filter, so the mode must be set before either of them runs.
 */
using Bikr;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WebApi.Entities;
using WpfApplication1.GetDataApi;
using testxamarin.Entities;
using testxamarin.Resx;

namespace testxamarin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoiPage : ContentPage
    {
        /// <summary>
        /// History list built by LoadData in mode 2; Filter reads it while it stays null until
        /// history has loaded.
        /// </summary>
        private List<BangMaLoi> listlichsu;
        /// <summary>
        /// Current-fault list, first taken from the constructor argument and later rebuilt by
        /// LoadData for a single project or serial number.
        /// </summary>
        private List<BangMaLoi> listBangLoiHienTai;
        private string TenDuAn;
        private string SN;
        private string IdProject;
        private int IdDevice;
        List<ProjectSanLuongModel> Lissanluong;
        /// <summary>
        /// Display mode: 1 shows current faults and 2 shows history. SetLuaChon writes it, and
        /// LoadData and Filter branch on it.
        /// </summary>
        int luachon;
        public LoiPage(List<BangMaLoi> list, ObservableCollection<ProjectSanLuongModel> lissanluong, string idProject, string tenduan, int iddevice)
        {
            InitializeComponent();
            // Puts red rows ahead of dark gray rows, then lower pac values first within a color,
            // since R is between 0 and 1. For example, red with pac 100 gives 999900 and ranks
            // above red with pac 500, which gives 999700. Every item needs a ColorError and a pac
            // value.
            listBangLoiHienTai = list.OrderByDescending(p => (p.ColorError.R * 1000000 - p.pac.Value + 200)).ToList();
            listview.ItemsSource = listBangLoiHienTai;
            TenDuAn = tenduan;
            IdProject = idProject;
            IdDevice = iddevice;
            // Without a project list, builds a one-entry list from the project passed in, so the
            // picker still has something to show.
            if (lissanluong == null)
            {
                ProjectSanLuongModel project = new ProjectSanLuongModel()
                {
                    TenDuAn = tenduan,
                    IdProjectString = idProject
                };
                lissanluong = new ObservableCollection<ProjectSanLuongModel>();
                lissanluong.Add(project);
            }
            // The "all" entry goes at index 0, and Filter treats index 0 as no filtering.
            var tatca = new ProjectSanLuongModel()
            {
                TenDuAn = AppResources.tatca,
                IdProjectString = ""
            };
            // The picker holds these same objects, so Filter and LoadData can compare projects by
            // reference.
            Lissanluong = lissanluong.ToList();
            Lissanluong.Insert(0, tatca);
            pickerBieudo.ItemsSource = Lissanluong;
            pickerBieudo.SelectedIndex = 0;

            // Only highlights the current-faults button; no fetch happens here, so the list shown
            // is the one passed in.
            SetLuaChon(1);
        }


        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var itemTapped = e.Item as BangMaLoi;

            if (itemTapped != null)
            {
                DateTime date = itemTapped.data == null ? itemTapped.date.Date : itemTapped.data.Datetime.Value.Date;
                // Type 2 items go to the detail page as its fourth argument and all other items as
                // its fifth, leaving the other slot null.
                if (itemTapped.Type == 2)
                {
                    var thongtinloi = new Bikr.RidePage(1, itemTapped.IdDevice, itemTapped, null, itemTapped.project.TenDuAn, itemTapped.project.IdProjectString, itemTapped.SN, itemTapped.date, itemTapped.MaLoiTT, itemTapped.project);
                    await Navigation.PushAsync(thongtinloi);
                    ((ListView)sender).SelectedItem = null;
                }
                else
                {
                    var thongtinloi = new Bikr.RidePage(1, itemTapped.IdDevice, null, itemTapped, itemTapped.project.TenDuAn, itemTapped.project.IdProjectString, itemTapped.SN, itemTapped.date, itemTapped.MaLoiTT, itemTapped.project);
                    await Navigation.PushAsync(thongtinloi);
                    ((ListView)sender).SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// async void with no caller awaiting it. Each button tap starts an independent load, and
        /// whichever finishes last sets the list.
        /// </summary>
        private async void LoadData()
        {
            if(luachon == 2)
            {

                List<Loi> list;
                // Picks the query scope: all projects when both are unset, one project when only
                // IdProject is set, and otherwise one device within the project.
                if(IdProject == null && IdDevice == -1)
                {
                     list = await GetDataApiService.GetLoi(DateTime.Now.AddDays(-10), DateTime.Now, "", -1);
                }
                else
                {
                    if(IdProject != null && IdDevice == -1)
                    {
                        list = await GetDataApiService.GetLoi(DateTime.Now.AddDays(-10), DateTime.Now, IdProject, -1);
                    }
                    else
                    {
                        list = await GetDataApiService.GetLoi(DateTime.Now.AddDays(-10), DateTime.Now, IdProject, IdDevice);
                    }
                }
                // An empty or failed fetch returns before Filter, so the list keeps showing
                // whatever it held before.
                if (list == null || list.Count == 0)
                {
                    return;
                }
                else
                {
                    // Newest faults first.
                    list = list.OrderByDescending(p => p.Datetime).ToList();
                    List<BangMaLoi> lis = new List<BangMaLoi>();
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Converts each fault code to a display entry. Code 65535 is shown dark
                        // gray and every other code red.
                        var bangma = GetDataApiService.GetMaLoi(list[i].Fault_code.Value);
                        if (bangma.MaLoiTT != 65535)
                        {
                            bangma.ColorError = Color.Red;
                        }
                        else
                        {
                            bangma.ColorError = Color.DarkGray;
                        }
                        // Each fault's IdProject should match an entry in Lissanluong. Storing that
                        // same object in project is what lets Filter's reference comparison match
                        // the picker selection; a project the picker lacks gets its own entry,
                        // named by its id, which only the "all" choice shows.
                        var Project = Lissanluong.Find(p => p.IdProjectString == list[i].IdProject) ?? new ProjectSanLuongModel() { TenDuAn = list[i].IdProject, IdProjectString = list[i].IdProject };
                        bangma.TenDuAn = Project.TenDuAn;
                        bangma.IdDevice = list[i].IdDevice.Value;
                        bangma.Datetime = list[i].Datetime.ToString("yyyy/MM/dd HH:mm:ss");
                        bangma.date = list[i].Datetime;
                        bangma.pac = list[i].SumPac;
                        bangma.tanso = list[i].SoPhut;
                        bangma.SN = list[i].SN;
                        bangma.project = Project;
                        lis.Add(bangma);
                    }
                    listlichsu = lis;
                    listview.ItemsSource = lis;
                }
            }
            else
            {
                var lstInfoNow = await GetDataApiService.GetListDataHienHanh();
                if(lstInfoNow != null && lstInfoNow.Count > 0)
                {
                    // For the unfiltered case the freshly fetched data is not used; the list from
                    // the constructor is shown again.
                    if(IdProject == null && IdDevice == -1)
                    {
                        listview.ItemsSource = listBangLoiHienTai;
                    }
                    else
                    {
                        if(IdProject != null && IdDevice == -1)
                        {
                            // Rebuilds the list from the rows of the chosen project. A row with
                            // both a fault code and a status above zero adds two entries.
                            listBangLoiHienTai = new List<BangMaLoi>();
                            for (int i = 0; i < lstInfoNow.Count; i++)
                            {
                                if(lstInfoNow[i].IdProjectString == IdProject)
                                {
                                    if (lstInfoNow[i].Fault_Code > 0)
                                    {
                                        var mloi = lstInfoNow[i].GetMaLoi();
                                        listBangLoiHienTai.Add(mloi);
                                    }
                                    if (lstInfoNow[i].Status > 0)
                                    {
                                        var stt = lstInfoNow[i].GetStatus();
                                        listBangLoiHienTai.Add(stt);
                                    }
                                }
                            }
                            listview.ItemsSource = listBangLoiHienTai;
                        }
                        else
                        {
                            // Same rebuild as above, but matched on the device within the
                            // project.
                            listBangLoiHienTai = new List<BangMaLoi>();
                            for (int i = 0; i < lstInfoNow.Count; i++)
                            {
                                if(lstInfoNow[i].IdProjectString == IdProject && lstInfoNow[i].IdDevice == IdDevice)
                                {
                                    if (lstInfoNow[i].Fault_Code > 0)
                                    {
                                        var mloi = lstInfoNow[i].GetMaLoi();
                                        listBangLoiHienTai.Add(mloi);
                                    }
                                    if (lstInfoNow[i].Status > 0)
                                    {
                                        var stt = lstInfoNow[i].GetStatus();
                                        listBangLoiHienTai.Add(stt);
                                    }
                                }
                            }
                        }
                        // Rebuilt entries carry their project, which the tap and the filter read.
                        listBangLoiHienTai.ForEach(p => p.project = Lissanluong.Find(x => x.IdProjectString == IdProject));
                        listview.ItemsSource = listBangLoiHienTai;
                    }
                }
            }
            // Applies the current picker selection to whichever list was just loaded.
            Filter();
        }

        void SetLuaChon(int i)
        {
            // Resets both buttons first, so only the chosen one stays highlighted. A value other
            // than 1 or 2 still sets the mode but highlights neither button.
            bt1.BackgroundColor = (Color)Application.Current.Resources["SemiDark"];
            bt2.BackgroundColor = (Color)Application.Current.Resources["SemiDark"];
            luachon = i;
            switch (i)
            {
                case 1:
                    bt1.BackgroundColor = Color.FromHex("#CAC9C9");
                    break;
                case 2:
                    bt2.BackgroundColor = Color.FromHex("#CAC9C9");
                    break;
                default:
                    break;
            }
        }

        void Button_Clicked1(System.Object sender, System.EventArgs e)
        {
            // The mode must be set before LoadData, because LoadData branches on it.
            SetLuaChon(1);
            LoadData();
        }

        void Button_Clicked2(System.Object sender, System.EventArgs e)
        {
            SetLuaChon(2);
            LoadData();
        }

        /// <summary>
        /// Index 0 shows the whole list for the mode. Any other index keeps only items whose
        /// project is the very object selected in the picker. Where is lazy, so the selection is
        /// read when the list view enumerates the result.
        /// </summary>
        void Filter()
        {
            if (luachon == 1)
            {
                if (pickerBieudo.SelectedIndex == 0)
                {
                    listview.ItemsSource = listBangLoiHienTai;
                }
                else
                {
                    if (listBangLoiHienTai != null)
                    {
                        listview.ItemsSource = listBangLoiHienTai.Where(p => p.project == pickerBieudo.SelectedItem);
                    }
                    else
                    {
                        listview.ItemsSource = null;
                    }
                }
            }
            else
            {
                if (pickerBieudo.SelectedIndex == 0)
                {
                    listview.ItemsSource = listlichsu;
                }
                else
                {
                    if (listlichsu != null)
                    {
                        listview.ItemsSource = listlichsu.Where(p => p.project == pickerBieudo.SelectedItem);
                    }
                    else
                    {
                        listview.ItemsSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Filtering runs when the picker loses focus, not on each change of selection.
        /// </summary>
        void pickerBieudo2_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Filter();
        }
    }
}

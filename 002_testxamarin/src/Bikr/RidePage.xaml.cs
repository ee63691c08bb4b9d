/*
 * Drives a monitoring page for a single device. The constructor first chooses, by device type,
 * which reading keys to use, the units that pair with them by index, and the display labels for
 * each key. It then stores the identifiers it was given, fills in or hides the fault and status
 * labels, and starts the data and plot loads. The buttons switch between the today grid and the
 * month or year chart, and SetLuaChon records and highlights the chosen view. Other handlers open
 * the fault list from the newest log entry, toggle the reading list, and append formatted readings
 * to listthuoctinh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using OxyPlot;
using OxyPlot.Series;
using Microcharts;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using WebApi.Entities;
using WpfApplication1.GetDataApi;
using System.Resources;
using Microcharts.Forms;
namespace Bikr
{
    public partial class RidePage
    {
        /// <summary>
        /// Expression-bodied, so every read calls repository.GetAll() again and turns each item
        /// into an empty view model.
        /// </summary>
        public IEnumerable<RideItemViewModel> Rides => repository.GetAll().Select(x => new RideItemViewModel { });
        /// <summary>
        /// Takes the first 31 items in the order the repository returns them. Like Rides, it
        /// queries again on every access.
        /// </summary>
        public IEnumerable<Ride> LastRides => repository.GetAll().Take(31);

        /// <summary>
        /// Each page instance creates its own repository, so pages share no repository state.
        /// </summary>
        private readonly IRideRepository repository = new SampleRideRepository();

        /// <summary>
        /// Filled by includethuoctinh with key and value-plus-unit pairs.
        /// </summary>
        private List<testxamarin.Entities.ThuocTinh> listthuoctinh = new List<testxamarin.Entities.ThuocTinh>();
        /// <summary>
        /// Default key order, used when type is neither 1 nor 2. The constructor replaces it for
        /// those two types.
        /// </summary>
        private string[] ListProperties =
      {
      "Pac","Pdc","IS1","IS2","IS3","IS4","IS5","IS6","IS7","IS8","IS9","IS10","IS11","IS12","IS13","IS14","IS15","IS16","IS17","IS18","IS19","IS20","IS21","IS22","IS23","IS24","Vdc1","Vdc2","Vdc3","Vdc4","Vdc5","Vdc6","Vdc7","Vdc8","Vdc9","Vdc10","Vdc11","Vdc12","Vac1","Vac2","Vac3","Pdc1","Pdc2","Pdc3","Pdc4","Pdc5","Pdc6","Pdc7","Pdc8","Pdc9","Pdc10","Pdc11","Pdc12","Idc1","Idc2","Idc3","Idc4","Idc5","Idc6","Idc7","Idc8","Idc9","Idc10","Idc11","Idc12","Temp","F","Cosphi","IR","Qac","Pf","E_today","E_total","Status","Fault_code","TypeDevice","Name_dv","SN","Datetime"
      };
        /// <summary>
        /// Units are read by position, in the same order as the keys. Pac at index 0 gets "W", and
        /// the list ends with "kWh" for E_total. Status through Datetime therefore have no unit at
        /// their index.
        /// </summary>
        private string[] donvi =
      {
        "W","W","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","A","V","V","V","V","V","V","V","V","V","V","V","V","V","V","V","W","W","W","W","W","W","W","W","W","W","W","W","A","A","A","A","A","A","A","A","A","A","A","A","°C","Hz",".","kΩ","VAr","hs","kWh","kWh"
      };
        /// <summary>
        /// Maps a key to the label shown to the user. It is only filled by the constructor, and
        /// only for type 1 or 2. Dictionary.Add throws on a duplicate key, so each key may be added
        /// once per instance.
        /// </summary>
        Dictionary<string, string> nameProperties = new Dictionary<string, string>();
        /// <summary>
        /// type picks the key, unit and label set. i is the device id, used in the header and by
        /// both loads. bangloi and bangstatus feed the fault and status labels. dt is the date the
        /// picker opens on.
        /// </summary>
        public RidePage(int type,int i, BangMaLoi bangloi, BangMaLoi bangstatus,string ten,string idproject,string sn,DateTime dt,int? fault_code,ProjectSanLuongModel projectmodel)
        {
            // Must run before any named control such as lbTenDuAn or datepicker is used, or those
            // fields are still null.
            InitializeComponent();
            // Type 1 builds its labels from localized resources. Numbered channels reuse one base
            // label with a two-digit suffix.
            if (type == 1)
            {
                ListProperties = new string[] {
      "Pac","Pdc","IS1","IS2","IS3","IS4","IS5","IS6","IS7","IS8","IS9","IS10","IS11","IS12","IS13","IS14","IS15","IS16","IS17","IS18","IS19","IS20","IS21","IS22","IS23","IS24","Vdc1","Vdc2","Vdc3","Vdc4","Vdc5","Vdc6","Vdc7","Vdc8","Vdc9","Vdc10","Vdc11","Vdc12","Vac1","Vac2","Vac3","Pdc1","Pdc2","Pdc3","Pdc4","Pdc5","Pdc6","Pdc7","Pdc8","Pdc9","Pdc10","Pdc11","Pdc12","Idc1","Idc2","Idc3","Idc4","Idc5","Idc6","Idc7","Idc8","Idc9","Idc10","Idc11","Idc12","Temp","F","Cosphi","IR","Qac","Pf","E_today","E_total","Status","Fault_code","TypeDevice","Name_dv","SN","Datetime"
      };
                donvi = new string[] { "W", "W", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "V", "V", "V", "V", "V", "V", "V", "V", "V", "V", "V", "V", "V", "V", "V", "W", "W", "W", "W", "W", "W", "W", "W", "W", "W", "W", "W", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "A", "°C", "Hz", ".", "kΩ", "VAr", "hs", "kWh", "kWh" };
                nameProperties.Add("Pac", testxamarin.Resx.AppResources.congsuatac);
                // The suffix is zero-padded, so IS1 shows as the base label plus " 01" and IS10 as
                // " 10".
                nameProperties.Add("IS1", testxamarin.Resx.AppResources.dongdienchuoi+ " 01");
                nameProperties.Add("IS2", testxamarin.Resx.AppResources.dongdienchuoi + " 02");
                nameProperties.Add("IS3", testxamarin.Resx.AppResources.dongdienchuoi + " 03");
                nameProperties.Add("IS4", testxamarin.Resx.AppResources.dongdienchuoi + " 04");
                nameProperties.Add("IS5", testxamarin.Resx.AppResources.dongdienchuoi + " 05");
                nameProperties.Add("IS6", testxamarin.Resx.AppResources.dongdienchuoi + " 06");
                nameProperties.Add("IS7", testxamarin.Resx.AppResources.dongdienchuoi + " 07");
                nameProperties.Add("IS8", testxamarin.Resx.AppResources.dongdienchuoi + " 08");
                nameProperties.Add("IS9", testxamarin.Resx.AppResources.dongdienchuoi + " 09");
                nameProperties.Add("IS10", testxamarin.Resx.AppResources.dongdienchuoi + " 10");
                nameProperties.Add("IS11", testxamarin.Resx.AppResources.dongdienchuoi + " 11");
                nameProperties.Add("IS12", testxamarin.Resx.AppResources.dongdienchuoi + " 12");
                nameProperties.Add("IS13", testxamarin.Resx.AppResources.dongdienchuoi + " 13");
                nameProperties.Add("IS14", testxamarin.Resx.AppResources.dongdienchuoi + " 14");
                nameProperties.Add("IS15", testxamarin.Resx.AppResources.dongdienchuoi + " 15");
                nameProperties.Add("IS16", testxamarin.Resx.AppResources.dongdienchuoi + " 16");
                nameProperties.Add("IS17", testxamarin.Resx.AppResources.dongdienchuoi + " 17");
                nameProperties.Add("IS18", testxamarin.Resx.AppResources.dongdienchuoi + " 18");
                nameProperties.Add("IS19", testxamarin.Resx.AppResources.dongdienchuoi + " 19");
                nameProperties.Add("IS20", testxamarin.Resx.AppResources.dongdienchuoi + " 20");
                nameProperties.Add("IS21", testxamarin.Resx.AppResources.dongdienchuoi + " 21");
                nameProperties.Add("IS22", testxamarin.Resx.AppResources.dongdienchuoi + " 22");
                nameProperties.Add("IS23", testxamarin.Resx.AppResources.dongdienchuoi + " 23");
                nameProperties.Add("IS24", testxamarin.Resx.AppResources.dongdienchuoi + " 24");
                nameProperties.Add("Vdc1", testxamarin.Resx.AppResources.dienapmppt + " 01");
                nameProperties.Add("Vdc2", testxamarin.Resx.AppResources.dienapmppt + " 02");
                nameProperties.Add("Vdc3", testxamarin.Resx.AppResources.dienapmppt + " 03");
                nameProperties.Add("Vdc4", testxamarin.Resx.AppResources.dienapmppt + " 04");
                nameProperties.Add("Vdc5", testxamarin.Resx.AppResources.dienapmppt + " 05");
                nameProperties.Add("Vdc6", testxamarin.Resx.AppResources.dienapmppt + " 06");
                nameProperties.Add("Vdc7", testxamarin.Resx.AppResources.dienapmppt + " 07");
                nameProperties.Add("Vdc8", testxamarin.Resx.AppResources.dienapmppt + " 08");
                nameProperties.Add("Vdc9", testxamarin.Resx.AppResources.dienapmppt + " 09");
                nameProperties.Add("Vdc10", testxamarin.Resx.AppResources.dienapmppt + " 10");
                nameProperties.Add("Vdc11", testxamarin.Resx.AppResources.dienapmppt + " 11");
                nameProperties.Add("Vdc12", testxamarin.Resx.AppResources.dienapmppt + " 12");
                nameProperties.Add("Vac1", testxamarin.Resx.AppResources.dienapphaa);
                nameProperties.Add("Vac2", testxamarin.Resx.AppResources.dienapphab);
                nameProperties.Add("Vac3", testxamarin.Resx.AppResources.dienapphac);
                nameProperties.Add("Pdc1", testxamarin.Resx.AppResources.congsuatmppt + " 01");
                nameProperties.Add("Pdc2", testxamarin.Resx.AppResources.congsuatmppt + " 02");
                nameProperties.Add("Pdc3", testxamarin.Resx.AppResources.congsuatmppt + " 03");
                nameProperties.Add("Pdc4", testxamarin.Resx.AppResources.congsuatmppt + " 04");
                nameProperties.Add("Pdc5", testxamarin.Resx.AppResources.congsuatmppt + " 05");
                nameProperties.Add("Pdc6", testxamarin.Resx.AppResources.congsuatmppt + " 06");
                nameProperties.Add("Pdc7", testxamarin.Resx.AppResources.congsuatmppt + " 07");
                nameProperties.Add("Pdc8", testxamarin.Resx.AppResources.congsuatmppt + " 08");
                nameProperties.Add("Pdc9", testxamarin.Resx.AppResources.congsuatmppt + " 09");
                nameProperties.Add("Pdc10", testxamarin.Resx.AppResources.congsuatmppt + " 10");
                nameProperties.Add("Pdc11", testxamarin.Resx.AppResources.congsuatmppt + " 11");
                nameProperties.Add("Pdc12", testxamarin.Resx.AppResources.congsuatmppt + " 12");
                nameProperties.Add("Idc1", testxamarin.Resx.AppResources.dongmppt + " 01");
                nameProperties.Add("Idc2", testxamarin.Resx.AppResources.dongmppt + " 02");
                nameProperties.Add("Idc3", testxamarin.Resx.AppResources.dongmppt + " 03");
                nameProperties.Add("Idc4", testxamarin.Resx.AppResources.dongmppt + " 04");
                nameProperties.Add("Idc5", testxamarin.Resx.AppResources.dongmppt + " 05");
                nameProperties.Add("Idc6", testxamarin.Resx.AppResources.dongmppt + " 06");
                nameProperties.Add("Idc7", testxamarin.Resx.AppResources.dongmppt + " 07");
                nameProperties.Add("Idc8", testxamarin.Resx.AppResources.dongmppt + " 08");
                nameProperties.Add("Idc9", testxamarin.Resx.AppResources.dongmppt + " 09");
                nameProperties.Add("Idc10", testxamarin.Resx.AppResources.dongmppt + " 10");
                nameProperties.Add("Idc11", testxamarin.Resx.AppResources.dongmppt + " 11");
                nameProperties.Add("Idc12", testxamarin.Resx.AppResources.dongmppt + " 12");
                nameProperties.Add("Temp", testxamarin.Resx.AppResources.nhietdo);
                nameProperties.Add("F", testxamarin.Resx.AppResources.tansoluoi);
                nameProperties.Add("Cosphi", testxamarin.Resx.AppResources.cosphi);
                nameProperties.Add("IR", testxamarin.Resx.AppResources.trokhang);
                nameProperties.Add("Qac", testxamarin.Resx.AppResources.phankhang);
                nameProperties.Add("Pf", testxamarin.Resx.AppResources.hscongsuat);
                nameProperties.Add("E_today", testxamarin.Resx.AppResources.sanluongngay);
                nameProperties.Add("E_total", testxamarin.Resx.AppResources.tongsl);
                nameProperties.Add("Status", testxamarin.Resx.AppResources.matrangthai);
                nameProperties.Add("Fault_code", testxamarin.Resx.AppResources.maloi);
                nameProperties.Add("TypeDevice", testxamarin.Resx.AppResources.loaitb);
                nameProperties.Add("Name_dv", testxamarin.Resx.AppResources.maloaitb);
                // The serial number label is a fixed literal rather than a resource.
                nameProperties.Add("SN", "SN");
                nameProperties.Add("Datetime", testxamarin.Resx.AppResources.ngaygio);

            }
            else if(type == 2)
            {
                // Type 2 reuses the same storage keys in a different order, and the order matters
                // because donvi is matched by position. Here Vdc1 is labelled as phase A voltage
                // and IS5 as phase A power.
                ListProperties = new string[] {
      "Vdc1","Vdc2","Vdc3","Vac1","Vac2","Vac3","Vdc4","Vdc5","IS1","IS2","IS3","IS4","IS5","IS6","IS7","IS8","IS9","IS10","IS11","IS12","IS13","IS14","IS15","IS16","IS17","IS18","IS19","IS20","Vdc6","Vdc7","Vdc8","Vdc9","Vdc10","Vdc11"," E_today","E_total","IS21","IS22","IS23","IS24","Pac","Temp","F","Status","Fault_code","TypeDevice","Name_dv","SN"
      };
                // Units line up one-to-one with the type 2 keys. IS1 sits at index 8 and pairs
                // with "A", IS5 at index 12 pairs with "W", and F at index 42 pairs with "hz". A
                // single-space entry means no unit.
                donvi = new string[] { "V", "V", "V", "V", "V", "V", "V", "V", "A", "A", "A", "A", "W", "W", "W","KVA", "KVA", "KVA","KVAr", "KVAr", "KVAr", "W", "KVA", "KVAr"," "," "," "," ","kwh", "Kvah", "kvarh","kwh", "kvah", "kvarh"," "," ","kwh", "kvah", "kvarh","kwh", "kvah", "kvarh","hz"," "," "," "," "," " };
                nameProperties.Add("Vdc1", "Điện áp pha A");
                nameProperties.Add("Vdc2", "Điện áp pha B");
                nameProperties.Add("Vdc3", "Điện áp pha C");
                nameProperties.Add("Vac1", "Điện áp pha TB");
                nameProperties.Add("Vac2", "Điện áp dây 12");
                nameProperties.Add("Vac3", "Điện áp dây 23");
                nameProperties.Add("Vdc4", "Điện áp dây 31");
                nameProperties.Add("Vdc5", "Điện áp dây TB");
                nameProperties.Add("IS1", "Dòng điện pha A");
                nameProperties.Add("IS2", "Dòng điện pha B");
                nameProperties.Add("IS3", "Dòng điện pha C");
                nameProperties.Add("IS4", "Dòng điện TB");
                nameProperties.Add("IS5", "Công suất pha A");
                nameProperties.Add("IS6", "Công suất pha B");
                nameProperties.Add("IS7", "Công suất pha C");
                nameProperties.Add("IS8", "Công suất biểu kiến pha A");
                nameProperties.Add("IS9", "Công suất biểu kiến pha B");
                nameProperties.Add("IS10", "Công suất biểu kiến pha C");
                nameProperties.Add("IS11", "Công suất phản kháng pha A");
                nameProperties.Add("IS12", "Công suất phản kháng pha B");
                nameProperties.Add("IS13", "Công suất phản kháng pha C");
                nameProperties.Add("IS14", "Tổng công suất");
                nameProperties.Add("IS15", "Tổng công suất biểu kiến");
                nameProperties.Add("IS16", "Tổng công suất phản kháng");
                nameProperties.Add("IS17", "Hệ số cosphi 1");
                nameProperties.Add("IS18", "Hệ số cosphi 2");
                nameProperties.Add("IS19", "Hệ số cosphi 3");
                nameProperties.Add("IS20", "Hệ số cosphi trung bình");
                nameProperties.Add("Vdc6", "Tổng sản lượng tiêu thụ");
                nameProperties.Add("Vdc7", "Tổng sản lượng biểu kiến tiêu thụ");
                nameProperties.Add("Vdc8", "Tổng sản lượng phản kháng tiêu thụ");
                nameProperties.Add("Vdc9", "Tổng sản lượng phát");
                nameProperties.Add("Vdc10", "Tổng sản lượng biểu kiến phát");
                nameProperties.Add("Vdc11", "Tổng sản lượng phản kháng phát");
                nameProperties.Add("E_today", "Tỉ lệ biến áp");
                nameProperties.Add("E_total", "Tỉ lệ biến dòng");
                // These keys are labelled with plain identifiers, not translated text.
                nameProperties.Add("IS21", "ImpPt_today");
                nameProperties.Add("IS22", "ImpSt_today");
                nameProperties.Add("IS23", "ImpQt_today");
                nameProperties.Add("IS24", "ExpPt_today");
                nameProperties.Add("Pac", "ExpSt_today");
                nameProperties.Add("Temp", "ExpQt_today");
                nameProperties.Add("F", "F");
                nameProperties.Add("Status", "Status");
                nameProperties.Add("Fault_code", "Fault_code");
                nameProperties.Add("TypeDevice", "TypeDevice");
                nameProperties.Add("Name_dv", "Name_dv");
                nameProperties.Add("SN", "SN");
                
            }
            // Keeps the inputs in fields so the button handlers and loaders can use them after
            // construction.
            IdProject = idproject;
            project = projectmodel;
            Fault_code = fault_code;
            SN = sn;
            tenduan = ten;
            iddevice = i;
            // With ten "North" and i 5, the header reads "North | IN:5".
            lbTenDuAn.Text = ten + " | IN:" + i.ToString();
            datepicker.Date = dt;
            // Turns on the busy indicator and disables the date picker before LoadData and
            // LoadInverterPlot start.
            aBusy.IsRunning = true;
            datepicker.IsEnabled = false;
            aBusy.IsVisible = true;
            // Without a fault record, both fault labels are hidden instead of being left empty.
            if (bangloi != null)
            {
                // The text has the form "<ma resource>: <code> | <name>", and the description goes
                // into the second label.
                lbtenloi.Text = testxamarin.Resx.AppResources.ma + ": " + bangloi.MaLoiTT + " | " + bangloi.TenLoiTT;
                lbnoidungloi.Text = bangloi.MoTa;
            }
            else
            {
                lbtenloi.IsVisible = false;
                lbnoidungloi.IsVisible = false;
            }
            // Unlike the fault check, a status whose code is 0 is treated as no status and hidden.
            if (bangstatus != null && bangstatus.MaLoiTT != 0) {
                lbtenstatus.Text = testxamarin.Resx.AppResources.ma + ": " + bangstatus.MaLoiTT + " | " + bangstatus.TenLoiTT;
                lbnoidungstatus.Text = bangstatus.MoTa;
            }
            else
            {
                lbtenstatus.IsVisible = false;
                lbnoidungstatus.IsVisible = false;
            }
            // Both loads receive the same device id. The readings load comes before the plot load.
            LoadData(i);
            LoadInverterPlot(i);
        }
        /// <summary>
        /// Clears all four buttons, stores i in luachon, then highlights the matching button. For a
        /// value outside 1–4, luachon is still stored but no button is highlighted.
        /// </summary>
        private void SetLuaChon(int i)
        {
            bt1.BackgroundColor = Color.Transparent ;
            bt2.BackgroundColor = Color.Transparent ;
            bt3.BackgroundColor = Color.Transparent ;
            bt4.BackgroundColor = Color.Transparent ;
            luachon = i;
            if ( i == 1)
            {
                bt1.BackgroundColor = Color.FromHex("#E7E8ED");
            }
            else if (i == 2)
            {
                bt2.BackgroundColor = Color.FromHex("#E7E8ED");
            }
            else if (i == 3)
            {
                bt3.BackgroundColor = Color.FromHex("#E7E8ED");
            }
            else if (i == 4)
            {
                bt4.BackgroundColor = Color.FromHex("#E7E8ED");
            } 
        }
        /// <summary>
        /// Switches to the today view. The previous picker date is saved in ngaydachonhientai
        /// before the picker is reset to today. The grid is shown and the OxyPlot view is hidden.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            ngaydachonhientai = datepicker.Date;
            datepicker.Date = DateTime.Now.Date;
            datepicker.Format = "yyyy/MM/dd";
            SetLuaChon(1);
            gridToday.IsVisible = true;
            oxyplot.IsVisible = false;
            
        }

        /// <summary>
        /// Switches to the month view. The date picker is moved to the first day of its current
        /// month, so the 17th becomes the 1st of the same month.
        /// </summary>
        private void Button_Clicked_1(object sender, EventArgs e)
        {
            // Saved before the picker changes, so the date the user had chosen is kept.
            ngaydachonhientai = datepicker.Date;
            datepicker.Date = new DateTime(datepicker.Date.Year, datepicker.Date.Month, 1);
            SetLuaChon(3);
            gridToday.IsVisible = false;
            datepicker.Format = "yyyy/MM/dd";
            // Runs after the date is moved, so LoadDataMonth reads the first-of-month date from
            // the picker.
            LoadDataMonth();
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;
        }
        List<ProjectSanLuongNgayThangModel> listsanluongthang;
        /// <summary>
        /// These series fields are assigned in the plotting code. The local list in bt5_Clicked
        /// hides listloi there.
        /// </summary>
        private OxyPlot.Series.AreaSeries listInverter;

        private OxyPlot.Series.AreaSeries listcanhbao;

        private OxyPlot.Series.AreaSeries listloi;

        /// <summary>
        /// Device log entries. bt5_Clicked reads its final element to build the current fault or
        /// status entry.
        /// </summary>
        List<DeviceLog> listdvInverter;
        List<ProjectSanLuongNgayThangModel> listsanluongngay;
        /// <summary>
        /// Builds at most one entry and opens the fault list page with it. The list may be empty.
        /// </summary>
        private async void bt5_Clicked(object sender, EventArgs ex)
        {
            List<BangMaLoi> listloi = new List<BangMaLoi>();
            // An entry is only added when the picker is on today's date and there is at least one
            // log entry. Otherwise the page opens with an empty list.
            if(datepicker.Date == DateTime.Now.Date && listdvInverter!= null && listdvInverter.Count > 0)
            {
                // A fault on the final entry takes precedence. Status is only checked when
                // Fault_code is 0 or less.
                if (listdvInverter.Last().Fault_code > 0)
                {
                    BangMaLoi bangloi = listdvInverter.Last().GetMaLoi();
                    bangloi.TenDuAn = project.TenDuAn;
                    // Type 2 marks a fault entry and Type 1 a status entry.
                    bangloi.Type = 2;
                    bangloi.project = project;
                    // Datetime.Value throws InvalidOperationException if the entry has no
                    // timestamp; the same holds for IdDevice.Value below. The time is kept as a
                    // "yyyy-MM-dd HH:mm:ss" string and as a DateTime in date.
                    bangloi.Datetime = listdvInverter.Last().Datetime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    bangloi.SN = listdvInverter.Last().SN;
                    bangloi.IdDevice = listdvInverter.Last().IdDevice.Value;
                    bangloi.date = listdvInverter.Last().Datetime.Value;
                    bangloi.project = project;
                    listloi.Add(bangloi);
                }
                else if (listdvInverter.Last().Status > 0)
                {
                    BangMaLoi bangloi = listdvInverter.Last().GetStatus();
                    bangloi.TenDuAn = project.TenDuAn;
                    bangloi.project = project;
                    bangloi.Type = 1;
                    bangloi.IdDevice = listdvInverter.Last().IdDevice.Value;
                    bangloi.date = listdvInverter.Last().Datetime.Value;
                    bangloi.project = project;
                    bangloi.Datetime = listdvInverter.Last().Datetime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    bangloi.SN = listdvInverter.Last().SN;
                    listloi.Add(bangloi);
                }
            }
            // Passes the list, null, the project id and name, and the device id.
            var page = new testxamarin.LoiPage(listloi, null, project.IdProjectString, project.TenDuAn, iddevice);
            await Navigation.PushAsync(page);
        }

        /// <summary>
        /// Switches to the year view. The picker shows only the year ("yyyy"), and LoadDataYear is
        /// called after the format change.
        /// </summary>
        private void bt4_Clicked(object sender, EventArgs e)
        {
            SetLuaChon(4);
            gridToday.IsVisible = false;
            datepicker.Format = "yyyy";
            LoadDataYear();
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;
        }

        /// <summary>
        /// Log entries for the current device. Button_Clicked_2 reads the final element and
        /// includethuoctinh checks its count.
        /// </summary>
        List<DeviceLog> listDevicelog;
        RideDetailViewModel ridedetail;
        int iddevice;
        string tenduan;
        string IdProject;
        string SN;
        int? Fault_code;
        int luachon;
        DateTime? ngaydachonhientai;
        bool zoom = false;
        int stepzoom = 0;
        DateTime lastclick = new DateTime();
        LineSeries selectLine;
        DateTime lantruoc = new DateTime();
        double truclan1 = 0;
        int dem = 0;
        bool isNewCapNhat;
        /// <summary>
        /// Both toggles start on, matching their highlighted state. isrun controls the list
        /// contents and run controls the list's visibility.
        /// </summary>
        private bool isrun = true;
        private bool run = true;
        ProjectSanLuongModel project;
        /// <summary>
        /// Toggles the reading list contents. Turning off calls LoadNullListView and clears the
        /// highlight. Turning on reloads from the final log entry, and Last() throws
        /// InvalidOperationException if listDevicelog is empty.
        /// </summary>
        private void Button_Clicked_2(object sender, EventArgs e)
        {
            if (isrun)
            {
                isrun = false;
                LoadNullListView();
                ((Button)sender).BackgroundColor = Color.Transparent;
            }
            else
            {
                isrun = true;
                LoadListView(listDevicelog.Last());
                ((Button)sender).BackgroundColor = Color.FromHex("#E7E8ED");
            }
        }

        /// <summary>
        /// Only shows or hides listView. Nothing is reloaded, so the list keeps its current
        /// contents.
        /// </summary>
        private void Button_Clicked_3(object sender, EventArgs e)
        {
            if (run)
            {
                run = false;
                
                listView.IsVisible = false;
                ((Button)sender).BackgroundColor = Color.Transparent;
            }
            else
            {
                run = true;
                listView.IsVisible = true;
                ((Button)sender).BackgroundColor = Color.FromHex("#E7E8ED");
            }
        }

        SKCanvas canvas;
        SKBitmap bitmap;
        /// <summary>
        /// Adds one reading to listthuoctinh. It skips a null value and does nothing when
        /// listDevicelog is empty, but throws if listDevicelog is null. The value is formatted with
        /// "0.##", passed through CheckSum, then followed by the unit: 12.345 with "W" starts as
        /// "12.35", and 3.0 starts as "3".
        /// </summary>
        private void includethuoctinh(double? ride, string key, string value)
        {
            if (listDevicelog.Count > 0 && ride != null)
            {
                listthuoctinh.Add(new testxamarin.Entities.ThuocTinh(key, ride.Value.ToString("0.##").CheckSum()+value));
            }
        }

    }
}

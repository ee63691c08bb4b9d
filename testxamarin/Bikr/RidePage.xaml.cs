/*
 * Drives a monitoring page for a single device. The constructor first chooses, by device type,
 * which reading keys to use, the units that pair with them by index, and the display labels for
 * each key. It then stores the identifiers it was given, fills in or hides the fault and status
 * labels, and starts the data and plot loads. The buttons switch between the today grid and the
 * month or year chart, and SetLuaChon records and highlights the chosen view. Other handlers open
 * the fault list from the newest log entry, toggle the reading list, and append formatted readings
 * to listthuoctinh.
 */
/*
 * Drives one device page that switches between a line plot, a daily bar chart for a month and a
 * monthly bar chart for a year, and fills labels and a property list from a device log. Leaving
 * the date picker triggers the reload, and the current view mode in luachon picks the loader. Each
 * loader first disables the picker and shows the busy indicator, then re-enables them once its
 * data arrives. The month and year loaders fill every gap with tiny placeholder values so each day
 * or month gets a bar, then build Microcharts entries through the two entry factories.
 */
/*
 * Loads one device's log for the chosen day, sorts it by time and builds an OxyPlot model whose
 * bottom axis is the time of day in hours (0 to 24) and whose left axis is power. The latest
 * record fills the power, energy and revenue labels and the property list. Touch handling turns
 * the finger's X position back into hours: moving draws a cursor line, releasing snaps it to the
 * nearest record found by GetNearestLog, and a quick second tap switches between full-day and zoomed
 * views. These handlers share the sorted listdvInverter and identify the cursor line by its
 * "linexoa" tag, while run, cleared when the page disappears, stops image requests.
 */
/*
 * Charts logged inverter readings against the hour of day on an OxyPlot model, and draws an
 * inverter picture with SkiaSharp. When a switch toggles, HandleSwitchToggledByUser compares each
 * property in listthuoctinh with the model's series by title. It removes lines for unchecked
 * properties and adds lines for checked ones, building each line only once from listdvInverter and
 * caching it on the property. It then removes every axis but the first and adds one per distinct
 * unit, or brings back the default power axis and the three default series when nothing is
 * checked. LoadData fetches an inverter bitmap, which OnCanvasViewPaintSurface stretches over the
 * canvas view, then steps the background through images from MakeRequestImageAsync.
 */
/*
 * Builds the row template for the page's item list in code. Each row is a one-row grid holding a
 * horizontal strip of three labels, with an on/off switch laid over it. The row's binding context
 * must expose NamePro, Title, Value, IsVisible and IsChecked, since those are the bound property
 * names.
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
using testxamarin.Resx;
using Entry = Microcharts.Entry;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OxyPlot.Axes;
using OxyPlot.Xamarin.Forms;
using testxamarin;
using testxamarin.Entities;
using TouchTracking;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using Resx = testxamarin.Resx;
using Newtonsoft.Json;
using Xamarin.Essentials;
using testxamarin.Helper;
namespace Bikr
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RidePage : ContentPage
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
        /// type picks the key, unit and label set. id is the device id, used in the header and by
        /// both loads. bangloi and bangstatus feed the fault and status labels. dt is the date the
        /// picker opens on.
        /// </summary>
        public RidePage(int type,int id, BangMaLoi bangloi, BangMaLoi bangstatus,string ten,string idproject,string sn,DateTime dt,int? fault_code,ProjectSanLuongModel projectmodel)
        {
            // Must run before any named control such as lbTenDuAn or datepicker is used, or those
            // fields are still null.
            InitializeComponent();
            // The property rows come from the code template, whose switches choose the plotted lines.
            listView.ItemTemplate = CreateItemTemplate();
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
      "Vdc1","Vdc2","Vdc3","Vac1","Vac2","Vac3","Vdc4","Vdc5","IS1","IS2","IS3","IS4","IS5","IS6","IS7","IS8","IS9","IS10","IS11","IS12","IS13","IS14","IS15","IS16","IS17","IS18","IS19","IS20","Vdc6","Vdc7","Vdc8","Vdc9","Vdc10","Vdc11","E_today","E_total","IS21","IS22","IS23","IS24","Pac","Temp","F","Status","Fault_code","TypeDevice","Name_dv","SN"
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
            iddevice = id;
            // With ten "North" and id 5, the header reads "North | IN:5".
            lbTenDuAn.Text = ten + " | IN:" + id.ToString();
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
            LoadData(id);
            LoadInverterPlot(id);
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
        /// before the picker is reset to today. The grid is shown and the OxyPlot and chart views are
        /// hidden.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            ngaydachonhientai = datepicker.Date;
            datepicker.Date = DateTime.Now.Date;
            datepicker.Format = "yyyy/MM/dd";
            SetLuaChon(1);
            gridToday.IsVisible = true;
            oxyplot.IsVisible = false;
            chartView.IsVisible = false;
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
        private async void bt5_Clicked(object sender, EventArgs e)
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
        /// Log entries for the current device. includethuoctinh checks its count.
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
        // Base address of the inverter pictures; the environment can point it elsewhere.
        static readonly string ImageBase = Environment.GetEnvironmentVariable("SOLAREYE_IMAGE_BASE");
        /// <summary>
        /// Adds one reading to listthuoctinh. It skips a null value and does nothing when
        /// listDevicelog is empty, but throws if listDevicelog is null. The value is formatted with
        /// "0.##", passed through CheckSum, then followed by the unit: 12.345 with "W" starts as
        /// "12.35", and 3.0 starts as "3".
        /// </summary>
        private void includethuoctinh(double? reading, string key, string unit)
        {
            if (listDevicelog.Count > 0 && reading != null)
            {
                listthuoctinh.Add(new testxamarin.Entities.ThuocTinh(key, reading.Value.ToString("0.##").CheckSum()+unit));
            }
        }


        public RidePage()
        {
            // Must run before any named view from the XAML is used, since it creates those views
            // and attaches the XAML event handlers.
            InitializeComponent();
        }

        private void Button_Clicked_2(object sender, EventArgs e)
        {
            // Restores the date remembered in ngaydachonhientai, so switching to this mode keeps
            // the last chosen day.
            if (ngaydachonhientai.HasValue)
            {
                datepicker.Date = ngaydachonhientai.Value;
            }
            datepicker.Format = "yyyy/MM/dd";
            // Mode 2 falls under the luachon <= 2 branch of datepicker_Unfocused, so the next date
            // change reloads the line plot.
            SetLuaChon(2);
            gridToday.IsVisible = false;
            chartView.IsVisible = false;
            oxyplot.IsVisible = true;

        }

        private async void LoadDataYear()
        {
            gridToday.IsVisible = false;
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;

            // Used only to stamp the Year of the points built below; the service call gets the
            // full picked date.
            int year = datepicker.Date.Year;
            List<string> listsn = new List<string>();
            listsn.Add(SN);
            List<ProjectSanLuongNgayThangModel> listdata = await GetDataApiService.GetProjectMonthSanLuongNam(IdProject, new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), listsn);
            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
            // The busy indicator and picker are reset right after the await, even when no data
            // came back.
            datepicker.IsEnabled = true;

            if (listdata == null || listdata.Count == 0)
            {
                listdata = new List<ProjectSanLuongNgayThangModel>();
            }
            listsanluongthang = new List<ProjectSanLuongNgayThangModel>();

            // Groups the returned rows by month, so several rows in one month add up to one bar.
            List<IGrouping<int, ProjectSanLuongNgayThangModel>> listgroup = listdata.GroupBy(p => p.Month).ToList();
            for (int i = 1; i <= 12; i++)
            {
                var x = listgroup.Where(p => p.Key == i);
                // A month with no rows gets 0.000001 rather than 0, so its entry still has a
                // value; the F0 label shows it as "0".
                if (x.Count() == 0)
                {
                    ProjectSanLuongNgayThangModel point = new ProjectSanLuongNgayThangModel();
                    point.SanLuong = 0.000001;
                    // Day is not used for the chart, because CreateEntryMonth labels by Month.
                    point.Day = i;
                    point.Month = i;
                    point.Year = year;
                    listsanluongthang.Add(point);
                    continue;
                }

                // The sum of the month's rows; for example rows of 120.5 and 80 give a bar of
                // 200.5, labelled "201" by F0.
                double sanluong = x.First().Sum(p => p.SanLuong);
                ProjectSanLuongNgayThangModel point2 = new ProjectSanLuongNgayThangModel();
                point2.SanLuong = sanluong;
                point2.Day = 1;
                point2.Month = i;
                point2.Year = year;
                listsanluongthang.Add(point2);
            }

            gridToday.IsVisible = false;
            var chart = new BarChart();
            chart.Entries = listsanluongthang.Select(CreateEntryMonth);
            chart.BackgroundColor = SKColors.Transparent;
            chart.Margin = 5;
            chart.LabelTextSize = 25;
            chartView.Chart = chart;
        }

        private void LoadLoi(DeviceLog dv)
        {
            // The error and the status come from the same log, and each drives its own pair of
            // labels.
            BangMaLoi bangloi = dv.GetMaLoi();
            BangMaLoi bangstatus = dv.GetStatus();
            if (bangloi != null)
            {
                lbtenloi.IsVisible = true;
                lbnoidungloi.IsVisible = true;
                lbtenloi.Text = AppResources.ma+": " + bangloi.MaLoiTT + " | " + bangloi.TenLoiTT;
                lbnoidungloi.Text = bangloi.MoTa;
            }
            else
            {
                lbtenloi.IsVisible = false;
                lbnoidungloi.IsVisible = false;
            }


            if (bangstatus != null)
            {
                // A status code of 0 hides the status labels, just as a missing status does.
                if (bangstatus.MaLoiTT != 0)
                {
                    lbtenstatus.IsVisible = true;
                    lbnoidungstatus.IsVisible = true;
                    lbtenstatus.Text = AppResources.ma+": " + bangstatus.MaLoiTT + " | " + bangstatus.TenLoiTT;
                    lbnoidungstatus.Text = bangstatus.MoTa;
                }
                else
                {
                    lbtenstatus.IsVisible = false;
                    lbnoidungstatus.IsVisible = false;
                }
            }
            else
            {
                lbtenstatus.IsVisible = false;
                lbnoidungstatus.IsVisible = false;
            }
        }

        /// <summary>
        /// Breaks the line to zero across gaps in X wider than 0.25. For example, (0,5),(1,7)
        /// becomes (0,5),(0,0),(1,0),(1,7).
        /// </summary>
        private void CheckListPoint(OxyPlot.Series.LineSeries list)
        {
            if (list.Points == null || list.Points.Count < 1)
            {
                return;
            }
            for (int i = 0; i < list.Points.Count - 1; i++)
            {
                if (list.Points[i + 1].X - list.Points[i].X > 10.0 / 40)
                {
                    // After this insert the original next point sits at i + 2, so the second
                    // insert reads its X before pushing it to i + 3.
                    list.Points.Insert(i + 1, new OxyPlot.DataPoint(list.Points[i].X, 0));
                    list.Points.Insert(i + 2, new OxyPlot.DataPoint(list.Points[i + 2].X, 0));
                    // With the loop's own increment, i lands on the original next point, so the
                    // two inserted zeros are not checked again.
                    i += 2;
                }
            }
        }

        /// <summary>
        /// Same gap handling as the LineSeries overload, applied to an area series.
        /// </summary>
        private void CheckListPoint(OxyPlot.Series.AreaSeries list)
        {
            if (list.Points == null || list.Points.Count < 1)
            {
                return;
            }
            for (int i = 0; i < list.Points.Count - 1; i++)
            {
                if (list.Points[i + 1].X - list.Points[i].X > 10.0 / 40)
                {
                    list.Points.Insert(i + 1, new OxyPlot.DataPoint(list.Points[i].X, 0));
                    list.Points.Insert(i + 2, new OxyPlot.DataPoint(list.Points[i + 2].X, 0));
                    i += 2;
                }
            }
        }

        private void LoadContent(DeviceLog dv)
        {
            if (dv != null)
            {
                for (int i = 0; i < ListProperties.Length; i++)
                {
                    try
                    {
                        // The log is read by property name; a null value leaves the list item's
                        // earlier Value in place.
                        if (dv[ListProperties[i]] != null)
                        {
                            // First throws when no list item has this name; the empty catch then
                            // skips that property.
                            var item = listthuoctinh.Where(p => p.NamePro == ListProperties[i]).First();
                            // donvi holds units by the same index as ListProperties; properties
                            // past its end are shown without a unit.
                            if (i < donvi.Length)
                            {
                                item.Value = dv[ListProperties[i]].ToString() + " " + donvi[i];
                            }
                            else
                            {
                                item.Value = dv[ListProperties[i]].ToString();
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // Sorting descending on "True"/"False" plus Title puts checked items first,
                // because "True" sorts after "False"; each group then runs by title in descending
                // order.
                listthuoctinh = listthuoctinh.OrderByDescending(p => p.IsChecked.ToString() + p.Title).ToList();



                // Clearing ItemsSource first makes the list view rebind even though the same list
                // type is assigned again.
                listView.ItemsSource = null;
                listView.ItemsSource = listthuoctinh;
                // Scrolls to the top item only once per new update, and the flag is cleared so
                // later refreshes keep the scroll position.
                if (this.isNewCapNhat == true)
                {
                    listView.ScrollTo(this.listthuoctinh[0], ScrollToPosition.Center, true);
                    isNewCapNhat = false;
                }
            }
        }

        private async void LoadDataMonth()
        {
            if (listdvInverter == null || listdvInverter.Count == 0)
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                return;
            }
            // A serial number starting with '?' stops the load before any request is made.
            if (SN[0] == '?')
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                return;
            }
            List<string> listsn = new List<string>();
            listsn.Add(SN);

            gridToday.IsVisible = false;
            chartView.IsVisible = true;
            oxyplot.IsVisible = false;
            listsanluongngay = await GetDataApiService.GetProjectMonthSanLuongPlus(IdProject, new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), listsn);
            // On an empty result the busy state is reset here, and the rest of the method then
            // builds an all-placeholder month.
            if (listsanluongngay == null || listsanluongngay.Count == 0)
            {
                aBusy.IsRunning = false;
                aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                listsanluongngay = new List<ProjectSanLuongNgayThangModel>();
            }
            // Starts at the picked date, not at the first of its month. Picking the 15th covers
            // the 15th through the 14th of the next month.
            for (DateTime i = datepicker.Date; i < datepicker.Date.AddMonths(1); i = i.AddDays(1))
            {
                // Adds a 0.000001 placeholder only for days with no row, so days that have data
                // keep their values.
                if (listsanluongngay.Where(p => (p.Year == i.Date.Year && p.Month == i.Date.Month && p.Day == i.Date.Day)).Count() == 0)
                {
                    ProjectSanLuongNgayThangModel point = new ProjectSanLuongNgayThangModel();
                    point.SanLuong = 0.000001;
                    point.Day = i.Day;
                    point.Month = i.Month;
                    point.Year = i.Year;
                    listsanluongngay.Add(point);
                }

            }
            // The sort key orders the days of one month by Day. For example, month 3 day 2 gives
            // 93 + 2 = 95 on top of the year term, which comes before day 10 at 103.
            listsanluongngay = listsanluongngay.OrderBy(p => (p.Year * 380 + p.Month * 31 + p.Day)).ToList();

            gridToday.IsVisible = false;
            var chart = new BarChart();
            chart.Entries = listsanluongngay.Select(CreateEntry);
            chart.BackgroundColor = SKColors.Transparent;
            chart.Margin = 5;
            chart.LabelTextSize = 25;
            chartView.Chart = chart;

            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
            datepicker.IsEnabled = true;
        }
        private Entry CreateEntryMonth(ProjectSanLuongNgayThangModel item)
        {
            var topLabel = item.Month.ToString();
            var barColor = SKColors.DarkCyan;
            var topColor = SKColors.DarkCyan.WithAlpha(200);

            // The double is cast to float for Microcharts, while ValueLabel formats the original
            // double with no decimals.
            return new Entry((float)item.SanLuong)
            {
                ValueLabel = item.SanLuong.ToString("F0"),
                TextColor = topColor,
                Label = topLabel,
                Color = barColor.WithAlpha(250)
            };
        }

        /// <summary>
        /// Same as CreateEntryMonth, but the bar is labelled with the day of the month.
        /// </summary>
        private Entry CreateEntry(ProjectSanLuongNgayThangModel item)
        {
            var topLabel = item.Day.ToString();
            var barColor = SKColors.DarkCyan;
            var topColor = SKColors.DarkCyan.WithAlpha(200);

            return new Entry((float)item.SanLuong)
            {
                ValueLabel = item.SanLuong.ToString("F0"),
                TextColor = topColor,
                Label = topLabel,
                Color = barColor.WithAlpha(250)
            };
        }

        private void datepicker_Unfocused(object sender, FocusEventArgs e)
        {
            aBusy.IsRunning = true;
            datepicker.IsEnabled = false;
            aBusy.IsVisible = true;

            // Modes up to 2 share the line plot, mode 3 is the month bars and mode 4 is the year
            // bars. Any other value leaves the busy indicator running and the picker disabled.
            if (luachon <= 2)
            {
                LoadInverterPlot(iddevice);
            }
            else if (luachon == 3)
            {
                LoadDataMonth();
            }
            else if (luachon == 4)
            {
                LoadDataYear();
            }
        }


    /// <summary>
    /// Rebuilds the whole chart for iddevice and the day shown in datepicker, then rebuilds the
    /// property list from the latest record; for iddevice &lt;= 0 nothing is fetched, and the list
    /// is built from whatever listdvInverter already holds.
    /// </summary>
    private async void LoadInverterPlot(int iddevice)
    {
        var startOfData = DateTime.Now.Date;
        startOfData = startOfData.Subtract(TimeSpan.FromDays(1));
        string FormatString = "H:mm";
        // The argument is an axis value in hours; only the time part is
        // formatted, so for example 13.5 becomes startOfData plus 13.5 hours and prints "13:30".
        Func<double, string> LabelFormatter = hours => startOfData.Add(TimeSpan.FromHours(hours)).ToString(FormatString);
        // The old main series is detached from the current model before the field is cleared, so a
        // later load never leaves it drawn twice.
        if (this.listInverter != null)
        {
            oxyplot.Model.Series.Remove(listInverter);
        }
        listInverter = null;
        if (iddevice > 0)
        {
            // Only the date part of the picker is passed, so the request always covers a whole
            // day.
            listdvInverter = await GetDataApiService.GetDeviceLogBySNNonPage(new DateTime(datepicker.Date.Year, datepicker.Date.Month, datepicker.Date.Day), IdProject, iddevice);
            // The busy indicator is hidden and the picker re-enabled before the empty check, so
            // the page is unlocked even when no records come back.
            aBusy.IsRunning = false;
            aBusy.IsVisible = false;
                datepicker.IsEnabled = true;
                if (listdvInverter == null || listdvInverter.Count == 0)
                {
                    return;
                }

                // Ascending time order is required here: the last element is taken as the latest
                // reading below, and GetNearestLog's nearest-record search depends on it.
                listdvInverter=listdvInverter.OrderBy(p => p.Datetime).ToList() ;
                this.lbPower.Text = listdvInverter[listdvInverter.Count - 1].Pac.Value.ToString("N0");
                this.lbToday.Text = listdvInverter[listdvInverter.Count - 1].E_today.Value.ToString("N0");
            // Revenue is today's energy times the app-wide price times 1000, truncated to an int
            // and formatted as currency without decimals, e.g. 12.5 × 2 × 1000 gives 25000.
            this.lbDoanhThu.Text =((int)(listdvInverter[listdvInverter.Count - 1].E_today.Value * ((App)Xamarin.Forms.Application.Current).giadienEvn * 1000)).ToString("C0");
                var plotModel1 = new PlotModel();
                plotModel1.Axes.Add(new LinearAxis()
                {
                    LabelFormatter = LabelFormatter,
                    IsZoomEnabled = true,
                    Position = AxisPosition.Bottom,
                    Maximum = 24,
                    Minimum = 0,
                    AxislineThickness = 2,
                    AxislineColor = OxyColors.DarkGray,
                    MajorStep = 3,
                    MinorTickSize = 4,
                    MajorTickSize = 10,
                    FontSize = 10,
                    TicklineColor = OxyColors.DarkGray,
                    MajorGridlineStyle = LineStyle.Dash,
                    MajorGridlineThickness = 0.5,
                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                    TextColor = OxyColors.Black,

                });
                // The left axis runs from 0 to the day's peak Pac with ten major steps, e.g. a
                // 5000 peak gives steps of 500; its "kWh" key is what every series and the cursor
                // line bind to.
                plotModel1.Axes.Add(new LinearAxis()
                {
                    Position = AxisPosition.Left,
                    Maximum =listdvInverter.Max(p => p.Pac.Value),
                    Minimum = 0,
                    MajorStep = listdvInverter.Max(p => p.Pac.Value)/10,
                    AxislineThickness = 2,
                    AxislineColor = OxyColors.DarkGray,
                    MinorTickSize = 4,
                    MajorTickSize = 7,
                    FontSize = 8,
                    TicklineColor = OxyColors.DarkGray,
                    MajorGridlineStyle = LineStyle.Dash,
                    MajorGridlineThickness = 0.5,
                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                    Key = "kWh"
                });

                plotModel1.Legends.Add(new OxyPlot.Legends.Legend { LegendTextColor = OxyColor.FromArgb(180, 0, 0, 0), LegendTitleColor = OxyColor.FromArgb(180, 0, 0, 0) });
                plotModel1.PlotAreaBorderColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.SubtitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.TextColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.SelectionColor = OxyColor.FromArgb(180, 0, 0, 0);
                plotModel1.TitleColor = OxyColor.FromArgb(180, 0, 0, 0);
                // All three area series share one shape, filled from their line down to zero; each
                // point is placed at its record's time of day in hours.
                listcanhbao = new AreaSeries { Title = Resx.AppResources.canhbao, LineStyle = LineStyle.Solid, Color = OxyColors.Orange, Color2 = OxyColors.Transparent, Fill = OxyColors.Orange, StrokeThickness = 2,
                    MarkerSize = 1,
                    MarkerType = MarkerType.Circle,
                    MarkerStroke = OxyColors.DarkOrange,
                    MarkerFill = OxyColors.DarkOrange,
                    MarkerStrokeThickness = 2,
                    YAxisKey = "kWh"
                    
                };
                listloi = new AreaSeries { Title = Resx.AppResources.loitb, LineStyle = LineStyle.Solid, Color = OxyColors.Red, Color2 = OxyColors.Transparent, Fill = OxyColors.Red, StrokeThickness = 2,
                    MarkerSize = 1,
                    MarkerType = MarkerType.Circle,
                    MarkerStroke = OxyColors.DarkRed,
                    MarkerFill = OxyColors.DarkRed,
                    MarkerStrokeThickness = 2,
                    YAxisKey = "kWh"
                    
                };
                listInverter = new AreaSeries {  Title = Resx.AppResources.ondinh, LineStyle = LineStyle.Solid, Color = OxyColor.Parse("#65858F"), Color2 = OxyColors.Transparent, Fill = OxyColor.Parse("#65858F"), StrokeThickness = 2,
                     MarkerSize = 1,
                    MarkerType = MarkerType.Circle,
                    MarkerStroke = OxyColors.DarkCyan,
                    MarkerFill=OxyColors.DarkCyan,
                    MarkerStrokeThickness=2,
                    YAxisKey = "kWh"
                    };


                // Holds plus markers at half the peak power for the records whose Fault_code
                // matches the page's Fault_code, and is only added to the chart when that field is
                // set.
                var selectLine=new LineSeries { Title = Resx.AppResources.vitriloi, LineStyle=LineStyle.None,Color=OxyColors.Black, StrokeThickness=1, MarkerSize = 2 , MarkerType=MarkerType.Plus,
                    MarkerStroke = OxyColors.Black,
                    MarkerFill = OxyColors.Black,
                    MarkerStrokeThickness = 1
                };
                var maxpac = listdvInverter.Max(p => p.Pac.Value);
                // Keeps the most recent positive Pac seen so far, so a fault record with no output
                // can still be drawn at the last known power level, or at 0 if none has been seen
                // yet.
                double lastPac = 0;
                 for (int i = 0; i < listdvInverter.Count; i++)
                 {
                  if(listdvInverter[i].Pac>0)
                     {
                        lastPac = listdvInverter[i].Pac.Value;
                    }
                    // For fault records with output, the fault area is drawn at a quarter of Pac
                    // (4000 gives 1000). Every other non-fault record adds a zero point, so the
                    // fault series has one point per record.
                    if (listdvInverter[i].Fault_code > 0)
                        if (listdvInverter[i].Pac > 0)
                        {
                       listloi.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours,listdvInverter[i].Pac.Value/4));
                        }

                        else
                     {
                          listloi.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, lastPac));
                     }
                    else
                     {
                     listloi.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, 0));
                     }
                     // The listcanhbao series follows Pac exactly where Status > 0 and drops to 0
                     // elsewhere.
                     if (listdvInverter[i].Status > 0)
                     {
                         listcanhbao.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, listdvInverter[i].Pac.Value));
                     }
                     else
                     {
                         listcanhbao.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, 0));
                     }
                     if (Fault_code == listdvInverter[i].Fault_code)
                     {
                         selectLine.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, maxpac/2));
                     }

                     listInverter.Points.Add(new DataPoint(listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours, listdvInverter[i].Pac.Value));

                }
                

                CheckListPoint(listInverter);
                CheckListPoint(listcanhbao);
                CheckListPoint(listloi);

                // OxyPlot draws series in the order they are added, so the fault and status areas
                // are painted over the main power curve.
                plotModel1.Series.Add(listInverter);
                plotModel1.Series.Add(listcanhbao);
                plotModel1.Series.Add(listloi);
            if (Fault_code != null)
            {
                plotModel1.Series.Add(selectLine);
            }
                // Assigning a new model replaces any earlier zoom and any earlier cursor line.
                oxyplot.Model = plotModel1;
        }
        listthuoctinh = new List<ThuocTinh>();
        if (listdvInverter != null && listdvInverter.Count > 0)
        {

            for (int i = 0; i < ListProperties.Length; i++)
            {
                try
                {
                    // A property is listed only if the earliest record has a value for that name,
                    // but the value shown is taken from the latest record.
                    if (listdvInverter[0][ListProperties[i]] != null)
                    {
                        var s = new ThuocTinh();
                        s.Title = nameProperties[ListProperties[i]];
                        s.IsChecked = false;
                            s.NamePro = ListProperties[i];
                            
                        // Units pair with ListProperties by index, and properties past the end of
                        // donvi are shown without a unit.
                        if (i < donvi.Length)
                        {
                        s.donvi = donvi[i];
                                s.Value = listdvInverter[listdvInverter.Count - 1][ListProperties[i]].ToString() + " " + donvi[i];
                        }
                        else
                        {
                            s.Value = listdvInverter[listdvInverter.Count - 1][ListProperties[i]].ToString();
                        }

                        listthuoctinh.Add(s);

                    }

                }
                catch (Exception)
                {
                }
            }
            // IsChecked is concatenated ahead of the title, and since every entry was just set
            // unchecked, the list ends up sorted by Title.
            listthuoctinh = listthuoctinh.OrderBy(p => p.IsChecked + p.Title).ToList();
            listView.ItemsSource =listthuoctinh;
        }
    }

    protected override void OnDisappearing()
    {
        // Clearing run makes later MakeRequestImageAsync calls return null at once.
        run = false;
        base.OnDisappearing();
    }

    /// <summary>
    /// Returns the record whose time of day is nearest to gio hours, e.g. with records at 10.0 and
    /// 10.5 and gio 10.2, the later one is 0.3 away and the earlier 0.2, so 10.0 is returned. A tie
    /// goes to the later record, a time before the first record returns the first, and a time after
    /// the last returns the last.
    /// </summary>
    private DeviceLog GetNearestLog(double gio)
    {
        if (listdvInverter == null)
        {
            return null;
        }

        for (int i = 0; i < listdvInverter.Count; i++)
        {
            if (listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours - gio > 0)
            {
                if (i == 0)
                {
                    return listdvInverter[i];
                }

                if (listdvInverter[i].Datetime.Value.TimeOfDay.TotalHours - gio >
                    gio - listdvInverter[i - 1].Datetime.Value.TimeOfDay.TotalHours)
                {
                    return listdvInverter[i - 1];
                }
                else return listdvInverter[i];
            }
        } return listdvInverter[listdvInverter.Count - 1];
    }
    /// <summary>
    /// Snaps a touch position to the nearest record, passes that record to LoadLoi and LoadContent,
    /// and redraws the vertical cursor line at the record's own time rather than at the raw touch
    /// position.
    /// </summary>
    private void LoadBieuDoDong(double truc1)
    {
        
            var log = GetNearestLog(truc1);
        if (log != null)
        {
            {
                LoadLoi(log);
                LoadContent(log);
                truc1 = log.Datetime.Value.TimeOfDay.TotalHours;

                // The index is stepped back after each removal, because the next series shifts
                // into slot j and would otherwise be skipped.
                for (int j = 0; j < oxyplot.Model.Series.Count; j++)
                    {
                        if (oxyplot.Model.Series[j].Tag != null)
                        {
                            if (oxyplot.Model.Series[j].Tag.ToString() == "linexoa")
                            {
                                oxyplot.Model.Series.Remove(oxyplot.Model.Series[j]);
                                j--;
                            }
                        }
                    }
                    var keyyaxis = "";
                // Axes[1] is the left power axis added second in LoadInverterPlot, so the line
                // spans from 0 to its maximum on that axis key.
                if (oxyplot.Model.Axes.Count >= 2)
                {
                    keyyaxis = oxyplot.Model.Axes[1].Key;
                    selectLine = new LineSeries
                    {
                        Tag = "linexoa",
                        MarkerType = MarkerType.None,
                        MarkerSize = 2,
                        MarkerStroke = OxyColors.White,
                        Color = OxyColors.LightBlue,
                        StrokeThickness = 2,
                        MarkerFill = OxyColors.SkyBlue,
                        MarkerStrokeThickness = 5,
                        YAxisKey = keyyaxis
                    };
                    selectLine.Points.Add(new DataPoint(truc1, 0));
                    selectLine.Points.Add(new DataPoint(truc1, oxyplot.Model.Axes[1].Maximum));
                    oxyplot.Model.Series.Add(selectLine);
                    // Passing true makes OxyPlot re-read the changed series data rather than only
                    // repaint.
                    oxyplot.Model.InvalidatePlot(true);
                }
            }
        }
    }
    private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            var p = args.Location;
            double truc1 = 0;

        // Touches that arrive before any chart is loaded are ignored.
        if(oxyplot.Model == null || oxyplot.Model.Axes == null || oxyplot.Model.Axes.Count == 0)
        {
            return;
        }

        switch (args.Type)
            {
                // While dragging, the cursor follows the finger freely without snapping, and only
                // for positions strictly inside 0 to 24 hours.
                case TouchActionType.Moved:

                    truc1 = oxyplot.Model.Axes[0].InverseTransform(p.X);
                    if (truc1 > 0 && truc1 < 24)
                    {
                        for (int j = 0; j < oxyplot.Model.Series.Count; j++)
                        {
                            if (oxyplot.Model.Series[j].Tag != null)
                            {
                                if (oxyplot.Model.Series[j].Tag.ToString() == "linexoa")
                                {
                                    oxyplot.Model.Series.Remove(oxyplot.Model.Series[j]);
                                    j--;
                                }
                            }
                        }
                        var keyyaxis = "";
                        if (oxyplot.Model.Axes.Count >= 2)
                        {
                            keyyaxis = oxyplot.Model.Axes[1].Key;
                            selectLine = new LineSeries
                            {
                                Tag = "linexoa",
                                MarkerType = MarkerType.None,
                                MarkerSize = 2,
                                MarkerStroke = OxyColors.White,
                                Color = OxyColors.LightBlue,
                                StrokeThickness = 2,
                                MarkerFill = OxyColors.SkyBlue,
                                MarkerStrokeThickness = 5,
                                YAxisKey = keyyaxis
                            };
                            selectLine.Points.Add(new DataPoint(truc1, 0));
                            selectLine.Points.Add(new DataPoint(truc1, oxyplot.Model.Axes[1].Maximum));
                            oxyplot.Model.Series.Add(selectLine);
                            oxyplot.Model.InvalidatePlot(true);
                        }
                    }
                    break;
                case TouchActionType.Released:
                    // The line snaps on release, while the zoom below still uses this raw,
                    // unsnapped hour value.
                    truc1 = oxyplot.Model.Axes[0].InverseTransform(p.X);
                    LoadBieuDoDong(truc1);
                    // A second release within 300 ms and within 10 units of the previous release's
                    // X counts as a double tap.
                    if ((DateTime.Now-lantruoc).TotalMilliseconds < 300 && Math.Abs(p.X-truclan1)<10)
                    {
                     try
                        {
                            // At the full 0–24 view, the axis zooms by a factor of 8 around the
                            // tap; at 12 hours this gives roughly 10.5 to 13.5. Any other view is
                            // reset to the full day.
                            if (oxyplot.Model.Axes[0].ActualMaximum == 24 && oxyplot.Model.Axes[0].ActualMinimum == 0)
                            {
                                oxyplot.Model.Axes[0].Reset();
                                oxyplot.Model.Axes[0].ZoomAt(8, truc1);
                                oxyplot.Model.Axes[0].MajorStep = 0.3;
                                oxyplot.Model.InvalidatePlot(true);
                            }
                            else
                            {
                                oxyplot.Model.Axes[0].Reset();
                                oxyplot.Model.Axes[0].MajorStep = 2.4;
                                oxyplot.Model.InvalidatePlot(true);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                        // The time and position are stored on every release, so each tap is
                        // compared only with the one just before it.
                        lantruoc = DateTime.Now;
                    truclan1 = p.X;
                    break;
                default:
                break;
            }
        }

        private void OnCanvasViewPaintSurface2(object sender, SKPaintSurfaceEventArgs args)
        {
            // Every paint of this canvas only clears it.
            args.Surface.Canvas.Clear();
        }
    /// <summary>
    /// Returns null at once once the page has disappeared; otherwise it builds an image path from
    /// inv and st and, on a pool thread, draws the fetched bitmap onto canvas at the origin. Any
    /// exception is turned into a null result.
    /// </summary>
    private async Task<ImageSource> MakeRequestImageAsync(int inv, int st)
    {
        if (run == false)
        {
            return null;
        }
        return await Task.Run<ImageSource>(() =>
        {
            try
            {

                var image = GetDataApiService.GetImageStream((ImageBase ?? "https://melrevel.blob.core.windows.net") + "/shareimage/SolroTor/SolroTor/IN%20" + inv.ToString() + "/IN%20" + inv.ToString() + "%20(" + st.ToString() + ").png");
                canvas.DrawBitmap(image, 0, 0, null);
                byte[] modelImage = image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
                image.Dispose();
                return ImageSource.FromStream(() => new System.IO.MemoryStream(modelImage));
            }
            catch (Exception)
            {
                return null;
            }
        });
    }
        private void Switch_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Picks the next chart colour from App.AlistColor by counting the properties that already
        /// have a line, wrapping the index modulo 28.
        /// </summary>
        private OxyColor GetColorNext()
        {
           var count= listthuoctinh.Where(p => p.lineoxy != null).Count();
           return App.AlistColor[count%28].ToOxyColor();
        }



        private void HandleSwitchToggledByUser(object sender, ToggledEventArgs e)
        {
            // Unless luachon is 2, Button_Clicked_2 runs first with the same arguments, before any
            // series are compared.
            if ( luachon != 2 )
            {
                 Button_Clicked_2(sender, e);
            }
        
            int soLuongCheck = 0;
            // isChanged turns true when any series is removed or added in the loop below, and only
            // then are the axes rebuilt.
            bool isChanged = false;
            for ( var i = 0; i < listthuoctinh.Count; i++ )
            {
            
            bool kiemTraTonTai = false;
                // Series match properties by Title equal to NamePro; the loop breaks right after
                // RemoveAt, so the shifted indices are never read.
                for ( var j = 0; j < oxyplot.Model.Series.Count; j++ )
                {
                    if ( listthuoctinh[i].NamePro == oxyplot.Model.Series[j].Title )
                    {
                        if ( listthuoctinh[i].IsChecked == false )
                        {
                            isChanged = true;
                            oxyplot.Model.Series.RemoveAt(j);
                            break;
                        }
                        else
                        {
                            kiemTraTonTai = true;
                            soLuongCheck++;
                            break;
                        }
                    }
                }
                // A checked property with no series on the plot gets one. Its LineSeries is built
                // only while lineoxy is null, so later toggles re-add the same object with its
                // points and MaxValue/MinValue already set.
                if ( listthuoctinh[i].IsChecked == true && kiemTraTonTai == false )
                {
                    if( listthuoctinh[i].lineoxy == null )
                    {
                    // A line is built only for a property with a non-empty unit and a value that
                    // is not text; the unit becomes YAxisKey, so the line binds to the axis keyed
                    // by that unit in the rebuild below.
                    if(listthuoctinh[i].donvi != null && listthuoctinh[i].donvi.Length > 0 && !(listdvInverter[0][listthuoctinh[i].NamePro] is string))
                    {
                                var color1 = GetColorNext();
                                listthuoctinh[i].lineoxy = new LineSeries { LineStyle = LineStyle.Solid, Color = color1 };
                                listthuoctinh[i].lineoxy.Title = listthuoctinh[i].NamePro;
                                listthuoctinh[i].lineoxy.StrokeThickness = 2;
                                listthuoctinh[i].lineoxy.BrokenLineThickness = 2;
                                listthuoctinh[i].lineoxy.YAxisKey = listthuoctinh[i].donvi;

                                listthuoctinh[i].lineoxy.MarkerSize = 2;
                                // With MarkerType.None, the marker size, stroke and fill set here
                                // are not drawn.
                                listthuoctinh[i].lineoxy.MarkerType = MarkerType.None;
                                listthuoctinh[i].lineoxy.MarkerStroke = color1;
                                listthuoctinh[i].lineoxy.MarkerFill = color1;
                                listthuoctinh[i].lineoxy.MarkerStrokeThickness = 1.0;

                                var isParseInt = false;
                                // The first record decides the cast for all records. If the
                                // runtime type name of its value contains "Int", every value is
                                // unboxed as int, otherwise as double. This reads
                                // listdvInverter[0], so the list must hold at least one record
                                // here.
                                if ( listdvInverter[0][listthuoctinh[i].NamePro].GetType().ToString().Contains("Int") ) { isParseInt = true; }

                                // Each point's X is the record time as hours since midnight, so
                                // 13:30 gives 13.5. MaxValue and MinValue widen to cover every
                                // value and later set the range of the unit axis.
                                for ( var j = 0; j < listdvInverter.Count; j++ )
                                {
                                    if ( isParseInt ) {
                                        var value = (int)listdvInverter[j][listthuoctinh[i].NamePro];
                                        if ( value > listthuoctinh[i].MaxValue ) { listthuoctinh[i].MaxValue = value; }
                                        if ( value < listthuoctinh[i].MinValue ) { listthuoctinh[i].MinValue = value; }

                                        listthuoctinh[i].lineoxy.Points.Add(
                                           new DataPoint(listdvInverter[j].Datetime.Value.TimeOfDay.TotalHours, value));
                                    }
                                    else {
                                        var value = (double)listdvInverter[j][listthuoctinh[i].NamePro];
                                        if ( value > listthuoctinh[i].MaxValue ) { listthuoctinh[i].MaxValue = value; }
                                        if ( value < listthuoctinh[i].MinValue ) { listthuoctinh[i].MinValue = value; }

                                        listthuoctinh[i].lineoxy.Points.Add(
                                            new DataPoint(listdvInverter[j].Datetime.Value.TimeOfDay.TotalHours, value));
                                    }
                                }

                                CheckListPoint(listthuoctinh[i].lineoxy);



                    }
                    }
                    soLuongCheck++;
                    isChanged = true;
                    // Reached for every checked property not yet on the plot, including a line
                    // cached from an earlier toggle; a property without a unit has no line.
                    if (listthuoctinh[i].lineoxy != null)
                        oxyplot.Model.Series.Add(listthuoctinh[i].lineoxy);
                    }

            }


            if ( isChanged )
            {
                // isNewCapNhat is raised whenever the set of plotted lines changes.
                isNewCapNhat = true;
                // Scanning from the end, the break means only the last series tagged "linexoa" is
                // removed.
                for ( int i = oxyplot.Model.Series.Count - 1; i >= 0; i-- )
                {
                    if (oxyplot.Model.Series[i].Tag != null && oxyplot.Model.Series[i].Tag.ToString() == "linexoa" )
                    {
                        oxyplot.Model.Series.RemoveAt(i);
                        break;
                    }
                }
                // The loop stops before index 0, so the first axis stays and all unit axes are
                // rebuilt from the checked properties.
                for ( int i = oxyplot.Model.Axes.Count - 1; i > 0; i-- )
                {
                    oxyplot.Model.Axes.RemoveAt(i);
                }

                // dv counts the unit axes added so far and picks each new axis's placement.
                var dv = 0;
                bool isTonTai = false;
                for ( int i = 0; i < listthuoctinh.Count; i++ )
                {


                    if ( listthuoctinh[i].IsChecked == true )
                    {
                        isTonTai = true;
                        bool ktdvTonTai = false;
                        // A later property with the same unit widens the existing axis instead of
                        // adding one. MajorStep then becomes a tenth of the widened axis's range.
                        // E.g. an axis 0..100 and a property 10..200 give Maximum 200 and
                        // MajorStep (200-0)/10 = 20.
                        for ( int j = 0; j < oxyplot.Model.Axes.Count; j++ )
                        {
                            if ( listthuoctinh[i].donvi == oxyplot.Model.Axes[j].Key )
                            {
                                ktdvTonTai = true;
                                if ( listthuoctinh[i].MaxValue > oxyplot.Model.Axes[j].Maximum )
                                {
                                    oxyplot.Model.Axes[j].Maximum = listthuoctinh[i].MaxValue;
                                    oxyplot.Model.Axes[j].MajorStep = (oxyplot.Model.Axes[j].Maximum - oxyplot.Model.Axes[j].Minimum) / 10;
                                }
                                if ( listthuoctinh[i].MinValue < oxyplot.Model.Axes[j].Minimum )
                                {
                                    oxyplot.Model.Axes[j].Minimum = listthuoctinh[i].MinValue;
                                    oxyplot.Model.Axes[j].MajorStep = (oxyplot.Model.Axes[j].Maximum - oxyplot.Model.Axes[j].Minimum) / 10;
                                }

                                break;
                            }
                        }


                        if ( ktdvTonTai == false )
                        {
                            // The first unit goes on the left and the second on the right. Any
                            // further unit gets a hidden right axis, so its line still has an axis
                            // with a matching key. E.g. checked units V, A, V, Hz give V left, A
                            // right, V widened and Hz hidden. If a property's MaxValue equals its
                            // MinValue, MajorStep is 0.
                            if ( dv == 0 )
                            {
                                oxyplot.Model.Axes.Add(new OxyPlot.Axes.LinearAxis()
                                {
                                    Position = OxyPlot.Axes.AxisPosition.Left,
                                    Maximum = listthuoctinh[i].MaxValue,
                                    Minimum = listthuoctinh[i].MinValue,
                                    MajorStep = (listthuoctinh[i].MaxValue - listthuoctinh[i].MinValue) / 10,

                                    AxislineThickness = 2,
                                    AxislineColor = OxyColors.DarkGray,
                                    Title = listthuoctinh[i].donvi,
                                    MinorTickSize = 4,
                                    MajorTickSize = 7,
                                    FontSize = 8,
                                    TicklineColor = OxyColors.DarkGray,
                                    MajorGridlineStyle = LineStyle.Dash,
                                    MajorGridlineThickness = 0.5,
                                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                                    Key = listthuoctinh[i].donvi
                                }) ;

                            }
                            else if ( dv == 1 )
                            {
                                // dv is 1 in this branch, so AxisDistance is (1-1)*36 = 0.
                                oxyplot.Model.Axes.Add(new OxyPlot.Axes.LinearAxis()
                                {
                                    Position = OxyPlot.Axes.AxisPosition.Right,
                                    Maximum = listthuoctinh[i].MaxValue,
                                    Minimum = listthuoctinh[i].MinValue,
                                    MajorStep = (listthuoctinh[i].MaxValue - listthuoctinh[i].MinValue) / 10,

                                    AxislineThickness = 2,
                                    AxislineColor = OxyColors.DarkGray,
                                    Title = listthuoctinh[i].donvi,
                                    MinorTickSize = 4,
                                    MajorTickSize = 7,
                                    FontSize = 8,
                                    TicklineColor = OxyColors.DarkGray,
                                    MajorGridlineStyle = LineStyle.Dash,
                                    MajorGridlineThickness = 0.5,
                                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                                    Key = listthuoctinh[i].donvi,
                                    AxisDistance = (dv - 1)*36
                                });
                            }
                            else
                            {
                                oxyplot.Model.Axes.Add(new OxyPlot.Axes.LinearAxis()
                                {
                                    Position = OxyPlot.Axes.AxisPosition.Right,
                                    Maximum = listthuoctinh[i].MaxValue,
                                    Minimum = listthuoctinh[i].MinValue,
                                    MajorStep = (listthuoctinh[i].MaxValue - listthuoctinh[i].MinValue) / 10,

                                    AxislineThickness = 2,
                                    AxislineColor = OxyColors.DarkGray,
                                    Title = listthuoctinh[i].donvi,
                                    MinorTickSize = 4,
                                    MajorTickSize = 7,
                                    FontSize = 8,
                                    TicklineColor = OxyColors.DarkGray,
                                    MajorGridlineStyle = LineStyle.Dash,
                                    MajorGridlineThickness = 0.5,
                                    MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                                    Key = listthuoctinh[i].donvi,
                                    IsAxisVisible = false
                                });
                            }
                            dv += 1;
                        }
                    }
                }
                // With any property checked, the three default series are taken off the plot so
                // only the property lines show.
                if ( isTonTai )
                {
                    oxyplot.Model.Series.Remove(listInverter);
                    oxyplot.Model.Series.Remove(listloi);
                    oxyplot.Model.Series.Remove(listcanhbao);

                }
                else
                {
                    // The default axis is keyed "kWh" and runs from 0 to the largest Pac with ten
                    // steps; e.g. a peak of 50 gives MajorStep 5. Pac.Value requires every record
                    // to carry a Pac value.
                    oxyplot.Model.Axes.Add(new OxyPlot.Axes.LinearAxis()
                    {
                        Position = OxyPlot.Axes.AxisPosition.Left,
                        Maximum = listdvInverter.Max(p => p.Pac.Value),
                        Minimum = 0,
                        MajorStep = listdvInverter.Max(p => p.Pac.Value) / 10,

                        AxislineThickness = 2,
                        AxislineColor = OxyColors.DarkGray,
                        MinorTickSize = 4,
                        MajorTickSize = 7,
                        FontSize = 8,
                        TicklineColor = OxyColors.DarkGray,
                        MajorGridlineStyle = LineStyle.Dash,
                        MajorGridlineThickness = 0.5,
                        MajorGridlineColor = OxyColor.FromArgb(50, 0, 0, 0),
                        Key = "kWh",
                    }) ;
                    oxyplot.Model.Series.Add(listInverter);
                    oxyplot.Model.Series.Add(listloi);
                    oxyplot.Model.Series.Add(listcanhbao);

                    // Sorts by the text of the checked flag followed by Title, descending.
                    // Clearing ItemsSource first makes the list view drop its old items before it
                    // takes the reordered list.
                    listthuoctinh = listthuoctinh.OrderByDescending(p => p.IsChecked.ToString() + p.Title).ToList();
                    listView.ItemsSource = null;
                    listView.ItemsSource = listthuoctinh;
                }
                // Passing true makes OxyPlot reread the series data before redrawing, so added or
                // removed lines and the new axes appear.
                oxyplot.Model.InvalidatePlot(true);

            }
        }
       
            
        
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var imageInfo = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas surfaceCanvas = surface.Canvas;
            // Nothing is drawn until LoadData has set bitmap. The bitmap is stretched over the
            // whole surface rectangle, and the null paint leaves drawing at its defaults.
            if (bitmap != null)
            {
                surfaceCanvas.DrawBitmap(bitmap, imageInfo.Rect, null);
            }
        }
        /// <summary>
        /// Being async void, its callers cannot await it or observe its exceptions.
        /// </summary>
        private async void LoadData(int inv)
        {
            // Only inverter numbers up to 6 load; a larger number returns with nothing changed.
            if ( inv > 6 ) { return; }
            try
            {
                // The picture for inverter number inv is fetched and kept in bitmap, which the
                // paint handler draws on the next repaint.
                bitmap = GetDataApiService.GetImageStream((ImageBase ?? "https://images.example") + "/shareimage/SolroTor/SolroTor/6%20INVERTER/IN%20"+inv+".png");
                canvas = new SKCanvas(bitmap);
                // Images 1 through 18 are awaited one after another, and the canvas view is
                // invalidated after each so it repaints. An exception anywhere ends the sequence
                // quietly and leaves the last image that was set in place.
                for ( int i = 1; i <= 18; i++ )
                {
                    background.Source = await MakeRequestImageAsync(inv, i);
                    canvasView.InvalidateSurface();
                }


            }
            catch ( Exception )
            {

            }
        }

        	private DataTemplate CreateItemTemplate()
        	{
            		// The factory runs once per created cell, so each row gets its own controls
            		// and its own subscription to the toggle handler.
            		return new DataTemplate(() =>
            		{
                			var grid = new Grid
                			{
                    				Margin = new Thickness(0, 1, 0, 0),
                    				RowSpacing = 2
                			};
                			// A dynamic resource rather than a fixed color, so the background
                			// follows the SemiLight resource and changes when it does.
                			grid.SetDynamicResource(VisualElement.BackgroundColorProperty, "SemiLight");
                			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                			var stack = new StackLayout
                			{
                    				Orientation = StackOrientation.Horizontal,
                    				HorizontalOptions = LayoutOptions.FillAndExpand,
                    				Margin = new Thickness(0, 2, 0, 0)
                			};

                			// Fixed widths of 70 and 100 on the first two labels keep the columns
                			// aligned across rows.
                			var nameLabel = new Label
                			{
                    				WidthRequest = 70,
                    				Margin = new Thickness(10, 0, 0, 0),
                    				VerticalOptions = LayoutOptions.Center,
                    				FontSize = 11,
                    				FontAttributes = FontAttributes.Bold,
                    				TextColor = Color.Black
                			};
                			nameLabel.SetBinding(Label.TextProperty, "NamePro");
                			stack.Children.Add(nameLabel);

                			var titleLabel = new Label
                			{
                    				WidthRequest = 100,
                    				Margin = new Thickness(10, 0, 0, 0),
                    				VerticalOptions = LayoutOptions.Center,
                    				FontSize = 11,
                    				TextColor = Color.Black
                			};
                			titleLabel.SetBinding(Label.TextProperty, "Title");
                			stack.Children.Add(titleLabel);

                			var valueLabel = new Label
                			{
                    				Margin = new Thickness(15, 0, 0, 0),
                    				VerticalOptions = LayoutOptions.Center,
                    				FontSize = 11,
                    				TextColor = Color.Black
                			};
                			valueLabel.SetBinding(Label.TextProperty, "Value");
                			stack.Children.Add(valueLabel);

                			// The stack and the switch are both added without a row or column, so
                			// both sit in cell 0,0; End alignment keeps the switch at the right
                			// edge.
                			grid.Children.Add(stack);

                			var toggle = new Switch
                			{
                    				VerticalOptions = LayoutOptions.Center,
                    				HorizontalOptions = LayoutOptions.End,
                    				Margin = new Thickness(0, 0, 10, 0)
                			};
                			toggle.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
                			toggle.SetBinding(Switch.IsToggledProperty, "IsChecked");
                			// Toggled fires on any change of IsToggled, including changes made by
                			// the IsChecked binding, not only on user taps.
                			toggle.Toggled += HandleSwitchToggledByUser;
                			grid.Children.Add(toggle);

                			return new ViewCell { View = grid };
            		});
        	}
    }
}

/*
 * Holds one device reading as nullable measurement properties and turns it into values a
 * Xamarin.Forms view can bind to: formatted text, colours picked from thresholds and app
 * resources, and fault or status text fetched through GetDataApiService. Setting Pac or Pdc
 * recomputes the percentage in TiLEChuyenDoi whenever both are known. Bang copies another record's
 * readings into this one. GetTong and DemString cache their results in private fields on the first
 * call. GetTong also fills the ISA array, so ISA holds the IS values only after GetTong has run.
 */
using Microcharts;
using Microcharts.Forms;
using SkiaSharp;
using System;
using System.Collections.Generic;
using WpfApplication1.GetDataApi;
using Xamarin.Forms;
namespace WebApi.Entities
{
    #nullable enable
    [Serializable]
    public class DeviceLog
    {
        /// <summary>
        /// Starts the two TenDo and TenCam label pairs with fixed default text, so a view shows
        /// them before anything else assigns them.
        /// </summary>
        public DeviceLog()
        {
            TenDo1 = "Thấp hơn 20%";
            TenCam1 = "Thấp hơn 15%";
            TenDo2 = "Thấp hơn 20%";
            TenCam2 = "Thấp hơn 15%";
        }

        #region Thong tin
        public long Id { get; set; } 
        public string IdProject { get; set; }
        public DateTime? Datetime { get; set; }
        public int? IdDevice { get; set; }
        public double? E_today { get; set; }
   
        public double? E_total { get; set; }
        public double? F { get; set; }
        public int? Fault_code { get; set; }
        public double? Iac { get; set; }
        public double? Idc1 { get; set; }
        public double? Idc2 { get; set; }
        public double? Idc3 { get; set; }
        public double? Idc4 { get; set; }
        public double? Idc5 { get; set; }
        public double? Idc6 { get; set; }
        public double? Idc7 { get; set; }
        public double? Idc8 { get; set; }
        public double? Idc9 { get; set; }
        public double? Idc10 { get; set; }
        public double? Vac1 { get; set; }
        public double? Vac2 { get; set; }
        public double? Vac3 { get; set; }
        public double? Vdc1 { get; set; }
        public double? Vdc2 { get; set; }
        public double? Vdc3 { get; set; }
        public double? Vdc4 { get; set; }
        public double? Vdc5 { get; set; }
        public double? Vdc6 { get; set; }
        public double? Vdc7 { get; set; }
        public double? Vdc8 { get; set; }
        public double? Vdc9 { get; set; }
        public double? Vdc10 { get; set; }

        /// <summary>
        /// Backing field for Pac. Bang reads it directly, and so do CongXuat, GetMaLoi and
        /// GetStatus.
        /// </summary>
        private double? pac;
        public double? Pac
        {
            get
            {
                return pac;
            }

            // A null assignment is ignored and the previous Pac is kept. Otherwise TiLEChuyenDoi
            // is recomputed as Pac / Pdc * 100 when Pdc is also set. For example, Pac 48000 and
            // Pdc 50000 give 96. Pdc 0 gives infinity, because the division is done in double.
            set
            {
                if (value != null)
                {
                    pac = value;
                    if (Pac != null&&Pdc!=null)
                        TiLEChuyenDoi = Pac.Value / Pdc.Value*100;
                }
            }
        }
     
    
    
        public double? Temp { get; set; }
        public double? Idc11 { get; set; }
        public double? Vdc11 { get; set; }
        public double? Idc12 { get; set; }
        public double? Vdc12 { get; set; }
        public double? IS1 { get; set; }
        public double? IS2 { get; set; }
        public double? IS3 { get; set; }
        public double? IS4 { get; set; }
        public double? IS5 { get; set; }
        public double? IS6 { get; set; }
        public double? Iac1 { get; set; }
        public double? Iac2 { get; set; }
        public double? Iac3 { get; set; }
        public double? Cosphi { get; set; }
        public double? Ha { get; set; }
        public double? Ira1 { get; set; }
        public double? Ira2 { get; set; }
        public double? Ta1 { get; set; }
        public double? Ta2 { get; set; }
        public double? Tpv1 { get; set; }
        public double? Tpv2 { get; set; }
        public double? Wind { get; set; }
        public double? Spare1 { get; set; }
        public double? Spare2 { get; set; }
        public int? TypeDevice { get; set; }
        public int? Name_dv { get; set; }
        public int? Status { get; set; }
       

        /// <summary>
        /// Reads or writes any public property by its exact, case-sensitive name through
        /// reflection. If no property has that name, GetProperty returns null and the call throws
        /// NullReferenceException. A write of a value of the wrong type fails inside SetValue.
        /// </summary>
        public object this[string propertyName]
        {
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

        private int? pdc;


        /// <summary>
        /// Stored as int, but the ratio is computed in double because Pac is double. Like Pac, a
        /// null assignment is ignored, and a real value recomputes TiLEChuyenDoi when Pac is known.
        /// </summary>
        public int? Pdc
        {
            get
            {
                return pdc;
            }

            set
            {
                if (value != null)
                {
                    pdc = value;
                    if (Pdc != null && Pac != null)
                        TiLEChuyenDoi = Pac.Value / Pdc.Value*100;
                }
            }
        }

        /// <summary>
        /// Formats pac in kilowatts with one decimal. For example, 48260 becomes "48.3kW". Throws
        /// InvalidOperationException when pac is null. The empty setter only lets two-way bindings
        /// assign without effect.
        /// </summary>
        public string CongXuat
        {
            get { return ((pac / 1000).Value).ToString("F1")+"kW"; }
            set { }
        }
        /// <summary>
        /// E_today with one decimal and "kWh". Throws InvalidOperationException when E_today is
        /// null.
        /// </summary>
        public string E_TodayString
        {
            get { return E_today.Value.ToString("F1")+"kWh"; }
            set { }
        }
        #endregion
        public string SN { get; set; }
        public int? IR { get; set; }
        public int? Qac { get; set; }
        public double? Pf { get; set; }
        public int? Pdc1 { get; set; }
        public int? Pdc2 { get; set; }
        public int? Pdc3 { get; set; }
        public int? Pdc4 { get; set; }
        public int? Pdc5 { get; set; }
        public int? Pdc6 { get; set; }
        public int? Pdc7 { get; set; }
        public int? Pdc8 { get; set; }
        public int? Pdc9 { get; set; }
        public int? Pdc10 { get; set; }
        public int? Pdc11 { get; set; }
        public int? Pdc12 { get; set; }

        public double? IS7 { get; set; }
        public double? IS8 { get; set; }
        public double? IS9 { get; set; }
        public double? IS10 { get; set; }
        public double? IS11 { get; set; }
        public double? IS12 { get; set; }
        public double? IS13 { get; set; }
        public double? IS14 { get; set; }
        public double? IS15 { get; set; }
        public double? IS16 { get; set; }
        public double? IS17 { get; set; }
        public double? IS18 { get; set; }
        public double? IS19 { get; set; }
        public double? IS20 { get; set; }
        public double? IS21 { get; set; }
        public double? IS22 { get; set; }
        public double? IS23 { get; set; }
        public double? IS24 { get; set; }
        public long? NumBlock { get; set; }
        /// <summary>
        /// Conversion percentage, written by the Pac and Pdc setters and not otherwise derived
        /// here.
        /// </summary>
        public double? TiLEChuyenDoi { get; set; }
        public BarChart? BieuDoVdc { get; set; }
        public BarChart? BieuDoPdc { get; set; }
        public BarChart? BieuDoIdc { get; set; }
        public BarChart? BieuDoLechDong { get; set; }
        public BarChart? BieuDoLechDongSangChieu { get; set; }
        public BarChart? BieuDoLechDongTrungBinh { get; set; }
        public BarChart? BieuDoMaxI { get; set; }
        public BarChart? BieuDoMaxV { get; set; }
        public BarChart? BieuDoMaxP { get; set; }
        public BarChart? BieuDoChart { get; set; }
        public BarChart? BieuDoChart2 { get; set; }
        public string? TenDo1 { get; set; }
        public string? TenDo2 { get; set; }
        

        public string? TenCam1 { get; set; }
        public string? TenCam2 { get; set; }
        public string? ThoiGianTruoc { get; set; }
        public Color ColorError { 
            // Checks run in order. A fault code above zero is red, except 65535, which is dark
            // gray. A null or zero code falls through to Status: above zero gives the "Dark"
            // resource, and otherwise "DarkBackgroundBrush". A null Status compares false and
            // takes the last branch. Both resource keys must exist in
            // Application.Current.Resources, or the lookup throws.
            get 
            { if(Fault_code>0 && Fault_code != 65535)
                    return Color.Red;
                else
                if (Fault_code == 65535)
                    return Color.DarkGray;
                
                if (Status > 0)
                    return (Color)Application.Current.Resources["Dark"];
                return (Color)Application.Current.Resources["DarkBackgroundBrush"];
            }
            set
            {
                colorError = value;
            }
        }

        /// <summary>
        /// Background by IR band. Below 200 is red, 200 to 499 uses the "Dark" resource, and 500 or
        /// above is light gray. A null IR fails both comparisons and also gets light gray.
        /// </summary>
        public Color ColorIR
        {
            get
            {
                if (IR < 200)
                    return Color.Red;
                if (IR >= 200 && IR < 500)
                    return (Color)Application.Current.Resources["Dark"];
                  return Color.FromHex("#E2E2E2");
            }
            set
            {
            }
        }
        /// <summary>
        /// Pairs with ColorIR. White text is used on the red and dark bands below 500, and
        /// "TextGray" is used otherwise, including for a null IR.
        /// </summary>
        public Color ColorIRText
        {
            get
            {
                if (IR < 500)
                    return Color.White;
                return (Color)Application.Current.Resources["TextGray"];
            }
            set
            {
            }
        }
        
        
        
        private Color colorError;
        private Color colorSelection;
        /// <summary>
        /// Picks a colour from testxamarin.App.AlistColor by IdDevice modulo 28, so ids wrap
        /// around. For example, id 30 uses index 2. An id that is null, zero or negative gets gray.
        /// </summary>
        public Color ColorSelection { get
            {
                if (IdDevice > 0)
                {
                  
                    return testxamarin.App.AlistColor[IdDevice.Value%28];
                }return Color.Gray;
            } set
            {
                colorSelection = value;
            } }
        /// <summary>
        /// Temperature colour. Below 65 is light gray, 65 up to below 90 uses the "Dark" resource,
        /// and 90 or more is red. A null Temp fails both comparisons and is also red.
        /// </summary>
        public Color ColorTemp
        {
            get
            {
                if (Temp < 65)
                    return Color.FromHex("#E2E2E2");
                if (Temp < 90)
                    return (Color)Application.Current.Resources["Dark"];
                return Color.Red;
            }
            set
            {
                colorTemp = value;
            }
        }

        private Color colorTemp;

        /// <summary>
        /// Copies the readings of dv onto this instance field by field. Properties not listed, such
        /// as SN, IR, Pdc1 to Pdc12, the charts and the labels, keep their current values.
        /// </summary>
        public void Bang(DeviceLog dv)
        {
            this.Id = dv.Id;
            this.IdProject = dv.IdProject;
            this.Datetime = dv.Datetime;
            this.IdDevice = dv.IdDevice;
            this.E_today = dv.E_today;
            this.E_total = dv.E_total;
            
            this.F = dv.F;
            this.Fault_code = dv.Fault_code;
            this.Iac = dv.Iac;
            this.Idc1 = dv.Idc1;
            this.Idc2 = dv.Idc2;
            this.Idc3 = dv.Idc3;
            this.Idc4 = dv.Idc4;
            this.Idc5 = dv.Idc5;
            this.Idc6 = dv.Idc6;
            this.Idc7 = dv.Idc7;
            this.Idc8 = dv.Idc8;
            this.Idc9 = dv.Idc9;
            this.Idc10 = dv.Idc10;
            this.Idc11 = dv.Idc11;
            this.Idc12 = dv.Idc12;
            this.Vac1 = dv.Vac1;
            this.Vac2 = dv.Vac2;
            this.Vac3 = dv.Vac3;
            this.Vdc1 = dv.Vdc1;
            this.Vdc2 = dv.Vdc2;
            this.Vdc3 = dv.Vdc3;
            this.Vdc4 = dv.Vdc4;
            this.Vdc5 = dv.Vdc5;
            this.Vdc6 = dv.Vdc6;
            this.Vdc7 = dv.Vdc7;
            this.Vdc8 = dv.Vdc8;
            this.Vdc9 = dv.Vdc9;
            this.Vdc10 = dv.Vdc10;
            this.Vdc11= dv.Vdc11;
            this.Vdc12 = dv.Vdc12;
            // Pac goes through its setter, so TiLEChuyenDoi is recomputed here against this
            // object's current pdc, and again once pdc is copied below. A null dv.Pac leaves the
            // old Pac in place.
            this.Pac = dv.Pac;
            this.Temp = dv.Temp;

            this.IS1 = dv.IS1;
            this.IS2 = dv.IS2;
            this.IS3 = dv.IS3;
            this.IS4 = dv.IS4;
            this.IS5 = dv.IS5;
            this.IS6 = dv.IS6;
            this.IS7 = dv.IS7;
            this.IS8 = dv.IS8;
            this.IS9 = dv.IS9;
            this.IS10 = dv.IS10;
            this.IS11 = dv.IS11;
            this.IS12 = dv.IS12;
            this.IS13 = dv.IS13;
            this.IS14 = dv.IS14;
            this.IS15 = dv.IS15;
            this.IS16 = dv.IS16;
            this.IS17 = dv.IS17;
            this.IS18 = dv.IS18;
            this.IS19 = dv.IS19;
            this.IS20 = dv.IS20;
            this.IS21 = dv.IS21;
            this.IS22 = dv.IS22;
            this.IS23 = dv.IS23;
            this.IS24 = dv.IS24;
           
            this.Iac1 = dv.Iac1;
            this.Iac2 = dv.Iac2;
            this.Iac3 = dv.Iac3;
            this.Cosphi = dv.Cosphi;
            this.TypeDevice = dv.TypeDevice;
            this.Name_dv = dv.Name_dv;
            this.Status = dv.Status;

            // Written to the backing field, so a null pdc is copied as well. As in the Pdc setter,
            // TiLEChuyenDoi is then recomputed against the copied pdc.
            this.pdc = dv.pdc;
            if (pac != null && pdc != null)
                TiLEChuyenDoi = pac.Value / pdc.Value*100;
        }
        /// <summary>
        /// Text colour matching ColorTemp. Below 65 uses "TextGray", and everything else is white,
        /// including a null Temp.
        /// </summary>
        public Color ColorTempText
        {
            get
            {
                if (Temp < 65)
                    return (Color)Application.Current.Resources["TextGray"];
                return Color.White;
            }
            set
            {
                colorTemp = value;
            }
        }


        /// <summary>
        /// Uses the status description from GetStatus when the lookup returns one. Otherwise it
        /// falls back to "S" plus the raw number, so Status 3 shows "S3".
        /// </summary>
        public string TrangThai
        {
            get
            {
                var temp= GetStatus();
                if (temp != null)
                    return temp.TenLoiTT;
                return "S"+Status.ToString();
            }
            set
            {
            }
        }
        /// <summary>
        /// Temp with one decimal and "°C". Throws InvalidOperationException when Temp is null.
        /// </summary>
        public string TempString
        {
            get 
            {

                return Temp.Value.ToString("F1") + "°C";
            } 
            set
            {
              
            }
        }
        public string DienAp
        {
            get
            {
                // Integer division keeps only the leading digits of TypeDevice. For example,
                // 203061000 / 100000000 is 2, which selects the P1–P3/Q1–Q3 text built from
                // IS5–IS7 and IS11–IS13. Any other type shows phase voltages and frequency. Each
                // branch throws if any value it formats is null.
                if (TypeDevice/100000000==2)
                    return "P1:"+IS5.Value.ToString("F1")+ "||P2:" + IS6.Value.ToString("F1") + "||P3:" + IS7.Value.ToString("F1")+ " || Q1:" + IS11.Value.ToString("F1") + "||Q2:" + IS12.Value.ToString("F1") + "||Q3:" + IS13.Value.ToString("F1");
                return "V1:" + Vac1.Value.ToString("F0") + " ||  V2:" + Vac2.Value.ToString("F0") + " ||  V3:" + Vac3.Value.ToString("F0")+ " ||  F:" + F.Value.ToString("F1");
            }
            set
            {
                TrangThai = value;
            }
        }
        /// <summary>
        /// Uses the fault description from GetMaLoi when the lookup returns one, and otherwise the
        /// raw fault code as text.
        /// </summary>
        public string Loi
        {
            get
            {
                var temp= GetMaLoi();
                if (temp != null)
                    return temp.TenLoiTT;
                return Fault_code.ToString();
            }
            set
            {
            }
        }
        /// <summary>
        /// Looks up the fault record for Fault_code, then stamps it with this reading's power,
        /// device id, serial number and time. Fault_code must be non-null. IdDevice and Datetime
        /// must be non-null whenever the lookup returns a record, or .Value throws.
        /// </summary>
        public BangMaLoi GetMaLoi()
        {
            var temp = GetDataApiService.GetMaLoi(this.Fault_code.Value);
            if (temp != null)
            {
                temp.pac = this.pac;
                temp.IdDevice = this.IdDevice.Value;
                temp.SN = this.SN;
                temp.date = this.Datetime.Value;
            }
            return temp;

        }
        /// <summary>
        /// Same flow as GetMaLoi, keyed by Status instead of Fault_code, with the same non-null
        /// requirements.
        /// </summary>
        public BangMaLoi GetStatus()
        {
            var temp = GetDataApiService.GetStatus(this.Status.Value);
            if (temp != null)
            {
                temp.pac = this.pac;
                temp.IdDevice = this.IdDevice.Value;
                temp.SN = this.SN;
                temp.date = this.Datetime.Value;
            }
            return temp;

        }
        /// <summary>
        /// Cache for GetTong. It stays null until the first call. Later changes to Idc1–Idc12 are
        /// not reflected.
        /// </summary>
        private double? tongstring;
        public double GetTong()
        {
            if (tongstring == null)
            {
               
                // Sums Idc1–Idc12, counting null as 0. For example, Idc1 8.2 and Idc2 7.8 with the
                // rest null give 16.0.
                tongstring = this.Idc1.GetValueOrDefault() + this.Idc2.GetValueOrDefault() + this.Idc3.GetValueOrDefault() + this.Idc4.GetValueOrDefault()
                    + this.Idc5.GetValueOrDefault() + this.Idc6.GetValueOrDefault() + this.Idc7.GetValueOrDefault() + this.Idc8.GetValueOrDefault() + this.Idc9.GetValueOrDefault()
                    + this.Idc10.GetValueOrDefault() + this.Idc11.GetValueOrDefault() + this.Idc12.GetValueOrDefault();
                // Copies IS1–IS24 into ISA in order, index 0 to 23. This happens only on the first
                // GetTong call.
                this.ISA[0] = this.IS1;
                this.ISA[1] = this.IS2;
                this.ISA[2] = this.IS3;
                this.ISA[3] = this.IS4;
                this.ISA[4] = this.IS5;
                this.ISA[5] = this.IS6;
                this.ISA[6] = this.IS7;
                this.ISA[7] = this.IS8;
                this.ISA[8] = this.IS9;
                this.ISA[9] = this.IS10;
                this.ISA[10] = this.IS11;
                this.ISA[11] = this.IS12;
                this.ISA[12] = this.IS13;
                this.ISA[13] = this.IS14;
                this.ISA[14] = this.IS15;
                this.ISA[15] = this.IS16;
                this.ISA[16] = this.IS17;
                this.ISA[17] = this.IS18;
                this.ISA[18] = this.IS19;
                this.ISA[19] = this.IS20;
                this.ISA[20] = this.IS21;
                this.ISA[21] = this.IS22;
                this.ISA[22] = this.IS23;
                this.ISA[23] = this.IS24;
            }
            return tongstring.Value;
        }
        
        private double? MaxValueI;
        /// <summary>
        /// Holds IS1–IS24 for indexed access. It has 24 slots, all null until GetTong fills them.
        /// </summary>
        public double?[] ISA = new double?[24];
        public double GetMaxValue()
        {
            if (MaxValueI == null)
            {
                
                // Each step keeps the larger of the running value, which starts at 0, and the next IS
                // value. A null IS value compares false and leaves the running value unchanged.
                MaxValueI = this.IS1 > 0?this.IS1: 0;
                MaxValueI = this.IS2 > MaxValueI ? this.IS2 : MaxValueI;
                MaxValueI = this.IS3 > MaxValueI ? this.IS3 : MaxValueI;
                MaxValueI = this.IS4 > MaxValueI ? this.IS4 : MaxValueI;
                MaxValueI = this.IS5 > MaxValueI ? this.IS5 : MaxValueI;
                MaxValueI = this.IS6 > MaxValueI ? this.IS6 : MaxValueI;
                MaxValueI = this.IS7 > MaxValueI ? this.IS7 : MaxValueI;
                MaxValueI = this.IS8 > MaxValueI ? this.IS8 : MaxValueI;
                MaxValueI = this.IS9 > MaxValueI ? this.IS9 : MaxValueI;
                MaxValueI = this.IS10 > MaxValueI ? this.IS10 : MaxValueI;
                MaxValueI = this.IS11 > MaxValueI ? this.IS11 : MaxValueI;
                MaxValueI = this.IS12 > MaxValueI ? this.IS12 : MaxValueI;
                MaxValueI = this.IS13 > MaxValueI ? this.IS13 : MaxValueI;
                MaxValueI = this.IS14 > MaxValueI ? this.IS14 : MaxValueI;
                MaxValueI = this.IS15 > MaxValueI ? this.IS15 : MaxValueI;
                MaxValueI = this.IS16 > MaxValueI ? this.IS16 : MaxValueI;
                MaxValueI = this.IS17 > MaxValueI ? this.IS17 : MaxValueI;
                MaxValueI = this.IS18 > MaxValueI ? this.IS18 : MaxValueI;
                MaxValueI = this.IS19 > MaxValueI ? this.IS19 : MaxValueI;
                MaxValueI = this.IS20 > MaxValueI ? this.IS20 : MaxValueI;
                MaxValueI = this.IS21 > MaxValueI ? this.IS21 : MaxValueI;
                MaxValueI = this.IS22 > MaxValueI ? this.IS22 : MaxValueI;
                MaxValueI = this.IS23 > MaxValueI ? this.IS23 : MaxValueI;
                MaxValueI = this.IS24 > MaxValueI ? this.IS24 : MaxValueI;
            }
            return MaxValueI.Value;
        }
       
        /// <summary>
        /// Cache for the counted number of strings. It stays null until DemString first runs.
        /// </summary>
        private int? demstring;
        public int DemString()
        {
            if (demstring == null)
            {
              
                // Counts IS1–IS24 values above zero. A null or zero value adds nothing.
                demstring = 0;
                demstring += this.IS1 > 0 ? 1 : 0;
                demstring += this.IS2 > 0 ? 1 : 0;
                demstring += this.IS3 > 0 ? 1 : 0;
                demstring += this.IS4 > 0 ? 1 : 0;
                demstring += this.IS5 > 0 ? 1 : 0;
                demstring += this.IS6 > 0 ? 1 : 0;
                demstring += this.IS7 > 0 ? 1 : 0;
                demstring += this.IS8 > 0 ? 1 : 0;
                demstring += this.IS9 > 0 ? 1 : 0;
                demstring += this.IS10 > 0 ? 1 : 0;
                demstring += this.IS11 > 0 ? 1 : 0;
                demstring += this.IS12 > 0 ? 1 : 0;
                demstring += this.IS13 > 0 ? 1 : 0;
                demstring += this.IS14 > 0 ? 1 : 0;
                demstring += this.IS15 > 0 ? 1 : 0;
                demstring += this.IS16 > 0 ? 1 : 0;
                demstring += this.IS17 > 0 ? 1 : 0;
                demstring += this.IS18 > 0 ? 1 : 0;
                demstring += this.IS19 > 0 ? 1 : 0;
                demstring += this.IS20 > 0 ? 1 : 0;
                demstring += this.IS21 > 0 ? 1 : 0;
                demstring += this.IS22 > 0 ? 1 : 0;
                demstring += this.IS23 > 0 ? 1 : 0;
                demstring += this.IS24 > 0 ? 1 : 0;
        }
            // Runs on every call, after the cached count. For a TypeDevice above 100000000, the
            // result is overwritten by the product of two digit pairs. For example, 203061000
            // gives (203 % 100) * (20306 % 100) = 3 * 6 = 18.
            if (this.TypeDevice > 100000000)
                demstring = (this.TypeDevice / 1000000 % 100)*(this.TypeDevice / 10000 % 100);

            return demstring.Value;
        }
        public int? StringLoi { get; set; }
        
    }
}

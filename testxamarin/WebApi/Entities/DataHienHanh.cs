/*
 * Carries one live reading for a device: DC currents and voltages per input, string currents,
 * per-input DC power, AC values and status and fault codes. A reflection indexer exposes the
 * properties by name. GetMaLoi and GetStatus look up the matching code entry through
 * GetDataApiService and stamp it with this reading's device, serial and time. GetDeviceLog copies
 * the reading into a DeviceLog. Device is a separate plain record of a device's configuration.
 */
using System;

using WpfApplication1.GetDataApi;
using WebApi.Entities;
using Xamarin.Forms;
using System.Reflection;


namespace WebApi.Entities
{
    public class DataHienHanh
    {
        /// <summary>
        /// These are plain fields, not properties, so the name indexer below cannot reach them.
        /// Nothing in this class assigns them.
        /// </summary>
        public double DongTrungBinh = 0;
        public double DongMax = 0;
        
        /// <summary>
        /// Returns the object itself and ignores assignments, so a binding path can reach the whole
        /// reading through one property.
        /// </summary>
        public DataHienHanh DataGet
        {
            set { }
            get
            {
                return this;
            }
        }
        /// <summary>
        /// Looks up a public instance property by exact, case-sensitive name, for example
        /// this["Pac"]. An unknown name makes GetProperty return null and the call throws
        /// NullReferenceException. A value of the wrong type makes SetValue throw.
        /// </summary>
        public object this[string propertyName]
        {
            get { return this.GetType().GetProperty(propertyName).GetValue(this, null); }
            set { this.GetType().GetProperty(propertyName).SetValue(this, value, null); }
        }

        public Color ColorID { get; set; }
        public long Id { get; set; }
        public long? IdProjectInt { get; set; }

        public String IdProjectString { get; set; }

        public DateTime? Datetime { get; set; }
        public long? Numblock { get; set; }

        public int? Status { get; set; }
        public int? Fault_Code { get; set; }
        public int? Name_dv { get; set; }
        /// <summary>
        /// The remainder after dividing Name_dv by 1000, for example 250100 → 100. A null Name_dv
        /// also gives 100, and a negative Name_dv gives a negative remainder.
        /// </summary>
        public int CongSuatIn
        {
            get {
                if (Name_dv.HasValue)
                {
                    return Name_dv.Value % 1000;
                }
                return 100;
            }
        }

        public string SN { get; set; }
        public int? LoiMoRong { get; set; }
        public int? IdDevice { get; set; }

        public double? F { get; set; }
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
        public double? Idc11 { get; set; }
        public double? Idc12 { get; set; }
        public double? Vdc12 { get; set; }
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
        public double? Vdc11 { get; set; }
        public double? Iac { get; set; }
        public double? Vac1 { get; set; }
        public double? Vac2 { get; set; }
        public double? Vac3 { get; set; }
        public double? Temp { get; set; }
        public double? Cosphi { get; set; }
        public double? Pac { get; set; }
        public double? Pdc { get; set; }
        public double? Pdc12 { get; set; }

        public double? Pdc11 { get; set; }

        public double? Pdc10 { get; set; }

        public double? Pdc9 { get; set; }

        public double? Pdc8 { get; set; }

        public double? Pdc7 { get; set; }

        public double? Pdc6 { get; set; }

        public double? Pdc5 { get; set; }

        public double? Pdc4 { get; set; }

        public double? Pdc3 { get; set; }

        public double? Pdc2 { get; set; }

        public double? Pdc1 { get; set; }

        public double? IS24 { get; set; }

        public double? IS23 { get; set; }

        public double? IS22 { get; set; }

        public double? IS21 { get; set; }

        public double? IS20 { get; set; }

        public double? IS19 { get; set; }

        public double? IS18 { get; set; }

        public double? IS17 { get; set; }

        public double? IS16 { get; set; }

        public double? IS15 { get; set; }

        public double? IS14 { get; set; }

        public double? IS13 { get; set; }

        public double? IS12 { get; set; }

        public double? IS11 { get; set; }

        public double? IS10 { get; set; }

        public double? IS9 { get; set; }

        public double? IS8 { get; set; }

        public double? IS7 { get; set; }

        public double? IS6 { get; set; }

        public double? IS5 { get; set; }

        public double? IS4 { get; set; }

        public double? IS3 { get; set; }

        public double? IS2 { get; set; }

        public double? IS1 { get; set; }

        public int SoString { get; set; }
        public string TenDuAn { get; set; }


      /// <summary>
      /// Requires Fault_Code to have a value before the lookup. IdDevice and Datetime must also
      /// have values whenever an entry is found, or .Value throws. A null lookup result is returned
      /// unchanged.
      /// </summary>
      public BangMaLoi GetMaLoi()
        {
            BangMaLoi bml = GetDataApiService.GetMaLoi(Fault_Code.Value);
            if(bml!=null)
            {
                bml.IdDevice = IdDevice.Value;
                bml.SN = SN;
                bml.date = Datetime.Value;
            }
            return bml;
        }
        /// <summary>
        /// Same steps as GetMaLoi, keyed on Status, which therefore must not be null.
        /// </summary>
        public BangMaLoi GetStatus()
        {
            BangMaLoi bml = GetDataApiService.GetStatus(Status.Value);
            if (bml != null)
            {
                bml.IdDevice = IdDevice.Value;
                bml.SN = SN;
                bml.date = Datetime.Value;
            }
            return bml;
        }

        /// <summary>
        /// Copies the identity, DC, AC, temperature, cosphi, Pac and string-current values. Id,
        /// IdProjectInt, Name_dv, LoiMoRong, SoString, TenDuAn, Pdc and Pdc1–Pdc12 are not copied.
        /// </summary>
        public DeviceLog GetDeviceLog()
        {
            return new DeviceLog { IdProject = IdProjectString, SN = SN, Datetime = Datetime, NumBlock = Numblock, Status=Status, Fault_code = Fault_Code, IdDevice = IdDevice, F = F,
                Idc1 = Idc1, Idc2 = Idc2, Idc3 = Idc3, Idc4 = Idc4, Idc5 = Idc5, Idc6 = Idc6, Idc7 = Idc7, Idc8 = Idc8, Idc9 = Idc9, Idc10 = Idc10, Idc11 = Idc11, Idc12 = Idc12,
                Vdc12 = Vdc12, Vdc1 = Vdc1, Vdc2 = Vdc2, Vdc3 = Vdc3, Vdc4 = Vdc4, Vdc5 = Vdc5, Vdc6 = Vdc6, Vdc7 = Vdc7, Vdc8 = Vdc8, Vdc9 = Vdc9, Vdc10 = Vdc10, Vdc11 = Vdc11,
                Iac=Iac, Vac1=Vac1, Vac2=Vac2, Vac3=Vac3, Temp=Temp, Cosphi=Cosphi, Pac=Pac,
                IS24 = IS24,  IS23 = IS23,  IS22 = IS22,  IS21 = IS21,  IS20 = IS20,  IS19 = IS19,  IS18 = IS18,  IS17 = IS17,  IS16 = IS16,  IS15 = IS15,  IS14 = IS14,  IS13 = IS13,  IS12 = IS12,  IS11 = IS11,  IS10 = IS10,  IS9 = IS9,  IS8 = IS8,  IS7 = IS7,  IS6 = IS6,  IS5 = IS5,  IS4 = IS4,  IS3 = IS3,  IS2 = IS2,  IS1 = IS1
            };
        }

    }

    /// <summary>
    /// Holds a device's configuration record: project link, manufacturer and model, local access
    /// settings, and string and MPPT counts.
    /// </summary>
    public class Device
    {
        public int Id { get; set; }
        public int? IdLocal { get; set; }
        public int? IdProject { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? IsActive { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }
        public int? Type { get; set; }
        public string Model { get; set; }
        public string PassLocal { get; set; }
        public string UserLocal { get; set; }
        public string AddressLocal1 { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }
        public int? NumString { get; set; }
        public int? NumMPPT { get; set; }
        public string SN { get; set; }
        public int? PowerType { get; set; }
        public int? Status { get; set; }
        public string StatusCode { get; set; }
        public string DescriptionCode { get; set; }
    }
}

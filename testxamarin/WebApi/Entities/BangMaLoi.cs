/*
 * Represents a fault or status code entry shaped for list display. Its display properties read
 * from attached objects when they are set and fall back to backing fields otherwise. SN and
 * Datetime come from the attached DataHienHanh reading, and TenDuAn comes from the attached
 * project. The tanso count drives a text label and a bar width. TenDuAn prefixes the project name
 * with warning marks chosen from pac, MaLoiTT and Type.
 */
using System;

using Xamarin.Forms;
using Newtonsoft.Json;
using WpfApplication1.GetDataApi;
using WebApi.Entities;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;


namespace WebApi.Entities
{
    public class BangMaLoi
    {
        /// <summary>
        /// When non-null, this overrides the SN and Datetime backing fields. Datetime then requires
        /// data.Datetime to have a value, or .Value throws.
        /// </summary>
        public DataHienHanh data;
        public ProjectSanLuongModel project;
        public int ID { get; set; }
        public int? Type { get; set; }
        public int? LoaiInverter { get; set; }
        public int? MaLoiTT { get; set; }
        public String TenLoiTT { get; set; }
        public string MoTa { get; set; }
        public string HinhAnh { get; set; }
        public int? LoaiLoi { get; set; }
        /// <summary>
        /// This is the frequency count behind TanSo and WidthTanSo. Both setters discard their
        /// input, so they change only through this field.
        /// </summary>
        public int? tanso;
        public Color ColorError { get; set; }
        public int WidthTanSo
        {
            get
            {
                // A null or non-positive tanso gives width 0; otherwise each count adds 5, for
                // example 12 → 60.
                if (tanso > 0)
                {
                    return tanso.Value * 5;
                }
                return 0;
            }
            set
            {

            }
        }
        public String TanSo
        {
            get
            {
                if (!tanso.HasValue)
                {
                    return "";
                }
                return "Tần suất :" + tanso.ToString();
            }
            set
            {
            }
        }
        private string sn;
        public string SN
        {
            get
            {
                if (data != null)
                {
                    return data.SN;
                }
                return sn;
            }
            set
            {
                sn = value;
            }
        }
        public int IdDevice { get; set; }
        /// <summary>
        /// GetMaLoi and GetStatus fill this field from the reading, but the Datetime getter does
        /// not consult it.
        /// </summary>
        public DateTime date;
        private string datetime;
        public string Datetime
        {
            get
            {
                if (data != null)
                {
                    return data.Datetime.Value.ToString("yyyy/MM/dd HH:mm:ss");
                }
                return datetime;
            }
            set
            {
                datetime = value;
            }
        }
        public double? pac;
        private string tenduan;
        public string TenDuAn
        {
            get
            {
                // One mark is the default, and three marks mean pac is present and exactly 0. The
                // later check clears the mark entirely for MaLoiTT 65535 or 11111111 or Type 1,
                // even when pac is 0.
                string strWarn = "⛔ | ";
                if (pac.HasValue && pac == 0)
                {
                    strWarn = "⛔⛔⛔ | ";
                }
                if (MaLoiTT == 65535 || Type == 1 || MaLoiTT == 11111111)
                {
                    strWarn = "";
                }
                // The mark is prepended whether the name comes from project or from the tenduan
                // field, which may be null and then yields just the mark.
                if (project != null)
                {
                    return strWarn + project.TenDuAn;
                }
                return strWarn + tenduan;
            }
            set
            {
                tenduan = value;
            }
        }
    }

}

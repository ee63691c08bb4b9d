/*
 * Models one scheduled output-curtailment entry and derives its display text and color from raw
 * fields. MaxP is divided by 1000 and shown with a kW suffix. typeGiam chooses between showing
 * that kW figure and a reduction percentage. A null status marks a project-wide entry and any
 * other value an inverter number; that choice decides whether percentages are measured against the
 * linked Project's CongXuatInverter or against PhanTram. State labels and colors read DateTime.Now
 * on every get, so the same entry changes as time passes. LichCatGiamInputModel carries the values
 * used to create an entry.
 */
using System;
using System.Net.Http;
using System.Resources;
using testxamarin.Resx;
using Xamarin.Forms;

namespace WpfApplication1.GetDataApi
{
    public class LichCatGiam
    {
        public long Id { get; set; }
        public string IdProject { get; set; }
        public int? IdUser { get; set; }
        public DateTime? ThoiGianBatDau { get; set; }
        public DateTime? ThoiGianKetThuc { get; set; }
        public int? CreatedBy { get; set; }
        public double? PhanTram { get; set; }
        public double? MaxP { get; set; }
        public int? status { get; set; }

        public Project project { get; set; }
        /// <summary>
        /// Zero shows MaxP as kW; any other value shows a percentage, which needs project to be
        /// set.
        /// </summary>
        public int typeGiam;

        public string MaxPString { get
            {
                if (typeGiam == 0)
                {
                    // MaxP must be non-null here; for example, 50000 becomes 50 and is shown as
                    // "50kW".
                    double res = (double)(this.MaxP / 1000);
                    return res.ToString("N0") + "kW";
                }
                else
                {
                    double max = (double)project.CongXuatInverter;
                    double? m = this.MaxP / 1000;
                    // If MaxP is null, m is null and the comparison is false, so the result is
                    // "0%".
                    if (max > m)
                    {
                        // For example, a capacity of 100 and a MaxP of 60000 give (100 - 60) * 100
                        // / 100, shown as "40.0%".
                        double giam = (double)(project.CongXuatInverter - (this.MaxP / 1000));
                        double phantram = 100 * giam / (double)project.CongXuatInverter;
                        return phantram.ToString("N1") + "%";
                    }
                    else
                        return "0%";
                }
            }
            // Assigned values are discarded because the text is always recomputed from the other
            // fields.
            set { }
        }
        public string LoaiTietGiam { get
            {
                // A non-null status is appended as an inverter number; for example, 3 gives "...|
                // Inverter 3".
                if (this.status == null)
                    return AppResources.giamtheoduan;
                else
                    return AppResources.giamtheoinverter + "| Inverter " + status.ToString();
            }
            set { } }
        public string TitleGiam { get
            {
                if (this.typeGiam == 0)
                    return AppResources.maxcongsuatkw;
                else
                    return AppResources.phantramcatgiam;
            }
            set { } }
        public string PhanTramString { get
            {
                if (this.status == null)
                {
                    // Project-wide entries use the same capacity-based formula as MaxPString,
                    // whatever typeGiam is.
                    if ((double)project.CongXuatInverter > this.MaxP / 1000)
                    {
                        double giam = (double)(project.CongXuatInverter - (this.MaxP / 1000));
                        double phantram = 100 * giam / (double)project.CongXuatInverter;
                        return phantram.ToString("N1") + "%";
                    }
                    else
                        return "0%";
                }
                else
                {
                    // Inverter entries compare PhanTram with MaxP directly, without dividing by
                    // 1000. For example, 80 and 60 give (80 - 60) * 100 / 80, shown as "25.0%". A
                    // null on either side gives "0%".
                    if (this.PhanTram > this.MaxP)
                    {
                        double giam = (double)(this.PhanTram - this.MaxP);
                        double phantram = 100 * giam / (double)this.PhanTram;
                        return phantram.ToString("N1") + "%";
                    }
                    else
                        return "0%";
                }
            }
            set { }
        }
        public string SoHString { get
            {
                // Both times must be set. For example, 08:00 to 11:30 gives "3.5h", and an end
                // before the start gives a negative figure.
                double result = (this.ThoiGianKetThuc - this.ThoiGianBatDau).Value.TotalHours;
                return result.ToString("N1")+"h";
            }
            set { }
        }

        public string Ngay { get
            {
                return this.ThoiGianBatDau.Value.ToString("yyyy-MM-dd");
            }
            set { }
        }
        public string TuDen {
            get
            {
                // Only clock times are shown, so a window crossing midnight shows an end earlier
                // than its start.
                return this.ThoiGianBatDau.Value.ToString("HH:mm") + " ➞ "+this.ThoiGianKetThuc.Value.ToString("HH:mm");
            }
            set { }
        }
        public Color ColorText { 
            get {
                // The window is running only strictly between start and end and done only strictly
                // after end. Any other moment, including the exact end instant or a null time,
                // falls through to not yet run.
                if (DateTime.Now > this.ThoiGianBatDau && DateTime.Now < this.ThoiGianKetThuc)
                    return Xamarin.Forms.Color.Orange;
                if (DateTime.Now > this.ThoiGianKetThuc)
                    return Xamarin.Forms.Color.Gray;
                return Xamarin.Forms.Color.DarkCyan; } 
            set { } }
        public string TrangThai { 
            get
            {
                // These are the same tests as in ColorText, so the label and the color always
                // agree.
                if (DateTime.Now > this.ThoiGianBatDau && DateTime.Now < this.ThoiGianKetThuc)
                    return AppResources.dangchay;
                if (DateTime.Now > this.ThoiGianKetThuc)
                    return AppResources.dachay;
                return AppResources.chuachay;
            } 
            set { } }

        

    }
    public class LichCatGiamInputModel
    {
        public string IdProject { get; set; }
        public DateTime? ThoiGianBatDau { get; set; }
        public DateTime? ThoiGianKetThuc { get; set; }
        public int MaxP { get; set; }
        public int? PhanTram { get; set; }
        public int? status { get; set; }
        /// <summary>
        /// The inverter argument is stored in status, and null there marks a project-wide entry.
        /// </summary>
        public LichCatGiamInputModel(string project,DateTime bd, DateTime kt, int pmax, int phantram, int? inverter)
        {
            this.IdProject = project;
            this.ThoiGianBatDau = bd;
            this.ThoiGianKetThuc = kt;
            this.MaxP = pmax;
            this.PhanTram = phantram;
            this.status = inverter;

        }
        public LichCatGiamInputModel()
        {
        }
    }
    public class Project
    {
        public int Id { get; set; }
        public int? IdUsers { get; set; }
        public string TenDuAn { get; set; }
        public string ViTri { get; set; }
        public double? CongXuatPin { get; set; }
        public double? CongXuatInverter { get; set; }
        public string ThanhPho { get; set; }
        public string Quan { get; set; }
        public string Huyen { get; set; }
        public string PassCSKH { get; set; }
        public string UserCSKH { get; set; }
        public string MaEVN { get; set; }
        public string STKNganHang { get; set; }
        public string TenNganHang { get; set; }
        public string IdProjectString { get; set; }
        public DateTime? UpdateTime { get; set; }
        public long? Numblock { get; set; }
        public int? SoInLoi { get; set; }
        public int? SoInThayStatus { get; set; }
        public string LinkEvn { get; set; }

        /// <summary>
        /// Returns the project name as the text form, which is null when TenDuAn is unset.
        /// </summary>
        public override string ToString()
        {
            return TenDuAn;
        }
    }
}

/*
 * Holds one solar project's figures and 32 numbered slot groups, and recomputes display text and
 * Xamarin.Forms colours from them on every read. No computed getter caches anything, and no setter
 * of a computed property changes what its getter returns. The only state that matters is the
 * stored inputs: SanLuong, CongXuatPin, BucXaH, SoInLoi, Fault_code, Temp and the colorN slots.
 * Several getters read CongXuatPin.Value or SoInLoi.Value, so those must be assigned before a view
 * reads the derived text. The colour getters look up keys in Application.Current.Resources, which
 * needs a running app whose resources hold those keys as Color values. A string indexer at the end
 * reaches any public property by name through reflection.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data;
using Xamarin.Forms;

namespace WpfApplication1.GetDataApi
{
    /// <summary>
    /// A mutable set of auto-properties plus computed getters. Both constructors set BucXaH to 4,
    /// so the hour ratios below start with a non-zero divisor.
    /// </summary>
    public class ProjectSanLuongModel
    {
        public int? IdProject { get; set; }

        public int? IdUsers { get; set; }
        public string TenDuAn { get; set; }

        public string ViTri { get; set; }
        /// <summary>
        /// Divisor for SoHNang, PercentString and Percent. A null value makes their .Value reads
        /// throw InvalidOperationException. A value of 0 gives infinity or NaN in the double
        /// results instead of an exception.
        /// </summary>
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
        public string SN { get; set; }

        /// <summary>
        /// Filled by the two-argument constructor and kept separate from the nullable IdProject,
        /// which neither constructor touches.
        /// </summary>
        public string IdProjectString { get; set; }
        /// <summary>
        /// Read only by ColorError, where codes 1 to 4 each pick a fixed colour.
        /// </summary>
        public int? Fault_code { get; set; }

        /// <summary>
        /// A plain double that reads 0 when unset. It is multiplied by SoInLoi for DoanhThu and
        /// divided by CongXuatPin for the hour figures.
        /// </summary>
        public double SanLuong { get; set; }
        /// <summary>
        /// The target that SoHNang, PercentString and Percent divide by or compare with. Setting it
        /// to 0 would make those ratios infinite or NaN.
        /// </summary>
        public double BucXaH { get; set; }

        public long? Numblock { get; set; }
        /// <summary>
        /// Multiplier in DoanhThu. Its .Value read throws while it is null, so it must be assigned
        /// before DoanhThu is shown.
        /// </summary>
        public int? SoInLoi { get; set; }

        public int? DemLoi { get; set; }

        public int? IdDevice { get; set; }
        public int? SoInThayStatus { get; set; }
        /// <summary>
        /// Only BucXaH gets a value here. SanLuong reads 0 and every nullable member stays null
        /// until a caller assigns it.
        /// </summary>
        public ProjectSanLuongModel()
        {
            BucXaH = 4;
        }
        /// <summary>
        /// Neither constructor creates this list or listIdDevice, so both are null until assigned.
        /// </summary>
        public List<string> listSN { get; set; }
        public List<int> listIdDevice { get; set; }
        public string LinkEvn { get; set; }
        /// <summary>
        /// Sets the string id and the output only. CongXuatPin and SoInLoi stay null, so the
        /// getters that read them need those assigned before display.
        /// </summary>
        public ProjectSanLuongModel(string idproject, double dSanluong)
        {
            IdProjectString = idproject;
            SanLuong = dSanluong;
            BucXaH = 4;

            // IN1 to IN14 are assigned explicitly and the rest keep the bool default, so all 32
            // flags start false under either constructor.
            IN1 = false;
            IN2 = false;
            IN3 = false;
            IN4 = false;
            IN5 = false;
            IN6 = false;
            IN7 = false;
            IN8 = false;
            IN9 = false;
            IN10 = false;
            IN11 = false;
            IN12 = false;
            IN13 = false;
            IN14 = false;
        }
        public string ThoiGianTruoc { get; set; }
        /// <summary>
        /// Multiplies SanLuong by SoInLoi, truncates toward zero with the int cast, then formats
        /// with current-culture group separators plus a space and the currency sign. For example,
        /// 1234.7 × 3 = 3704.1 becomes 3704 and shows as "3,704 đ" under an English culture. The
        /// product must fit in an int.
        /// </summary>
        public string DoanhThu { get { return $"{(int)(SanLuong * SoInLoi.Value):N0} đ"; } set { } }


        /// <summary>
        /// Shows output per unit of panel capacity against BucXaH, each with one decimal. SanLuong
        /// 380 with CongXuatPin 100 gives "3.8h/4.0h". The decimal separator follows the current
        /// culture.
        /// </summary>
        public string SoHNang
        {
            get
            {
                return $"{SanLuong / CongXuatPin.Value:N1}h/{BucXaH:N1}h";
            }
            set { DoanhThu = value; }
        }
        /// <summary>
        /// N0 rounds to a whole number and adds group separators, with no space before the unit.
        /// For example, 1234.6 gives "1,235kWp".
        /// </summary>
        public string CongXuatPinString
        {
            get
            {
                return $"{CongXuatPin.Value:N0}kWp";
            }
            set
            {
            }
        }
        /// <summary>
        /// Uses the same N0 rounding on SanLuong. For example, 12345.4 gives "12,345kWh".
        /// </summary>
        public string SanLuongString
        {
            get
            {
                return $"{SanLuong:N0}kWh";
            }
            set
            {
            }
        }
        /// <summary>
        /// Simplifies to 100 × (SanLuong / CongXuatPin) / BucXaH, the share of the target reached.
        /// For example, 3.8h against 4h gives 100 × (1 − 0.05) = "95%". There is no clamp, so 5h
        /// against 4h reads "125%". F0 rounds without group separators.
        /// </summary>
        public string PercentString
        {
            get
            {
                return $"{100.0 * (1.0 - (BucXaH - SanLuong / CongXuatPin.Value) / BucXaH):F0}%";
            }
            set
            {
            }
        }



        /// <summary>
        /// Returns the shortfall from BucXaH on a 0 to 50 scale, not a percentage. At or above the
        /// target it returns 0. Otherwise it returns 50 × (BucXaH − hours) / BucXaH, truncated. For
        /// example, 3.8h of 4h gives 50 × 0.2 / 4 = 2.5, truncated to 2, and zero output gives 50.
        /// Below the target it equals 50 × (1 − PercentString / 100), so the two move in opposite
        /// directions.
        /// </summary>
        public double Percent
        {
            get
            {
                // The test divides by the nullable CongXuatPin directly. A null capacity makes the
                // comparison false, so control reaches the .Value read below, which throws.
                if (SanLuong / (CongXuatPin) >= BucXaH)
                {
                    return 0;
                }
                else
                {
                    // Sets the top of the scale, so changing co rescales every returned value
                    // linearly.
                    double co = 50;
                    return ((int)(co * (BucXaH - SanLuong / CongXuatPin.Value) / BucXaH));
                }
            }
            set
            {
            }
        }

        Color colorError;
        /// <summary>
        /// The comparisons on the nullable Fault_code are lifted, so null matches none of them.
        /// Null and any code outside 1 to 4 take the resource fallback at the end.
        /// </summary>
        public Color ColorError
        {
            get
            {

                if (Fault_code == 1)
                {
                    return Color.Red;
                }
                else if (Fault_code == 2)
                {
                    return Color.LightGray;
                }
                else if (Fault_code == 3)
                {
                    // The resource is cast straight to Color. A missing key throws
                    // KeyNotFoundException from the resource dictionary, and a value of another
                    // type throws InvalidCastException; the same holds for the fallback lookup
                    // below.
                    return (Color)Application.Current.Resources["Dark"];
                }
                else if (Fault_code == 4)
                {
                    return Color.Gray;
                }
                return (Color)Application.Current.Resources["DarkBackgroundBrush"];
            }
            set { colorError = value; }
        }
        /// <summary>
        /// Drives TempString, ColorTempText and ColorTemp. Both colour getters share the 65
        /// threshold, so the gray text only ever appears on the light #E2E2E2 background.
        /// </summary>
        public double Temp { get; set; }
        /// <summary>
        /// One decimal plus a degree sign, using the current culture's decimal separator. For
        /// example, 42.36 gives "42.4°C".
        /// </summary>
        public string TempString
        {
            get
            {
                return $"{Temp:F1}°C";
            }
            set
            {
            }
        }
        Color colorTemp;
        /// <summary>
        /// Returns the TextGray resource below 65 and white from 65 up. NaN also gets white,
        /// because every comparison with NaN is false.
        /// </summary>
        public Color ColorTempText
        {
            get
            {
                if (Temp < 65)
                {
                    return (Color)Application.Current.Resources["TextGray"];
                }
                else
                {
                    return Color.White;
                }
            }
            set { colorTemp = value; }
        }
        /// <summary>
        /// Uses three bands: below 65 a fixed light gray, 65 up to but not including 90 the Dark
        /// resource, and 90 or more red. For example, 72 gives the Dark background with white text
        /// from ColorTempText. NaN fails both tests and falls through to red.
        /// </summary>
        public Color ColorTemp
        {
            get
            {

                if (Temp < 65)
                {
                    return Color.FromHex("#E2E2E2");
                }
                else if (Temp < 90)
                {
                    return (Color)Application.Current.Resources["Dark"];
                }
                else
                {
                    return Color.Red;
                }
            }
            set { colorTemp = value; }
        }

        /// <summary>
        /// F, id, CX, TextF, IN, Pac and color each form a group of 32 numbered slots. Only colorN
        /// feeds derived getters (ColorFN and ColorTextInN). The others are plain storage,
        /// reachable through the string indexer by a composed name such as "CX" + 7.
        /// </summary>
        public bool F1 { get; set; }
        public bool F2 { get; set; }
        public bool F3 { get; set; }
        public bool F4 { get; set; }
        public bool F5 { get; set; }

        public bool F6 { get; set; }
        public bool F7 { get; set; }
        public bool F8 { get; set; }
        public bool F9 { get; set; }
        public bool F10 { get; set; }

        public bool F11 { get; set; }
        public bool F12 { get; set; }
        public bool F13 { get; set; }
        public bool F14 { get; set; }
        public bool F15 { get; set; }
        public bool F16 { get; set; }
        public bool F17 { get; set; }
        public bool F18 { get; set; }
        public bool F19 { get; set; }
        public bool F20 { get; set; }


        public bool F21 { get; set; }
        public bool F22 { get; set; }
        public bool F23 { get; set; }
        public bool F24 { get; set; }
        public bool F25 { get; set; }

        public bool F26 { get; set; }
        public bool F27 { get; set; }
        public bool F28 { get; set; }
        public bool F29 { get; set; }
        public bool F30 { get; set; }

        public bool F31 { get; set; }
        public bool F32 { get; set; }

        /// <summary>
        /// Plain ints, so an unassigned slot reads 0 and cannot be told apart from a stored 0.
        /// </summary>
        public int id1 { get; set; }
        public int id2 { get; set; }
        public int id3 { get; set; }
        public int id4 { get; set; }
        public int id5 { get; set; }
        public int id6 { get; set; }
        public int id7 { get; set; }
        public int id8 { get; set; }
        public int id9 { get; set; }
        public int id10 { get; set; }

        public int id11 { get; set; }
        public int id12 { get; set; }
        public int id13 { get; set; }
        public int id14 { get; set; }
        public int id15 { get; set; }
        public int id16 { get; set; }
        public int id17 { get; set; }
        public int id18 { get; set; }
        public int id19 { get; set; }
        public int id20 { get; set; }


        public int id21 { get; set; }
        public int id22 { get; set; }
        public int id23 { get; set; }
        public int id24 { get; set; }
        public int id25 { get; set; }

        public int id26 { get; set; }
        public int id27 { get; set; }
        public int id28 { get; set; }
        public int id29 { get; set; }
        public int id30 { get; set; }

        public int id31 { get; set; }
        public int id32 { get; set; }

        /// <summary>
        /// Ints, so a fractional value cannot be stored here, unlike the double Pac group.
        /// </summary>
        public int CX1 { get; set; }
        public int CX2 { get; set; }
        public int CX3 { get; set; }
        public int CX4 { get; set; }
        public int CX5 { get; set; }

        public int CX6 { get; set; }
        public int CX7 { get; set; }
        public int CX8 { get; set; }
        public int CX9 { get; set; }
        public int CX10 { get; set; }

        public int CX11 { get; set; }
        public int CX12 { get; set; }
        public int CX13 { get; set; }
        public int CX14 { get; set; }
        public int CX15 { get; set; }
        public int CX16 { get; set; }
        public int CX17 { get; set; }
        public int CX18 { get; set; }
        public int CX19 { get; set; }
        public int CX20 { get; set; }


        public int CX21 { get; set; }
        public int CX22 { get; set; }
        public int CX23 { get; set; }
        public int CX24 { get; set; }
        public int CX25 { get; set; }

        public int CX26 { get; set; }
        public int CX27 { get; set; }
        public int CX28 { get; set; }
        public int CX29 { get; set; }
        public int CX30 { get; set; }

        public int CX31 { get; set; }
        public int CX32 { get; set; }

        /// <summary>
        /// Strings that stay null until assigned, since neither constructor sets them.
        /// </summary>
        public string TextF1 { get; set; }
        public string TextF2 { get; set; }
        public string TextF3 { get; set; }
        public string TextF4 { get; set; }
        public string TextF5 { get; set; }

        public string TextF6 { get; set; }
        public string TextF7 { get; set; }
        public string TextF8 { get; set; }
        public string TextF9 { get; set; }
        public string TextF10 { get; set; }

        public string TextF11 { get; set; }
        public string TextF12 { get; set; }
        public string TextF13 { get; set; }
        public string TextF14 { get; set; }
        public string TextF15 { get; set; }
        public string TextF16 { get; set; }
        public string TextF17 { get; set; }
        public string TextF18 { get; set; }
        public string TextF19 { get; set; }
        public string TextF20 { get; set; }

        public string TextF21 { get; set; }
        public string TextF22 { get; set; }
        public string TextF23 { get; set; }
        public string TextF24 { get; set; }
        public string TextF25 { get; set; }
        public string TextF26 { get; set; }
        public string TextF27 { get; set; }
        public string TextF28 { get; set; }
        public string TextF29 { get; set; }
        public string TextF30 { get; set; }

        public string TextF31 { get; set; }
        public string TextF32 { get; set; }


        /// <summary>
        /// Returns colorN made fully opaque with the same RGB: MultiplyAlpha scales A by 1 / A. For
        /// example, A 0.4 gives a factor of 2.5 and an alpha of about 1.0. A slot left at the
        /// default Color struct has A 0 and yields white. The A &gt; 0 test also keeps 1 / A from
        /// running on zero.
        /// </summary>
        public Color ColorF1
        {
            get { if (color1.A > 0) { return color1.MultiplyAlpha(1 / color1.A); } else { return Color.White; } }
            set { }
        }

        /// <summary>
        /// Same rule as ColorF1, applied to color2. Each later ColorFN reads only its own colorN.
        /// </summary>
        public Color ColorF2
        {
            get { if (color2.A > 0) { return color2.MultiplyAlpha(1 / color2.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF3
        {
            get { if (color3.A > 0) { return color3.MultiplyAlpha(1 / color3.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF4
        {
            get { if (color4.A > 0) { return color4.MultiplyAlpha(1 / color4.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF5
        {
            get { if (color5.A > 0) { return color5.MultiplyAlpha(1 / color5.A); } else { return Color.White; } }
            set { }
        }

        public Color ColorF6
        {
            get { if (color6.A > 0) { return color6.MultiplyAlpha(1 / color6.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF7
        {
            get { if (color7.A > 0) { return color7.MultiplyAlpha(1 / color7.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF8
        {
            get { if (color8.A > 0) { return color8.MultiplyAlpha(1 / color8.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF9
        {
            get { if (color9.A > 0) { return color9.MultiplyAlpha(1 / color9.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF10
        {
            get { if (color10.A > 0) { return color10.MultiplyAlpha(1 / color10.A); } else { return Color.White; } }
            set { }
        }

        public Color ColorF11
        {
            get { if (color11.A > 0) { return color11.MultiplyAlpha(1 / color11.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF12
        {
            get { if (color12.A > 0) { return color12.MultiplyAlpha(1 / color12.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF13
        {
            get { if (color13.A > 0) { return color13.MultiplyAlpha(1 / color13.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF14
        {
            get { if (color14.A > 0) { return color14.MultiplyAlpha(1 / color14.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF15
        {
            get { if (color15.A > 0) { return color15.MultiplyAlpha(1 / color15.A); } else { return Color.White; } }
            set { }
        }

        public Color ColorF16
        {
            get { if (color16.A > 0) { return color16.MultiplyAlpha(1 / color16.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF17
        {
            get { if (color17.A > 0) { return color17.MultiplyAlpha(1 / color17.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF18
        {
            get { if (color18.A > 0) { return color18.MultiplyAlpha(1 / color18.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF19
        {
            get { if (color19.A > 0) { return color19.MultiplyAlpha(1 / color19.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF20
        {
            get { if (color20.A > 0) { return color20.MultiplyAlpha(1 / color20.A); } else { return Color.White; } }
            set { }
        }

        public Color ColorF21
        {
            get { if (color21.A > 0) { return color21.MultiplyAlpha(1 / color21.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF22
        {
            get { if (color22.A > 0) { return color22.MultiplyAlpha(1 / color22.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF23
        {
            get { if (color23.A > 0) { return color23.MultiplyAlpha(1 / color23.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF24
        {
            get { if (color24.A > 0) { return color24.MultiplyAlpha(1 / color24.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF25
        {
            get { if (color25.A > 0) { return color25.MultiplyAlpha(1 / color25.A); } else { return Color.White; } }
            set { }
        }

        public Color ColorF26
        {
            get { if (color26.A > 0) { return color26.MultiplyAlpha(1 / color26.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF27
        {
            get { if (color27.A > 0) { return color27.MultiplyAlpha(1 / color27.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF28
        {
            get { if (color28.A > 0) { return color28.MultiplyAlpha(1 / color28.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF29
        {
            get { if (color29.A > 0) { return color29.MultiplyAlpha(1 / color29.A); } else { return Color.White; } }
            set { }
        }
        public Color ColorF30
        {
            get { if (color30.A > 0) { return color30.MultiplyAlpha(1 / color30.A); } else { return Color.White; } }
            set { }
        }

        public Color ColorF31
        {
            get { if (color31.A > 0) { return color31.MultiplyAlpha(1 / color31.A); } else { return Color.White; } }
            set { }
        }
        /// <summary>
        /// Last of the group. The 32 getters differ only in which colorN they read, so changing the
        /// rule means editing each one.
        /// </summary>
        public Color ColorF32
        {
            get { if (color32.A > 0) { return color32.MultiplyAlpha(1 / color32.A); } else { return Color.White; } }
            set { }
        }


        public bool IN1 { get; set; }
        public bool IN2 { get; set; }
        public bool IN3 { get; set; }
        public bool IN4 { get; set; }
        public bool IN5 { get; set; }

        public bool IN6 { get; set; }
        public bool IN7 { get; set; }
        public bool IN8 { get; set; }
        public bool IN9 { get; set; }
        public bool IN10 { get; set; }

        public bool IN11 { get; set; }
        public bool IN12 { get; set; }
        public bool IN13 { get; set; }
        public bool IN14 { get; set; }
        public bool IN15 { get; set; }
        public bool IN16 { get; set; }
        public bool IN17 { get; set; }
        public bool IN18 { get; set; }
        public bool IN19 { get; set; }
        public bool IN20 { get; set; }


        public bool IN21 { get; set; }
        public bool IN22 { get; set; }
        public bool IN23 { get; set; }
        public bool IN24 { get; set; }
        public bool IN25 { get; set; }

        public bool IN26 { get; set; }
        public bool IN27 { get; set; }
        public bool IN28 { get; set; }
        public bool IN29 { get; set; }
        public bool IN30 { get; set; }

        public bool IN31 { get; set; }
        public bool IN32 { get; set; }

        /// <summary>
        /// Doubles that read 0 until assigned. Both constructors leave them untouched.
        /// </summary>
        public double Pac1 { get; set; }
        public double Pac2 { get; set; }
        public double Pac3 { get; set; }
        public double Pac4 { get; set; }
        public double Pac5 { get; set; }

        public double Pac6 { get; set; }
        public double Pac7 { get; set; }
        public double Pac8 { get; set; }
        public double Pac9 { get; set; }
        public double Pac10 { get; set; }

        public double Pac11 { get; set; }
        public double Pac12 { get; set; }
        public double Pac13 { get; set; }
        public double Pac14 { get; set; }
        public double Pac15 { get; set; }
        public double Pac16 { get; set; }
        public double Pac17 { get; set; }
        public double Pac18 { get; set; }
        public double Pac19 { get; set; }
        public double Pac20 { get; set; }


        public double Pac21 { get; set; }
        public double Pac22 { get; set; }
        public double Pac23 { get; set; }
        public double Pac24 { get; set; }
        public double Pac25 { get; set; }

        public double Pac26 { get; set; }
        public double Pac27 { get; set; }
        public double Pac28 { get; set; }
        public double Pac29 { get; set; }
        public double Pac30 { get; set; }

        public double Pac31 { get; set; }
        public double Pac32 { get; set; }



        /// <summary>
        /// Chooses text colour from the same colorN by its alpha. Above 0.3, or exactly 0 for an
        /// unset slot, it returns white. Between 0 and 0.3 it makes the colour opaque as ColorF1
        /// does and lowers luminosity by 0.1. For example, A 0.2 gives a factor of 5 and a slightly
        /// darker opaque version of the slot's RGB.
        /// </summary>
        public Color ColorTextIn1
        {
            get { if (color1.A > 0.3 || color1.A == 0) { return Color.White; } else { return color1.MultiplyAlpha(1 / color1.A).AddLuminosity(-0.1); } }
            set { }
        }
        /// <summary>
        /// Same rule as ColorTextIn1, written over several lines. ColorTextIn3 to ColorTextIn32
        /// follow this form with their own colorN.
        /// </summary>
        public Color ColorTextIn2
        {
            get
            {
                if (color2.A > 0.3 || color2.A == 0) { return Color.White; } else { return color2.MultiplyAlpha(1 / color2.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn3
        {
            get
            {
                if (color3.A > 0.3 || color3.A == 0) { return Color.White; } else { return color3.MultiplyAlpha(1 / color3.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn4
        {
            get
            {
                if (color4.A > 0.3 || color4.A == 0) { return Color.White; } else { return color4.MultiplyAlpha(1 / color4.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn5
        {
            get
            {
                if (color5.A > 0.3 || color5.A == 0) { return Color.White; } else { return color5.MultiplyAlpha(1 / color5.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn6
        {
            get
            {
                if (color6.A > 0.3 || color6.A == 0) { return Color.White; } else { return color6.MultiplyAlpha(1 / color6.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn7
        {
            get
            {
                if (color7.A > 0.3 || color7.A == 0) { return Color.White; } else { return color7.MultiplyAlpha(1 / color7.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn8
        {
            get
            {
                if (color8.A > 0.3 || color8.A == 0) { return Color.White; } else { return color8.MultiplyAlpha(1 / color8.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn9
        {
            get
            {
                if (color9.A > 0.3 || color9.A == 0) { return Color.White; } else { return color9.MultiplyAlpha(1 / color9.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn10
        {
            get
            {
                if (color10.A > 0.3 || color10.A == 0) { return Color.White; } else { return color10.MultiplyAlpha(1 / color10.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn11
        {
            get
            {
                if (color11.A > 0.3 || color11.A == 0) { return Color.White; } else { return color11.MultiplyAlpha(1 / color11.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn12
        {
            get
            {
                if (color12.A > 0.3 || color12.A == 0) { return Color.White; } else { return color12.MultiplyAlpha(1 / color12.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn13
        {
            get
            {
                if (color13.A > 0.3 || color13.A == 0) { return Color.White; } else { return color13.MultiplyAlpha(1 / color13.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn14
        {
            get
            {
                if (color14.A > 0.3 || color14.A == 0) { return Color.White; } else { return color14.MultiplyAlpha(1 / color14.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn15
        {
            get
            {
                if (color15.A > 0.3 || color15.A == 0) { return Color.White; } else { return color15.MultiplyAlpha(1 / color15.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn16
        {
            get
            {
                if (color16.A > 0.3 || color16.A == 0) { return Color.White; } else { return color16.MultiplyAlpha(1 / color16.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        /// <summary>
        /// At A exactly 0.3 the first test is false, so the slot gets the darkened colour, not
        /// white. This boundary is the same in every ColorTextIn getter.
        /// </summary>
        public Color ColorTextIn17
        {
            get
            {
                if (color17.A > 0.3 || color17.A == 0) { return Color.White; } else { return color17.MultiplyAlpha(1 / color17.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn18
        {
            get
            {
                if (color18.A > 0.3 || color18.A == 0) { return Color.White; } else { return color18.MultiplyAlpha(1 / color18.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn19
        {
            get
            {
                if (color19.A > 0.3 || color19.A == 0) { return Color.White; } else { return color19.MultiplyAlpha(1 / color19.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn20
        {
            get
            {
                if (color20.A > 0.3 || color20.A == 0) { return Color.White; } else { return color20.MultiplyAlpha(1 / color20.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn21
        {
            get
            {
                if (color21.A > 0.3 || color21.A == 0) { return Color.White; } else { return color21.MultiplyAlpha(1 / color21.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn22
        {
            get
            {
                if (color22.A > 0.3 || color22.A == 0) { return Color.White; } else { return color22.MultiplyAlpha(1 / color22.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn23
        {
            get
            {
                if (color23.A > 0.3 || color23.A == 0) { return Color.White; } else { return color23.MultiplyAlpha(1 / color23.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn24
        {
            get
            {
                if (color24.A > 0.3 || color24.A == 0) { return Color.White; } else { return color24.MultiplyAlpha(1 / color24.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn25
        {
            get
            {
                if (color25.A > 0.3 || color25.A == 0) { return Color.White; } else { return color25.MultiplyAlpha(1 / color25.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn26
        {
            get
            {
                if (color26.A > 0.3 || color26.A == 0) { return Color.White; } else { return color26.MultiplyAlpha(1 / color26.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn27
        {
            get
            {
                if (color27.A > 0.3 || color27.A == 0) { return Color.White; } else { return color27.MultiplyAlpha(1 / color27.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn28
        {
            get
            {
                if (color28.A > 0.3 || color28.A == 0) { return Color.White; } else { return color28.MultiplyAlpha(1 / color28.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn29
        {
            get
            {
                if (color29.A > 0.3 || color29.A == 0) { return Color.White; } else { return color29.MultiplyAlpha(1 / color29.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn30
        {
            get
            {
                if (color30.A > 0.3 || color30.A == 0) { return Color.White; } else { return color30.MultiplyAlpha(1 / color30.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        public Color ColorTextIn31
        {
            get
            {
                if (color31.A > 0.3 || color31.A == 0) { return Color.White; } else { return color31.MultiplyAlpha(1 / color31.A).AddLuminosity(-0.1); }
            }
            set { }
        }
        /// <summary>
        /// A fully opaque slot returns white here, while ColorF32 returns the slot colour. Text and
        /// background only share a hue when the slot's alpha is above 0 and at most 0.3, where the
        /// text is the darker shade.
        /// </summary>
        public Color ColorTextIn32
        {
            get
            {
                if (color32.A > 0.3 || color32.A == 0) { return Color.White; } else { return color32.MultiplyAlpha(1 / color32.A).AddLuminosity(-0.1); }
            }
            set { }
        }



        /// <summary>
        /// Source for ColorF1 and ColorTextIn1, read through its alpha and RGB. Every colorN up to
        /// color32 pairs the same way and starts as the default struct with alpha 0.
        /// </summary>
        public Color color1 { get; set; }
        public Color color2 { get; set; }
        public Color color3 { get; set; }
        public Color color4 { get; set; }
        public Color color5 { get; set; }

        public Color color6 { get; set; }
        public Color color7 { get; set; }
        public Color color8 { get; set; }
        public Color color9 { get; set; }
        public Color color10 { get; set; }

        public Color color11 { get; set; }
        public Color color12 { get; set; }
        public Color color13 { get; set; }
        public Color color14 { get; set; }
        public Color color15 { get; set; }
        public Color color16 { get; set; }
        public Color color17 { get; set; }
        public Color color18 { get; set; }
        public Color color19 { get; set; }
        public Color color20 { get; set; }


        public Color color21 { get; set; }
        public Color color22 { get; set; }
        public Color color23 { get; set; }
        public Color color24 { get; set; }
        public Color color25 { get; set; }

        public Color color26 { get; set; }
        public Color color27 { get; set; }
        public Color color28 { get; set; }
        public Color color29 { get; set; }
        public Color color30 { get; set; }

        public Color color31 { get; set; }
        public Color color32 { get; set; }



        /// <summary>
        /// Resolves the name with GetProperty on the runtime type, matching public instance
        /// properties case-sensitively. For example, this["Pac5"] returns Pac5 boxed as object. An
        /// unknown or misspelled name makes GetProperty return null, so the following call throws
        /// NullReferenceException. On set, a value SetValue cannot fit to the property's type makes
        /// it throw.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                return this.GetType().GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                this.GetType().GetProperty(propertyName).SetValue(this, value, null);
            }
        }
        /// <summary>
        /// A stored colour with no derived getter built on it, unlike the colorN slots.
        /// </summary>
        public Color ColorID { get; set; }
    }



}

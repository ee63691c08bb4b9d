/*
 * One row of a device page's property list: the log property's name (NamePro), its label (Title),
 * the shown value with its unit, whether its switch is on, and, once plotted, its chart line with
 * the range of its values.
 */
using OxyPlot.Series;

namespace testxamarin.Entities
{
    public class ThuocTinh
    {
        public ThuocTinh()
        {

        }
        public ThuocTinh(string namePro, string value)
        {
            NamePro = namePro;
            Value = value;
        }
        public string NamePro { set; get; }
        public string Title { set; get; }
        public string Value { set; get; }
        public string donvi { set; get; }
        public bool IsChecked { set; get; }
        /// <summary>
        /// Bound to the row's switch visibility, so every row shows its switch unless told otherwise.
        /// </summary>
        public bool IsVisible { set; get; } = true;
        public LineSeries lineoxy { set; get; }
        public double MaxValue { set; get; }
        public double MinValue { set; get; }
    }
}

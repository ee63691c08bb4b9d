/*
 * Picks a cell color for one DataHienHanh record and the field named "IS" plus the binding
 * parameter, starting from the DarkBackgroundBrush resource and the running App's dongmax. A
 * positive reading is first tested for the red case and otherwise shaded by its share of dongmax,
 * while a zero or negative reading gets half-faded DarkGray. A null record yields Gray, and a null
 * field or a dongmax of zero or less returns the base color unchanged.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace testxamarin
{
    public class ConverterColor : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                Color color = (Color)Application.Current.Resources["DarkBackgroundBrush"];
                var app = Application.Current as App;
                var dongmax = app.dongmax;

                WebApi.Entities.DataHienHanh dt = (WebApi.Entities.DataHienHanh)value;


                if (dt["IS" + parameter.ToString()] != null)
                {
                    if (dongmax > 0)
                    {
                        // Red needs a positive reading below 80% of dt.DongTrungBinh, a time
                        // strictly between 10:30 and 13:30, and DongTrungBinh above 3; for
                        // example, 2.0 against 4 at 12:00 gives 0.5 and returns Red.
                        if ((double)dt["IS" + parameter.ToString()] > 0 && ((double)(dt["IS" + parameter.ToString()]) / dt.DongTrungBinh < 0.8))
                        {
                            if (dt.Datetime.Value.TimeOfDay.TotalHours > 10.5)
                            {
                                if (dt.Datetime.Value.TimeOfDay.TotalHours < 13.5)
                                {
                                    if (dt.DongTrungBinh>3)
                                    {
                                        return Color.Red;
                                    }

                                }
                            }
                        }
                        

                        if ((double)dt["IS" + parameter.ToString()] > 0)
                        {
                            // For example, a reading of 2 with dongmax 10 scales the base alpha by
                            // 0.2.
                            return color.MultiplyAlpha((double)(dt["IS" + parameter.ToString()]) / dongmax);
                        }
                        else
                        {
                            return Color.DarkGray.MultiplyAlpha(.5d);
                        }
                    }

                }

                return color;
            }
            return Color.Gray;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

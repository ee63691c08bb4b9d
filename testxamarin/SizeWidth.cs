/*
 * Splits the running App's widthListview evenly among dt.SoString cells, after first taking
 * dt.SoString plus 31 units off the width.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace testxamarin
{
    public class SizeWidth : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                WebApi.Entities.DataHienHanh dt = (WebApi.Entities.DataHienHanh)value;

                if (dt["IS" + parameter.ToString()] != null)
                {
                    var app = Application.Current as App;
                    var widthList = app.widthListview;
                    // For example, width 400 with SoString 10 gives (400 - 41) / 10, while a null
                    // record or a null field gives 0.
                    return (widthList - (dt.SoString + 26 + 5)) / dt.SoString;
                }

                return 0;
            }
            return 0;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

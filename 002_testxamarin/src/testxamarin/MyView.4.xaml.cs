/*
 * Turns device log records into per-string display rows and switches the page's list between
 * inverters when one of five buttons is pressed. Each button handler calls SetButtonInverterChon
 * with its own number. Button 1 shows the already held listInverter. Buttons 2 to 5 fetch logs for
 * the picked date from GetDataApiService, pass them through ConvertDevicelogToDataHienHanh and
 * then LoadListInverter, and bind the result to listview. The conversion gates each of 24 string
 * values on a paired reading above 15, divides by that reading unless the device is type 4, and
 * shifts the timestamp by a number of hours chosen by TypeDevice. The page state chonLoadInverer,
 * listInverter and loaddatahientai is read or written along the way.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Linq;
using WpfApplication1;
using WpfApplication1.GetDataApi;
using WebApi.Entities;

namespace testxamarin
{
    public partial class MyView : ContentPage
    {
        /// <summary>
        /// Builds one output row per input log, in the same order, so the result has as many rows
        /// as the input. For each of IS1 to IS24, a null source leaves the output field unset and a
        /// paired gate value not above 15 gives 0. Otherwise the value is divided by the gate for
        /// types other than 4, or copied unchanged for type 4. Device ID, project ID and SN are
        /// copied as they are.
        /// </summary>
        private List<DataHienHanh> ConvertDevicelogToDataHienHanh(List<WebApi.Entities.DeviceLog> list)
        {
            // A null input gives null back rather than an empty list, so whatever consumes the
            // result receives null in that case.
            if (list == null)
            {
                return null;
            }
            var dt = new List<DataHienHanh>();
            for (int i = 0; i < list.Count; i++)
            {
                var temp = new DataHienHanh();
                // Any TypeDevice other than 4, including values outside 1 to 3, takes this
                // dividing branch; only type 4 keeps the raw IS values.
                if (list[i].TypeDevice != 4)
                {
                    // A null IS1 skips the whole block, so temp.IS1 keeps whatever a new
                    // DataHienHanh starts with instead of becoming 0.
                    if (list[i].IS1 != null)
                    {
                        // The test is strictly greater than, so Idc1 of exactly 15 counts as weak
                        // and gives 0. Because only values above 15 reach the division, the
                        // divisor can never be zero there.
                        if (list[i].Idc1 > 15)
                        {
                            // Worked example: IS1 = 48 and Idc1 = 16 give 48 / 16 = 3. Whether a
                            // fractional part survives depends on the numeric types of IS1 and
                            // Idc1.
                            temp.IS1 = list[i].IS1 / list[i].Idc1;
                        }
                        else
                        {
                            // Weak readings are zeroed rather than left null, so such a string
                            // shows as 0; for example, IS1 = 48 with Idc1 = 10 gives 0.
                            temp.IS1 = 0;
                        }
                    }
                    // IS2 to IS12 repeat the same pattern, each paired with the Idc field of the
                    // same number.
                    if (list[i].IS2 != null)
                    {
                        if (list[i].Idc2 > 15)
                        {
                            temp.IS2 = list[i].IS2 / list[i].Idc2;
                        }
                        else
                        {
                            temp.IS2 = 0;
                        }
                    }
                    if (list[i].IS3 != null)
                    {
                        if (list[i].Idc3 > 15)
                        {
                            temp.IS3 = list[i].IS3 / list[i].Idc3;
                        }
                        else
                        {
                            temp.IS3 = 0;
                        }
                    }
                    if (list[i].IS4 != null)
                    {
                        if (list[i].Idc4 > 15)
                        {
                            temp.IS4 = list[i].IS4 / list[i].Idc4;
                        }
                        else
                        {
                            temp.IS4 = 0;
                        }
                    }
                    if (list[i].IS5 != null)
                    {
                        if (list[i].Idc5 > 15)
                        {
                            temp.IS5 = list[i].IS5 / list[i].Idc5;
                        }
                        else
                        {
                            temp.IS5 = 0;
                        }
                    }
                    if (list[i].IS6 != null)
                    {
                        if (list[i].Idc6 > 15)
                        {
                            temp.IS6 = list[i].IS6 / list[i].Idc6;
                        }
                        else
                        {
                            temp.IS6 = 0;
                        }
                    }
                    if (list[i].IS7 != null)
                    {
                        if (list[i].Idc7 > 15)
                        {
                            temp.IS7 = list[i].IS7 / list[i].Idc7;
                        }
                        else
                        {
                            temp.IS7 = 0;
                        }
                    }
                    if (list[i].IS8 != null)
                    {
                        if (list[i].Idc8 > 15)
                        {
                            temp.IS8 = list[i].IS8 / list[i].Idc8;
                        }
                        else
                        {
                            temp.IS8 = 0;
                        }
                    }
                    if (list[i].IS9 != null)
                    {
                        if (list[i].Idc9 > 15)
                        {
                            temp.IS9 = list[i].IS9 / list[i].Idc9;
                        }
                        else
                        {
                            temp.IS9 = 0;
                        }
                    }
                    if (list[i].IS10 != null)
                    {
                        if (list[i].Idc10 > 15)
                        {
                            temp.IS10 = list[i].IS10 / list[i].Idc10;
                        }
                        else
                        {
                            temp.IS10 = 0;
                        }
                    }
                    if (list[i].IS11 != null)
                    {
                        if (list[i].Idc11 > 15)
                        {
                            temp.IS11 = list[i].IS11 / list[i].Idc11;
                        }
                        else
                        {
                            temp.IS11 = 0;
                        }
                    }
                    // IS12 is the last value paired with an Idc field; the pairing changes from
                    // the next block on.
                    if (list[i].IS12 != null)
                    {
                        if (list[i].Idc12 > 15)
                        {
                            temp.IS12 = list[i].IS12 / list[i].Idc12;
                        }
                        else
                        {
                            temp.IS12 = 0;
                        }
                    }
                    // From IS13 onward the gate and divisor switch from Idc to Vdc fields with an
                    // offset of 12: IS13 uses Vdc1, IS14 uses Vdc2, and so on up to IS24 with
                    // Vdc12.
                    if (list[i].IS13 != null)
                    {
                        // The same strict threshold of 15 now applies to Vdc1. For example, IS13 =
                        // 600 with Vdc1 = 300 gives 2, while Vdc1 = 15 gives 0.
                        if (list[i].Vdc1 > 15)
                        {
                            temp.IS13 = list[i].IS13 / list[i].Vdc1;
                        }
                        else
                        {
                            temp.IS13 = 0;
                        }
                    }
                    if (list[i].IS14 != null)
                    {
                        if (list[i].Vdc2 > 15)
                        {
                            temp.IS14 = list[i].IS14 / list[i].Vdc2;
                        }
                        else
                        {
                            temp.IS14 = 0;
                        }
                    }
                    if (list[i].IS15 != null)
                    {
                        if (list[i].Vdc3 > 15)
                        {
                            temp.IS15 = list[i].IS15 / list[i].Vdc3;
                        }
                        else
                        {
                            temp.IS15 = 0;
                        }
                    }
                    if (list[i].IS16 != null)
                    {
                        if (list[i].Vdc4 > 15)
                        {
                            temp.IS16 = list[i].IS16 / list[i].Vdc4;
                        }
                        else
                        {
                            temp.IS16 = 0;
                        }
                    }
                    if (list[i].IS17 != null)
                    {
                        if (list[i].Vdc5 > 15)
                        {
                            temp.IS17 = list[i].IS17 / list[i].Vdc5;
                        }
                        else
                        {
                            temp.IS17 = 0;
                        }
                    }
                    if (list[i].IS18 != null)
                    {
                        if (list[i].Vdc6 > 15)
                        {
                            temp.IS18 = list[i].IS18 / list[i].Vdc6;
                        }
                        else
                        {
                            temp.IS18 = 0;
                        }
                    }
                    if (list[i].IS19 != null)
                    {
                        if (list[i].Vdc7 > 15)
                        {
                            temp.IS19 = list[i].IS19 / list[i].Vdc7;
                        }
                        else
                        {
                            temp.IS19 = 0;
                        }
                    }
                    if (list[i].IS20 != null)
                    {
                        if (list[i].Vdc8 > 15)
                        {
                            temp.IS20 = list[i].IS20 / list[i].Vdc8;
                        }
                        else
                        {
                            temp.IS20 = 0;
                        }
                    }
                    if (list[i].IS21 != null)
                    {
                        if (list[i].Vdc9 > 15)
                        {
                            temp.IS21 = list[i].IS21 / list[i].Vdc9;
                        }
                        else
                        {
                            temp.IS21 = 0;
                        }
                    }
                    if (list[i].IS22 != null)
                    {
                        if (list[i].Vdc10 > 15)
                        {
                            temp.IS22 = list[i].IS22 / list[i].Vdc10;
                        }
                        else
                        {
                            temp.IS22 = 0;
                        }
                    }
                    if (list[i].IS23 != null)
                    {
                        if (list[i].Vdc11 > 15)
                        {
                            temp.IS23 = list[i].IS23 / list[i].Vdc11;
                        }
                        else
                        {
                            temp.IS23 = 0;
                        }
                    }
                    // IS24 closes the dividing branch, paired with Vdc12.
                    if (list[i].IS24 != null)
                    {
                        if (list[i].Vdc12 > 15)
                        {
                            temp.IS24 = list[i].IS24 / list[i].Vdc12;
                        }
                        else
                        {
                            temp.IS24 = 0;
                        }
                    }
                }
                else
                {
                    // Type 4 uses the same gates and threshold as the other branch but stores the
                    // IS values unchanged. An IS1 of 48 with Idc1 = 16 therefore stays 48 here
                    // instead of becoming 3, while Idc1 = 10 still gives 0.
                    if (list[i].IS1 != null)
                    {
                        if (list[i].Idc1 > 15)
                        {
                            temp.IS1 = list[i].IS1;
                        }
                        else
                        {
                            temp.IS1 = 0;
                        }
                    }
                    if (list[i].IS2 != null)
                    {
                        if (list[i].Idc2 > 15)
                        {
                            temp.IS2 = list[i].IS2;
                        }
                        else
                        {
                            temp.IS2 = 0;
                        }
                    }
                    if (list[i].IS3 != null)
                    {
                        if (list[i].Idc3 > 15)
                        {
                            temp.IS3 = list[i].IS3;
                        }
                        else
                        {
                            temp.IS3 = 0;
                        }
                    }
                    if (list[i].IS4 != null)
                    {
                        if (list[i].Idc4 > 15)
                        {
                            temp.IS4 = list[i].IS4;
                        }
                        else
                        {
                            temp.IS4 = 0;
                        }
                    }
                    if (list[i].IS5 != null)
                    {
                        if (list[i].Idc5 > 15)
                        {
                            temp.IS5 = list[i].IS5;
                        }
                        else
                        {
                            temp.IS5 = 0;
                        }
                    }
                    if (list[i].IS6 != null)
                    {
                        if (list[i].Idc6 > 15)
                        {
                            temp.IS6 = list[i].IS6;
                        }
                        else
                        {
                            temp.IS6 = 0;
                        }
                    }
                    if (list[i].IS7 != null)
                    {
                        if (list[i].Idc7 > 15)
                        {
                            temp.IS7 = list[i].IS7;
                        }
                        else
                        {
                            temp.IS7 = 0;
                        }
                    }
                    if (list[i].IS8 != null)
                    {
                        if (list[i].Idc8 > 15)
                        {
                            temp.IS8 = list[i].IS8;
                        }
                        else
                        {
                            temp.IS8 = 0;
                        }
                    }
                    if (list[i].IS9 != null)
                    {
                        if (list[i].Idc9 > 15)
                        {
                            temp.IS9 = list[i].IS9;
                        }
                        else
                        {
                            temp.IS9 = 0;
                        }
                    }
                    if (list[i].IS10 != null)
                    {
                        if (list[i].Idc10 > 15)
                        {
                            temp.IS10 = list[i].IS10;
                        }
                        else
                        {
                            temp.IS10 = 0;
                        }
                    }
                    if (list[i].IS11 != null)
                    {
                        if (list[i].Idc11 > 15)
                        {
                            temp.IS11 = list[i].IS11;
                        }
                        else
                        {
                            temp.IS11 = 0;
                        }
                    }
                    // As in the dividing branch, IS1 to IS12 are gated on the Idc field of the
                    // same number.
                    if (list[i].IS12 != null)
                    {
                        if (list[i].Idc12 > 15)
                        {
                            temp.IS12 = list[i].IS12;
                        }
                        else
                        {
                            temp.IS12 = 0;
                        }
                    }
                    // IS13 to IS24 are gated on Vdc1 to Vdc12 here too, matching the offset of 12
                    // used in the dividing branch.
                    if (list[i].IS13 != null)
                    {
                        if (list[i].Vdc1 > 15)
                        {
                            temp.IS13 = list[i].IS13;
                        }
                        else
                        {
                            temp.IS13 = 0;
                        }
                    }
                    if (list[i].IS14 != null)
                    {
                        if (list[i].Vdc2 > 15)
                        {
                            temp.IS14 = list[i].IS14;
                        }
                        else
                        {
                            temp.IS14 = 0;
                        }
                    }
                    if (list[i].IS15 != null)
                    {
                        if (list[i].Vdc3 > 15)
                        {
                            temp.IS15 = list[i].IS15;
                        }
                        else
                        {
                            temp.IS15 = 0;
                        }
                    }
                    if (list[i].IS16 != null)
                    {
                        if (list[i].Vdc4 > 15)
                        {
                            temp.IS16 = list[i].IS16;
                        }
                        else
                        {
                            temp.IS16 = 0;
                        }
                    }
                    if (list[i].IS17 != null)
                    {
                        if (list[i].Vdc5 > 15)
                        {
                            temp.IS17 = list[i].IS17;
                        }
                        else
                        {
                            temp.IS17 = 0;
                        }
                    }
                    if (list[i].IS18 != null)
                    {
                        if (list[i].Vdc6 > 15)
                        {
                            temp.IS18 = list[i].IS18;
                        }
                        else
                        {
                            temp.IS18 = 0;
                        }
                    }
                    if (list[i].IS19 != null)
                    {
                        if (list[i].Vdc7 > 15)
                        {
                            temp.IS19 = list[i].IS19;
                        }
                        else
                        {
                            temp.IS19 = 0;
                        }
                    }
                    if (list[i].IS20 != null)
                    {
                        if (list[i].Vdc8 > 15)
                        {
                            temp.IS20 = list[i].IS20;
                        }
                        else
                        {
                            temp.IS20 = 0;
                        }
                    }
                    if (list[i].IS21 != null)
                    {
                        if (list[i].Vdc9 > 15)
                        {
                            temp.IS21 = list[i].IS21;
                        }
                        else
                        {
                            temp.IS21 = 0;
                        }
                    }
                    if (list[i].IS22 != null)
                    {
                        if (list[i].Vdc10 > 15)
                        {
                            temp.IS22 = list[i].IS22;
                        }
                        else
                        {
                            temp.IS22 = 0;
                        }
                    }
                    if (list[i].IS23 != null)
                    {
                        if (list[i].Vdc11 > 15)
                        {
                            temp.IS23 = list[i].IS23;
                        }
                        else
                        {
                            temp.IS23 = 0;
                        }
                    }
                    if (list[i].IS24 != null)
                    {
                        if (list[i].Vdc12 > 15)
                        {
                            temp.IS24 = list[i].IS24;
                        }
                        else
                        {
                            temp.IS24 = 0;
                        }
                    }
                }
                // The timestamp is shifted by device type: type 1 keeps the time, types 2 and 4
                // add 12 hours, and type 3 adds 16. Any other type leaves temp.Datetime
                // unassigned, so it keeps its starting value.
                if (list[i].TypeDevice == 1)
                {
                    temp.Datetime = list[i].Datetime;
                }
                else if (list[i].TypeDevice == 2 || list[i].TypeDevice == 4)
                {
                    // Reading Datetime.Value requires the log's Datetime to have a value for types
                    // 2, 3 and 4, while type 1 copies it as it is. Example: 08:00 becomes 20:00
                    // the same day, and 14:00 becomes 02:00 the next day, because AddHours carries
                    // over into the date.
                    temp.Datetime = list[i].Datetime.Value.AddHours(12);
                }
                else if (list[i].TypeDevice == 3)
                {
                    // Example: 09:30 plus 16 hours gives 01:30 on the following day.
                    temp.Datetime = list[i].Datetime.Value.AddHours(16);
                }
                // These identifiers sit outside the type branches, so they are copied for every
                // row whatever its TypeDevice.
                temp.IdDevice = list[i].IdDevice;
                temp.IdProjectString = list[i].IdProject;
                temp.SN = list[i].SN;
                // The row is added even when all IS fields were skipped as null, so the output
                // count always matches the input count.
                dt.Add(temp);
            }
            return dt;
        }
        /// <summary>
        /// Switches the list to inverter number i, where the buttons pass 1 to 5. Because the
        /// method is async void, the click handlers call it without awaiting, and the part after
        /// the await runs once the fetch returns. An i outside 1 to 5 still resets all five buttons
        /// and, unless it is 1, still triggers a fetch, but no button is left highlighted.
        /// </summary>
        private async void SetButtonInverterChon(int i)
        {
            // The selection is recorded before any await, so it is already updated while the fetch
            // is still in progress.
            chonLoadInverer = i;
            // All five buttons are cleared first, so only the one set in the final if chain ends
            // up LightBlue.
            btIn1.BackgroundColor = Color.WhiteSmoke;
            btIn2.BackgroundColor = Color.WhiteSmoke;
            btIn3.BackgroundColor = Color.WhiteSmoke;
            btIn4.BackgroundColor = Color.WhiteSmoke;
            btIn5.BackgroundColor = Color.WhiteSmoke;
            // Inverter 1 is served from listInverter without a network call. Before that list is
            // bound, listInverter[0].DongMax is copied into the App's dongmax, which requires
            // listInverter to hold at least one item. Every other number goes through a fetch.
            if (i != 1)
            {
                // The API argument is one lower than the button number, so button 2 asks for 1 and
                // button 5 asks for 4. The date is read from datepicker at the moment of the
                // click.
                List<WebApi.Entities.DeviceLog> deviceLogs = await GetDataApiService.GetLogHieuXuat(datepicker.Date, i - 1);
                // If the fetch returns null, the conversion returns null, and that null is what
                // LoadListInverter receives.
                List<WebApi.Entities.DataHienHanh> datahientai = ConvertDevicelogToDataHienHanh(deviceLogs);
                // loaddatahientai.ToList() gives LoadListInverter a new list, so adding to or
                // removing from that list leaves loaddatahientai unchanged, although the items
                // themselves are shared.
                List<DataHienHanh> newlists = LoadListInverter(datahientai, loaddatahientai.ToList());
                // Setting ItemsSource replaces all shown rows. It runs after the await, so the
                // previous rows stay visible until the fetch returns.
                listview.ItemsSource = newlists;
            }
            else
            {
                (Application.Current as App).dongmax = listInverter[0].DongMax;
                // The cached list is bound directly, so the view shows the same list object that
                // listInverter refers to.
                listview.ItemsSource = listInverter;
            }
            // For any i other than 1 this runs only after the await above, so every button stays
            // WhiteSmoke until the fetch for that inverter completes.
            if (i == 1)
            {
                btIn1.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
            else if (i == 2)
            {
                btIn2.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
            else if (i == 3)
            {
                btIn3.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
            else if (i == 4)
            {
                btIn4.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
            else if (i == 5)
            {
                btIn5.BackgroundColor = Xamarin.Forms.Color.LightBlue;
            }
        }
        /// <summary>
        /// Each handler passes its own fixed number. Button 1 shows the cached list, and buttons 2
        /// to 5 fetch with that number minus one.
        /// </summary>
        private void btIn1_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(1);
        }

        /// <summary>
        /// Traced: pressing btIn2 sets chonLoadInverer to 2, calls GetLogHieuXuat with the picked
        /// date and 1, binds the converted rows, and then turns btIn2 LightBlue.
        /// </summary>
        private void btIn2_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(2);
        }

        /// <summary>
        /// Traced: pressing btIn3 fetches with argument 2 and highlights btIn3 once the rows are
        /// bound.
        /// </summary>
        private void btIn3_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(3);
        }

        /// <summary>
        /// Pressing btIn4 fetches with argument 3 and highlights btIn4 once the rows are bound.
        /// </summary>
        private void btIn4_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(4);
        }

        /// <summary>
        /// Pressing btIn5 fetches with argument 4, the highest argument any button sends to
        /// GetLogHieuXuat.
        /// </summary>
        private void btIn5_Clicked(object sender, EventArgs e)
        {
            SetButtonInverterChon(5);
        }
    }
}

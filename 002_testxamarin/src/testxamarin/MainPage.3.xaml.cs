/*
 * Turns a flat list of device logs into one current-imbalance bar chart per device, then puts
 * every chart on a common scale. Logs are grouped by device, and each group yields a summary log.
 * The summary holds the peak AC readings and one imbalance percentage per channel, taken only from
 * midday readings. The summary is passed to CreateBarchartLechDong, and the resulting chart is
 * attached by reference to every log of the group. The shared maximum can only be found after all
 * groups are charted, so that step must stay last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using WebApi.Entities;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using testxamarin.Model;
using System.Net.Http;
using Microcharts;
using SkiaSharp;

namespace testxamarin
{
    public partial class MainPage : ContentPage
    {
		/// <summary>
		/// Does nothing for a null or empty list. Results come only by side effect, through the
		/// BieuDoLechDong property of the input logs.
		/// </summary>
		private void LoadBieuDoLechDong(List<DeviceLog> list)
		{
			if (list != null && list.Count > 0)
			{
				List<DeviceLog> listDataChart = new List<DeviceLog>();
				foreach (var group in list.GroupBy(p => p.IdDevice))
				{
					// Groups whose device id is 0 or less get no summary and no chart.
					if (group.Key > 0)
					{
						DeviceLog data = new DeviceLog();
						data.IdDevice = group.Key;
						data.IdDevice = group.First().IdDevice;
						data.Temp = group.Max(p => p.Temp.Value);
						data.Status = 0;
						data.Pac = group.Max(p => p.Pac);
						data.Fault_code = 0;
						data.E_today = group.Max(p => p.E_today);
						data.Vac1 = group.Max(p => p.Vac1);
						data.Vac2 = group.Max(p => p.Vac2);
						data.Vac3 = group.Max(p => p.Vac3);
						data.F = group.Max(p => p.F);
						// numberSource picks the pairing scheme and is read from the first log of
						// the whole list, not of the group. For example, TypeDevice 30512 gives
						// 30512 / 10000 = 3, then 3 % 100 = 3. Any other decoded value leaves the
						// channels at 0 or null.
						int numberSource = 2;
						if (list[0].TypeDevice > 1)
						{
							numberSource = (int)list[0].TypeDevice / 10000 % 100;
						}
						// arrCount[k] counts the logs that fed accumulator k and is the divisor
						// for its mean.
						int[] arrCount = new int[24];
						double? IaIa = 0;
						double? IbIb = 0;
						double? IcIc = 0;
						double? IabIab = 0;
						double? IbcIbc = 0;
						double? IacIac = 0;
						double? I1I1 = 0;
						double? I2I2 = 0;
						double? I3I3 = 0;
						double? I4I4 = 0;
						double? I5I5 = 0;
						double? I6I6 = 0;
						foreach (DeviceLog log in group)
						{
							// Only logs between 10:00 and 14:00 inclusive with Pac below 98500
							// contribute or count.
							if (log.Datetime.Value.TimeOfDay <= new TimeSpan(14, 0, 0) && log.Datetime.Value.TimeOfDay >= new TimeSpan(10, 0, 0) && log.Pac < 98500)
							{
								// Adding to a null nullable double leaves it null, so each channel
								// the log reports is zeroed before accumulating. Channels the log
								// leaves null stay null and show no value.
								if (data.Idc1 == null)
								{
									for (int i = 1; i <= 12; i++)
									{
										if (log["Idc" + i] != null && data["Idc" + i] == null)
										{
											data["Idc" + i] = 0d;
										}
									}
								}
								if (numberSource == 2)
								{
									// Each reading adds 2(a−b)/(a+b), the gap relative to the
									// pair's mean. Both currents must exceed 2, which also keeps
									// the divisor nonzero. For IS1 = 10 and IS2 = 8 this adds
									// 2·2/18 ≈ 0.222.
									if (log.IS1 > 2 && log.IS2 > 2)
									{
										data.Idc1 += ((log.IS1 - log.IS2) / (log.IS1 + log.IS2)) * 2;
										arrCount[0]++;
									}
									if (log.IS3 > 2 && log.IS4 > 2)
									{
										data.Idc2 += ((log.IS3 - log.IS4) / (log.IS3 + log.IS4)) * 2;
										arrCount[1]++;
									}
									if (log.IS5 > 2 && log.IS6 > 2)
									{
										data.Idc3 += ((log.IS5 - log.IS6) / (log.IS5 + log.IS6)) * 2;
										arrCount[2]++;
									}
									if (log.IS7 > 2 && log.IS8 > 2)
									{
										data.Idc4 += ((log.IS7 - log.IS8) / (log.IS7 + log.IS8)) * 2;
										arrCount[3]++;
									}
									if (log.IS9 > 2 && log.IS10 > 2)
									{
										data.Idc5 += ((log.IS9 - log.IS10) / (log.IS9 + log.IS10)) * 2;
										arrCount[4]++;
									}
									if (log.IS11 > 2 && log.IS12 > 2)
									{
										data.Idc6 += ((log.IS11 - log.IS12) / (log.IS11 + log.IS12)) * 2;
										arrCount[5]++;
									}
									if (log.IS13 > 2 && log.IS14 > 2)
									{
										data.Idc7 += ((log.IS13 - log.IS14) / (log.IS13 + log.IS14)) * 2;
										arrCount[6]++;
									}
									if (log.IS15 > 2 && log.IS16 > 2)
									{
										data.Idc8 += ((log.IS15 - log.IS16) / (log.IS15 + log.IS16)) * 2;
										arrCount[7]++;
									}
									if (log.IS17 > 2 && log.IS18 > 2)
									{
										data.Idc9 += ((log.IS17 - log.IS18) / (log.IS17 + log.IS18)) * 2;
										arrCount[8]++;
									}
									if (log.IS19 > 2 && log.IS20 > 2)
									{
										data.Idc10 += ((log.IS19 - log.IS20) / (log.IS19 + log.IS20)) * 2;
										arrCount[9]++;
									}
									if (log.IS21 > 2 && log.IS22 > 2)
									{
										data.Idc11 += ((log.IS21 - log.IS22) / (log.IS21 + log.IS22)) * 2;
										arrCount[10]++;
									}
									if (log.IS23 > 2 && log.IS24 > 2)
									{
										data.Idc12 += ((log.IS23 - log.IS24) / (log.IS23 + log.IS24)) * 2;
										arrCount[11]++;
									}
								}
								else if (numberSource == 3)
								{
									// Strings come in threes, and each three is compared pairwise
									// (1–2, 2–3, 1–3). Strings 1–3 feed slots 0–2, 4–6 feed slots
									// 3–5, 7–9 feed slots 6–8, and 10–12 feed slots 9–11.
									if (log.IS1 > 2 && log.IS2 > 2)
									{
										IaIa += ((log.IS1 - log.IS2) / (log.IS1 + log.IS2)) * 2;
										arrCount[0]++;
									}
									if (log.IS2 > 2 && log.IS3 > 2)
									{
										IbIb += ((log.IS2 - log.IS3) / (log.IS2 + log.IS3)) * 2;
										arrCount[1]++;
									}
									if (log.IS1 > 2 && log.IS3 > 2)
									{
										IcIc += ((log.IS1 - log.IS3) / (log.IS1 + log.IS3)) * 2;
										arrCount[2]++;
									}
									if (log.IS4 > 2 && log.IS5 > 2)
									{
										IabIab += ((log.IS4 - log.IS5) / (log.IS4 + log.IS5)) * 2;
										arrCount[3]++;
									}
									if (log.IS5 > 2 && log.IS6 > 2)
									{
										IbcIbc += ((log.IS5 - log.IS6) / (log.IS5 + log.IS6)) * 2;
										arrCount[4]++;
									}
									if (log.IS4 > 2 && log.IS6 > 2)
									{
										IacIac += ((log.IS4 - log.IS6) / (log.IS4 + log.IS6)) * 2;
										arrCount[5]++;
									}
									if (log.IS7 > 2 && log.IS8 > 2)
									{
										I1I1 += ((log.IS7 - log.IS8) / (log.IS7 + log.IS8)) * 2;
										arrCount[6]++;
									}
									if (log.IS8 > 2 && log.IS9 > 2)
									{
										I2I2 += ((log.IS8 - log.IS9) / (log.IS8 + log.IS9)) * 2;
										arrCount[7]++;
									}
									if (log.IS7 > 2 && log.IS9 > 2)
									{
										I3I3 += ((log.IS7 - log.IS9) / (log.IS7 + log.IS9)) * 2;
										arrCount[8]++;
									}
									if (log.IS10 > 2 && log.IS11 > 2)
									{
										I4I4 += ((log.IS10 - log.IS11) / (log.IS10 + log.IS11)) * 2;
										arrCount[9]++;
									}
									if (log.IS11 > 2 && log.IS12 > 2)
									{
										I5I5 += ((log.IS11 - log.IS12) / (log.IS11 + log.IS12)) * 2;
										arrCount[10]++;
									}
									if (log.IS10 > 2 && log.IS12 > 2)
									{
										I6I6 += ((log.IS10 - log.IS12) / (log.IS10 + log.IS12)) * 2;
										arrCount[11]++;
									}
								}
							}
						}
						if (numberSource == 2)
						{
							// Signed ratios are summed first, so opposite deviations cancel before
							// the absolute value is scaled to percent. For the single reading
							// above, |0.222| / 1 × 100 ≈ 22.2.
							for (int i = 1; i <= 12; i++)
							{
								if (arrCount[i - 1] > 0)
								{
									data["Idc" + i] = ((Math.Abs((double)data["Idc" + i]) / arrCount[i - 1]) * 100);
								}
							}
						}
						if (numberSource == 3)
						{
							for (int i = 1; i <= 12; i++)
							{
								// A zero count means the accumulator is still 0, so a divisor of 1
								// yields 0 instead of dividing by zero.
								if (arrCount[i - 1] == 0)
								{
									arrCount[i - 1] = 1;
								}
							}
							// Idc1 to Idc4 each take the largest of their three pairwise mean
							// imbalances, in percent. Idc5 to Idc12 keep their initial 0 or null.
							if (data.Idc1 != null)
							{
								data.Idc1 = Math.Max(Math.Max((Math.Abs(IaIa.Value) / arrCount[0]), (Math.Abs(IbIb.Value) / arrCount[1])), (Math.Abs(IcIc.Value) / arrCount[2])) * 100;
							}
							if (data.Idc2 != null)
							{
								data.Idc2 = Math.Max(Math.Max((Math.Abs(IabIab.Value) / arrCount[3]), (Math.Abs(IbcIbc.Value) / arrCount[4])), (Math.Abs(IacIac.Value) / arrCount[5])) * 100;
							}
							if (data.Idc3 != null)
							{
								data.Idc3 = Math.Max(Math.Max((Math.Abs(I1I1.Value) / arrCount[6]), (Math.Abs(I2I2.Value) / arrCount[7])), (Math.Abs(I3I3.Value) / arrCount[8])) * 100;
							}
							if (data.Idc4 != null)
							{
								data.Idc4 = Math.Max(Math.Max((Math.Abs(I4I4.Value) / arrCount[9]), (Math.Abs(I5I5.Value) / arrCount[10])), (Math.Abs(I6I6.Value) / arrCount[11])) * 100;
							}
						}
						// One chart object is shared by every log of the group, so a later change
						// through any log reaches them all.
						Microcharts.BarChart bieuDoLechDong = CreateBarchartLechDong(data);
						foreach (DeviceLog log1 in group)
						{
							log1.BieuDoLechDong = bieuDoLechDong;
						}
						data.BieuDoLechDong = bieuDoLechDong;
						listDataChart.Add(data);
					}
				}
				// The highest per-device maximum becomes the shared scale. An all-zero result is
				// raised to 1 to keep the scale positive.
				double value1 = 0;
				value1 = listDataChart.Max(p => p.BieuDoLechDong.MaxValue);
				if (value1 == 0)
				{
					value1 = 1;
				}
				// Writing through the logs reaches every group's chart. Logs without a chart are
				// skipped.
				for (int iCountValue = 0; iCountValue < list.Count; iCountValue++)
				{
					if (list[iCountValue].BieuDoLechDong != null)
					{
						list[iCountValue].BieuDoLechDong.MaxValue = (float)value1;
					}
				}
			}
		}
	}
}

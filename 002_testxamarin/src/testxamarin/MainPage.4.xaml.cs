/*
 * Builds per-device bar charts of peak readings from a list of device logs, in three passes with
 * the same shape. Each pass groups the logs by IdDevice and folds each group into a new DeviceLog
 * that holds the per-channel maxima. It builds one chart from that DeviceLog and attaches the same
 * chart to every log of the device. It then sets each chart's MaxValue to the largest MaxValue
 * among them, so charts of one kind share a vertical scale.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WebApi.Entities;
using Xamarin.Forms;
using Microcharts;
using SkiaSharp;
using testxamarin.ModelData;

namespace testxamarin
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
		private void LoadBieuDoMaxI(List<DeviceLog> list)
		{
			if (list != null && list.Count > 0)
			{
				var lstByIPD = list.GroupBy(p => p.IdDevice);
				foreach (var grp in lstByIPD)
				{
					// This DeviceLog only carries the maxima for chart building and is never added
					// to the list.
					DeviceLog d = new DeviceLog();
					d.IS1 = grp.Max(p => p.IS1);
					d.IS2 = grp.Max(p => p.IS2);
					d.IS3 = grp.Max(p => p.IS3);
					d.IS4 = grp.Max(p => p.IS4);
					d.IS5 = grp.Max(p => p.IS5);
					d.IS6 = grp.Max(p => p.IS6);
					d.IS7 = grp.Max(p => p.IS7);
					d.IS8 = grp.Max(p => p.IS8);
					d.IS9 = grp.Max(p => p.IS9);
					d.IS10 = grp.Max(p => p.IS10);
					d.IS11 = grp.Max(p => p.IS11);
					d.IS12 = grp.Max(p => p.IS12);
					d.IS13 = grp.Max(p => p.IS13);
					d.IS14 = grp.Max(p => p.IS14);
					d.IS15 = grp.Max(p => p.IS15);
					d.IS16 = grp.Max(p => p.IS16);
					d.IS17 = grp.Max(p => p.IS17);
					d.IS18 = grp.Max(p => p.IS18);
					d.IS19 = grp.Max(p => p.IS19);
					d.IS20 = grp.Max(p => p.IS20);
					d.IS21 = grp.Max(p => p.IS21);
					d.IS22 = grp.Max(p => p.IS22);
					d.IS23 = grp.Max(p => p.IS23);
					d.IS24 = grp.Max(p => p.IS24);

					// One chart instance is shared by all logs of the device, so a later MaxValue
					// change reaches all of them at once.
					var c = CreateBarchartMaxI(d);
					foreach (var item in grp)
					{
						item.BieuDoMaxI = c;
					}
				}

				// The largest scale across all devices wins: charts with MaxValue 8 and 12 both
				// end up at 12. A zero maximum becomes 1, so the shared scale is never zero.
				double chuanz = list.Max(p => p.BieuDoMaxI.MaxValue);
				if (chuanz == 0)
				{
					chuanz = 1;
				}
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].BieuDoMaxI != null)
					{
						list[i].BieuDoMaxI.MaxValue = (float)chuanz;
					}
				}

			}
		}

		private void LoadBieuDoMaxV(List<DeviceLog> list)
		{
			if (list != null && list.Count > 0)
			{
				var lstByVPD = list.GroupBy(p => p.IdDevice);
				foreach (var grp in lstByVPD)
				{
					DeviceLog d = new DeviceLog();
					// Readings of 1000 or more are dropped before taking each channel's peak, so
					// only values below 1000 can set it.
					d.Vdc1 = grp.Where(p=>p.Vdc1 < 1000).Max(p => p.Vdc1);
					d.Vdc2 = grp.Where(p => p.Vdc2 < 1000).Max(p => p.Vdc2);
					d.Vdc3 = grp.Where(p => p.Vdc3 < 1000).Max(p => p.Vdc3);
					d.Vdc4 = grp.Where(p => p.Vdc4 < 1000).Max(p => p.Vdc4);
					d.Vdc5 = grp.Where(p => p.Vdc5 < 1000).Max(p => p.Vdc5);
					d.Vdc6 = grp.Where(p => p.Vdc6 < 1000).Max(p => p.Vdc6);
					d.Vdc7 = grp.Where(p => p.Vdc7 < 1000).Max(p => p.Vdc7);
					d.Vdc8 = grp.Where(p => p.Vdc8 < 1000).Max(p => p.Vdc8);
					d.Vdc9 = grp.Where(p => p.Vdc9 < 1000).Max(p => p.Vdc9);
					d.Vdc10 = grp.Where(p => p.Vdc10 < 1000).Max(p => p.Vdc10);
					d.Vdc11 = grp.Where(p => p.Vdc11 < 1000).Max(p => p.Vdc11);
					d.Vdc12 = grp.Where(p => p.Vdc12 < 1000).Max(p => p.Vdc12);

					var c = CreateBarchartVdc(d);
					foreach (var item in grp)
					{
						item.BieuDoMaxV = c;
					}
				}

				// This uses the same shared-scale step as the current charts, applied to the
				// voltage charts.
				double chuanz = list.Max(p => p.BieuDoMaxV.MaxValue);
				if (chuanz == 0)
				{
					chuanz = 1;
				}
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].BieuDoMaxV != null)
					{
						list[i].BieuDoMaxV.MaxValue = (float)chuanz;
					}
				}
			}
		}

		private void LoadBieuDoMaxP(List<DeviceLog> list)
		{
			if (list != null && list.Count > 0)
			{
				var lstByPPD = list.GroupBy(p => p.IdDevice);
				foreach (var grp in lstByPPD)
				{
					DeviceLog d = new DeviceLog();
					// This is the peak of each reading's voltage times current, not the product of
					// separate peaks. Readings (500 V, 2 A) and (400 V, 3 A) give 1200, not 1500.
					// The product is stored in Vdc and Idc is set to 1, so Vdc times Idc on d
					// equals that peak.
					d.Vdc1 = grp.Max(p => p.Vdc1 * p.Idc1);
					d.Idc1 = 1;
					d.Vdc2 = grp.Max(p => p.Vdc2 * p.Idc2);
					d.Idc2 = 1;
					d.Vdc3 = grp.Max(p => p.Vdc3 * p.Idc3);
					d.Idc3 = 1;
					d.Vdc4 = grp.Max(p => p.Vdc4 * p.Idc4);
					d.Idc4 = 1;
					d.Vdc5 = grp.Max(p => p.Vdc5 * p.Idc5);
					d.Idc5 = 1;
					d.Vdc6 = grp.Max(p => p.Vdc6 * p.Idc6);
					d.Idc6 = 1;
					d.Vdc7 = grp.Max(p => p.Vdc7 * p.Idc7);
					d.Idc7 = 1;
					d.Vdc8 = grp.Max(p => p.Vdc8 * p.Idc8);
					d.Idc8 = 1;
					d.Vdc9 = grp.Max(p => p.Vdc9 * p.Idc9);
					d.Idc9 = 1;
					d.Vdc10 = grp.Max(p => p.Vdc10 * p.Idc10);
					d.Idc10 = 1;
					d.Vdc11 = grp.Max(p => p.Vdc11 * p.Idc11);
					d.Idc11 = 1;
					d.Vdc12 = grp.Max(p => p.Vdc12 * p.Idc12);
					d.Idc12 = 1;

					var c = CreateBarchartPdc(d);
					foreach (var item in grp)
					{
						item.BieuDoMaxP = c;
					}
				}

				// This uses the same shared-scale step, applied to the power charts, with 1 as the
				// fallback for a zero maximum.
				double chuanz = list.Max(p => p.BieuDoMaxP.MaxValue);
				if (chuanz == 0)
				{
					chuanz = 1;
				}
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].BieuDoMaxP != null)
					{
						list[i].BieuDoMaxP.MaxValue = (float)chuanz;
					}
				}
			}
		}
	}
}

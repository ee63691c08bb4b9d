/*
 * Builds the plant dashboard for the chosen date by merging per-inverter daily yield rows with the
 * latest live inverter readings. LoadData first folds yield rows into one summary per project, or
 * reuses the existing list, then walks the live readings project by project. It fills numbered
 * per-slot values on each summary, collects current fault and warning entries into Bangloihientai,
 * and gives each project a Fault_code. It then feeds the running totals to the power bar, the
 * yield bar chart, the fault-breakdown gauge and the expected-versus-actual gauge. It ends by
 * re-applying the current list selection through SetLuaChon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using ZXing;
using Xamarin.Essentials;
using Microcharts;
using Entry = Microcharts.Entry;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Exception = System.Exception;
using Xamarin.Forms.Maps;
using WpfApplication1.GetDataApi;
using Newtonsoft.Json;

using ZXing.Mobile;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using testxamarin.Resx;
using OxyPlot;
using OxyPlot.Xamarin.Forms;
using OxyPlot.Axes;
using WebApi.Entities;

namespace testxamarin
{
	public partial class MyView : ContentPage
	{
		/// <summary>
		/// Passing false skips the yield download and rebuilds only the live part from listHBucXa.
		/// The method is async void, so callers cannot await it, and two overlapping calls both
		/// write the same labels, charts and Bangloihientai.
		/// </summary>
		async void LoadData(bool isLoadBucXa = true)
		{
			(Xamarin.Forms.Application.Current as App).widthListview = listview.Width;
			// After more than an hour since datetimeDisappear, the picker jumps back to today.
			// This happens before the isrun check, so the date is reset even when no data is then
			// loaded.
			if ((DateTime.Now - datetimeDisappear).TotalHours > 1)
			{
				datetimeDisappear = DateTime.Now;
				datepicker.Date = DateTime.Now;

			}
			if (isrun == false)
			{
				return;
			}
			ObservableCollection<ProjectSanLuongModel> lissanluong = new ObservableCollection<ProjectSanLuongModel>();
			List<ProjectSanLuongModel> lissanluongChiTiet = new List<ProjectSanLuongModel>();
			if (isLoadBucXa)
			{
				// Yield rows whose SN contains "??" are dropped. Ordering by IdProject makes the
				// grouping, and so each project's colour index, follow project id order.
				var listdatadetail = await WpfApplication1.GetDataApi.GetDataApiService.GetProjectSanLuongByDatePlusChiTiet(datepicker.Date);
				lissanluongChiTiet = listdatadetail.Where(h => h.SN.Contains("??") == false).OrderBy(p => p.IdProject).ToList();
				var listgroup = lissanluongChiTiet.GroupBy(p => p.IdProject);
				int demloi = 0;
				// Only SanLuong is summed over the group; every other summary field is copied from
				// the group's first row. DemLoi is the zero-based position of the group.
				foreach (var item in listgroup)
				{
					ProjectSanLuongModel pr = new ProjectSanLuongModel();
					pr.IdProject = item.First().IdProject;
					pr.DemLoi = demloi;
					pr.SanLuong = item.Sum(h => h.SanLuong);

					pr.ViTri = item.First().ViTri;
					pr.TenDuAn = item.First().TenDuAn;
					pr.CongXuatPin = item.First().CongXuatPin;
					pr.CongXuatInverter = item.First().CongXuatInverter;
					pr.BucXaH = item.First().BucXaH;
					pr.Numblock = item.First().Numblock;
					pr.listSN = item.First().listSN;
					pr.listIdDevice = item.First().listIdDevice;
					pr.ThanhPho = item.First().ThanhPho;
					pr.SoInThayStatus = item.First().SoInThayStatus;
					pr.IdProjectString = item.First().IdProjectString;
					// Colours repeat every 28 projects, so the 29th project (index 28) reuses the
					// first colour.
					pr.ColorID = App.AlistColor[(demloi) % 28];
					pr.MaEVN = item.First().MaEVN;
					pr.LinkEvn = item.First().LinkEvn;
					pr.SoInLoi = item.First().SoInLoi;
					(Xamarin.Forms.Application.Current as App).giadienEvn = ((float?)item.First().SoInLoi / 1000).Value;
					// Each detail row takes its project's index and colour, so the per-inverter
					// bars in the yield chart match the project's colour.
					foreach (var it in item)
					{
						it.DemLoi = demloi;
						it.ColorID = pr.ColorID;
					}
					lissanluong.Add(pr);
					demloi++;
				}
				// Hands the new summaries to LoadBucXa. The same objects are then updated in place
				// by the live-data pass below.
				LoadBucXa(lissanluong);
			}
			else
			{
				// Reuses the summaries from an earlier load, so the live pass overwrites their
				// slot values and Fault_code.
				lissanluong = listHBucXa;
			}
			// Totals the panel capacity of all projects; the next line totals yield times SoInLoi
			// per project.
			lbSoDuAn.Text = lissanluong.Sum(p => p.CongXuatPin.Value).ToString("N0");
			lbTongTien.Text = lissanluong.Sum(p => p.SanLuong * p.SoInLoi.Value).ToString("N0");




			double PAC = 0;

			double PInverter = 0;

			List<WebApi.Entities.DataHienHanh> listHienThi = new List<WebApi.Entities.DataHienHanh>();
			List<WebApi.Entities.DataHienHanh> s;
			// If this call returns null, every counter below stays at zero, and the gauges and
			// power bar use those zeros.
			s = await GetDataApiService.GetListDataHienHanh();

			double maxPac = 1;
			Bangloihientai = new List<WebApi.Entities.BangMaLoi>();
			int soinveter = 0;
			int soloi = 0;
			int sostatus = 0;
			int loimorong = 0;
			if (s != null)
			{

				// LoadListInverter gets the readings in the order the service returned them,
				// before they are sorted by IdDevice.
				listInverter = LoadListInverter(s, lissanluongChiTiet);
				s = s.OrderBy(p => p.IdDevice).ToList();

				var listIdProject = s.GroupBy(p => p.IdProjectString).ToList();

				int idduan = 0;
				// maxPac is the best Pac-to-CongSuatIn ratio among readings stamped after today's
				// midnight, or 100 when there are none. It is used later to dim each healthy
				// inverter's colour relative to the best one.
				var pacMaxNo = s.Where(p => p.Datetime > DateTime.Now.Date);
				if (pacMaxNo == null || pacMaxNo.Count() == 0)
				{
					maxPac = 100;
				}
				else
				{
					maxPac = pacMaxNo.Max(p => p.Pac.Value / p.CongSuatIn);
				}
				foreach (var tam in listIdProject)
				{
					// Live readings are grouped by IdProjectString and matched to summaries by
					// that key. A project with no live readings keeps whatever Fault_code and slot
					// values it already had.
					var listIt = lissanluong.Where(p => p.IdProjectString == tam.Key);
					foreach (var pr in listIt)
					{
						double congsuatinverter = 0;
						bool iscapnhat = true;
						idduan++;
						// When SoInThayStatus is 1, slots follow the project's SN list from the
						// service: slot i+1 is the reading whose SN is the i-th serial, and the
						// inverter count is the list length. Otherwise every reading in the group
						// is counted and fills the next slot in order.
						if (pr.SoInThayStatus == 1)
						{
                            pr.listIdDevice = new List<int>();
                            // listIdDevice is reset to a new empty list before the call and passed
                            // to it.
                            pr.listSN = await GetDataApiService.GetSNByIdProject(pr.IdProject.Value, pr.listIdDevice);
							if (pr.listSN != null)
							{
								soinveter += pr.listSN.Count;
								for (int i = 0; i < pr.listSN.Count; i++)
								{
									// An SN with no reading leaves its slot untouched. Only the
									// first reading with a matching SN is used.
									var tammm = tam.Where(p => p.SN == pr.listSN[i]);

									if (tammm != null && tammm.Count() > 0)
									{
										var itt = tammm.First();
										listHienThi.Add(itt);
										// Readings not stamped today are still listed, but they
										// set no slot values and add nothing to PAC or PInverter.
										if (itt.Datetime.Value.Date == DateTime.Now.Date)
										{
											// Name_dv above 1000 carries a capacity in its last
											// three digits, so 1050 adds 50. Any reading without
											// that form clears iscapnhat, which stops the
											// project's CongXuatInverter from being replaced.
											if (itt.Name_dv != null && itt.Name_dv > 1000)
											{
												congsuatinverter += itt.Name_dv.Value % 1000;
											}
											else
											{
												iscapnhat = false;
											}
											PInverter += itt.Name_dv.Value % 1000;
											PAC += itt.Pac.Value;
											// The slot percentage is Pac / 10 / CongSuatIn, capped
											// at 99. For example, Pac 5000 with CongSuatIn 50
											// gives 10.
											double rdom = itt.Pac.Value / 10 / itt.CongSuatIn;
											if (rdom > 99)
											{
												rdom = 99;
											}
											// The summary is written through a string indexer, so
											// slot n uses keys such as "Pac1", "id1" and "CX1" for
											// n = 1.
											pr["Pac" + (i + 1).ToString()] = rdom;
											if (itt.Temp > pr.Temp)
											{
												pr.Temp = itt.Temp.Value;
											}
											pr["id" + (i + 1).ToString()] = itt.IdDevice.Value;
											pr["CX" + (i + 1).ToString()] = itt.CongSuatIn;

											// The checks run in this order, and the first match
											// sets the slot: a reading older than 10 minutes
											// (network loss, light gray), fault code 65535
											// (inverter link lost, gray), any other positive fault
											// (red, looked up through GetMaLoi), a positive status
											// (warning, Dark, Type 1), and otherwise normal.
											var tgstamp = itt.Datetime.Value - DateTime.Now;
											if (tgstamp.TotalMinutes < -10)
											{
												// Only the first slot adds a network-loss entry, so
												// a project whose whole group is stale yields one
												// list entry and not one per inverter.
												if (i == 0)
												{
													var ggg = new WebApi.Entities.BangMaLoi();
													ggg.TenLoiTT = "Mất kết nối mạng";
													ggg.MoTa = "Kiểm tra lại kết nối internet, kiểm tra lại hệ thống có bị ngắt điện, kiểm tra lại dây nối và thiết bị truyền thông";
													ggg.MaLoiTT = 11111111;
													ggg.project = pr;
													ggg.pac = 0;
													ggg.Type = 2;
													ggg.data = itt;
													ggg.IdDevice = itt.IdDevice.Value;
													ggg.ColorError = Xamarin.Forms.Color.LightGray;
													ggg.date = itt.Datetime.Value;
													Bangloihientai.Add(ggg);
												}

												pr["color" + (i + 1).ToString()] = Xamarin.Forms.Color.LightGray;
												pr["IN" + (i + 1).ToString()] = true;
												pr["F" + (i + 1).ToString()] = true;

												pr["TextF" + (i + 1).ToString()] = itt.IdDevice + " ➔ Mất kết nối mạng";
											}
											else
											{
												if (itt.Fault_Code == 65535)
												{


													var ggg = new WebApi.Entities.BangMaLoi();
													ggg.TenLoiTT = "Mất kết nối Inverter";
													ggg.MoTa = "Kiểm tra lại dây nối và thiết bị truyền thông với Inverter";
													ggg.MaLoiTT = 65535;
													ggg.project = pr;
													ggg.pac = 0;
													ggg.Type = 2;
													ggg.data = itt;
													ggg.IdDevice = itt.IdDevice.Value;
													ggg.ColorError = Xamarin.Forms.Color.Gray;
													ggg.date = itt.Datetime.Value;
													Bangloihientai.Add(ggg);
													pr["color" + (i + 1).ToString()] = Xamarin.Forms.Color.Gray;
													pr["IN" + (i + 1).ToString()] = true;
													pr["F" + (i + 1).ToString()] = true;

													pr["TextF" + (i + 1).ToString()] = itt.IdDevice + " ➔ Mất kết nối Inverter";

												}
												else
												{
													// Fault entries come from GetMaLoi and warnings from
													// GetStatus, and both are then given the project,
													// the reading and its time. Faults are marked Type
													// 2, warnings Type 1.
													if (itt.Fault_Code > 0)
													{
														var maLoi = GetDataApiService.GetMaLoi(itt.Fault_Code.Value);
														maLoi.ColorError = Xamarin.Forms.Color.Red;
														maLoi.pac = itt.Pac;
														maLoi.project = pr;
														maLoi.data = itt;
														maLoi.Type = 2;
														maLoi.date = itt.Datetime.Value;
														maLoi.IdDevice = itt.IdDevice.Value;
														Bangloihientai.Add(maLoi);

														pr["color" + (i + 1).ToString()] = Xamarin.Forms.Color.Red;
														pr["IN" + (i + 1).ToString()] = true;
														pr["F" + (i + 1).ToString()] = true;

														pr["TextF" + (i + 1).ToString()] = itt.IdDevice + " ➔ " + itt.GetMaLoi().TenLoiTT;
													}
													else
													{
														if (itt.Status > 0)
														{
															var trangThai = GetDataApiService.GetStatus(itt.Status.Value);
															trangThai.ColorError = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Dark"];
															trangThai.Type = 1;
															trangThai.date = itt.Datetime.Value;
															trangThai.project = pr;
															trangThai.data = itt;
															trangThai.pac = itt.Pac;
															trangThai.IdDevice = itt.IdDevice.Value;
															Bangloihientai.Add(trangThai);


															pr["color" + (i + 1).ToString()] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Dark"];
															pr["IN" + (i + 1).ToString()] = true;
															pr["F" + (i + 1).ToString()] = true;

															pr["TextF" + (i + 1).ToString()] = itt.IdDevice + " ➔ " + itt.GetStatus().TenLoiTT;
														}
														else
														{
															// F is false only in this normal case, which marks
															// the slot as having no fault text.
															pr["color" + (i + 1).ToString()] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"];
															pr["IN" + (i + 1).ToString()] = true;
															pr["F" + (i + 1).ToString()] = false;
														}

													}
												}
											}




											// Only fault-free readings that are not stale get
											// dimmed: alpha is scaled by the reading's share of
											// maxPac, with 0.1 as the floor. For example, a ratio
											// 0.5 of maxPac halves the alpha, and 0.05 becomes
											// 0.1.
											if (itt.Fault_Code == 0 && (Color)pr["color" + (i + 1).ToString()] != Xamarin.Forms.Color.LightGray)
											{

												if (itt.Pac.Value / itt.CongSuatIn / maxPac > 0.1)
												{
													pr["color" + (i + 1).ToString()] = ((Color)pr["color" + (i + 1).ToString()]).MultiplyAlpha(itt.Pac.Value / itt.CongSuatIn / maxPac);
												}
												else
												{
													pr["color" + (i + 1).ToString()] = ((Color)pr["color" + (i + 1).ToString()]).MultiplyAlpha(0.1);

												}
											}
										}
									}
								}
							}
						}
						else
						{
							// count advances only for readings stamped today, so slots stay packed
							// with no gaps from older readings.
							int count = 0;
							foreach (var itt in tam)
							{
								soinveter += 1;
								{


									listHienThi.Add(itt);
									// Same per-reading logic as the SN-list path above. Slot
									// numbers come from count, and here the network-loss entry is
									// added for the first of today's readings.
									if (itt.Datetime.Value.Date == DateTime.Now.Date)
									{
										if (itt.Name_dv != null && itt.Name_dv > 1000)
										{
											congsuatinverter += itt.Name_dv.Value % 1000;
										}
										else
										{
											iscapnhat = false;
										}
										PAC += itt.Pac.Value;
										PInverter += itt.Name_dv.Value % 1000;
										double rdom = itt.Pac.Value / 10 / itt.CongSuatIn;
										if (rdom > 99)
										{
											rdom = 99;
										}
										pr["Pac" + (count + 1).ToString()] = rdom;
										if (itt.Temp > pr.Temp)
										{
											pr.Temp = itt.Temp.Value;
										}
										pr["id" + (count + 1).ToString()] = itt.IdDevice.Value;
										pr["CX" + (count + 1).ToString()] = itt.CongSuatIn;

										var tgstamp = itt.Datetime.Value - DateTime.Now;
										if (tgstamp.TotalMinutes < -10)
										{
											if (count == 0)
											{

												var ggg = new WebApi.Entities.BangMaLoi();
												ggg.TenLoiTT = "Mất kết nối mạng";
												ggg.MoTa = "Kiểm tra lại kết nối internet, kiểm tra lại hệ thống có bị ngắt điện, kiểm tra lại dây nối và thiết bị truyền thông";
												ggg.MaLoiTT = 11111111;
												ggg.pac = 0;
												ggg.Type = 2;
												ggg.date = itt.Datetime.Value;
												ggg.IdDevice = itt.IdDevice.Value;
												ggg.project = pr;
												ggg.data = itt;
												ggg.ColorError = Xamarin.Forms.Color.LightGray;
												Bangloihientai.Add(ggg);
											}
											pr["color" + (count + 1).ToString()] = Xamarin.Forms.Color.LightGray;
											pr["IN" + (count + 1).ToString()] = true;
											pr["F" + (count + 1).ToString()] = true;

											pr["TextF" + (count + 1).ToString()] = itt.IdDevice + " ➔ Mất kết nối mạng";
										}
										else
										{
											if (itt.Fault_Code == 65535)
											{


												var ggg = new WebApi.Entities.BangMaLoi();
												ggg.TenLoiTT = "Mất kết nối inverter";
												ggg.MoTa = "Kiểm tra lại dây nối và thiết bị truyền thông với Inverter";
												ggg.MaLoiTT = 65535;
												ggg.pac = 0;
												ggg.Type = 2;
												ggg.date = itt.Datetime.Value;
												ggg.project = pr;
												ggg.data = itt;
												ggg.IdDevice = itt.IdDevice.Value;
												ggg.ColorError = Xamarin.Forms.Color.Gray;
												Bangloihientai.Add(ggg);
												pr["color" + (count + 1).ToString()] = Xamarin.Forms.Color.Gray;
												pr["IN" + (count + 1).ToString()] = true;
												pr["F" + (count + 1).ToString()] = true;

												pr["TextF" + (count + 1).ToString()] = itt.IdDevice + " ➔ Mất kết nối Inverter";

											}
											else
											{
												if (itt.Fault_Code > 0)
												{
													var maLoi = GetDataApiService.GetMaLoi(itt.Fault_Code.Value);
													maLoi.ColorError = Xamarin.Forms.Color.Red;
													maLoi.Type = 2;
													maLoi.project = pr;
													maLoi.data = itt;
													maLoi.date = itt.Datetime.Value;
													maLoi.IdDevice = itt.IdDevice.Value;
													maLoi.pac = itt.Pac;
													Bangloihientai.Add(maLoi);
													pr["color" + (count + 1).ToString()] = Xamarin.Forms.Color.Red;
													pr["IN" + (count + 1).ToString()] = true;
													pr["F" + (count + 1).ToString()] = true;

													pr["TextF" + (count + 1).ToString()] = itt.IdDevice + " ➔ " + itt.GetMaLoi().TenLoiTT;
												}
												else
												{
													if (itt.Status > 0)
													{
														var trangThai = GetDataApiService.GetStatus(itt.Status.Value);
														trangThai.ColorError = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Dark"];
														trangThai.Type = 1;
														trangThai.project = pr;
														trangThai.data = itt;
														trangThai.date = itt.Datetime.Value;
														trangThai.IdDevice = itt.IdDevice.Value;
														trangThai.pac = itt.Pac;
														Bangloihientai.Add(trangThai);
														pr["color" + (count + 1).ToString()] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Dark"];
														pr["IN" + (count + 1).ToString()] = true;
														pr["F" + (count + 1).ToString()] = true;

														pr["TextF" + (count + 1).ToString()] = itt.IdDevice + " ➔ " + itt.GetStatus().TenLoiTT;
													}
													else
													{
														pr["color" + (count + 1).ToString()] = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"];
														pr["IN" + (count + 1).ToString()] = true;
														pr["F" + (count + 1).ToString()] = false;
													}
												}
											}
										}
										if (itt.Fault_Code == 0 && (Color)pr["color" + (count + 1).ToString()] != Xamarin.Forms.Color.LightGray)
										{
											if (itt.Pac.Value / itt.CongSuatIn / maxPac > 0.1)
											{
												pr["color" + (count + 1).ToString()] = ((Color)pr["color" + (count + 1).ToString()]).MultiplyAlpha(itt.Pac.Value / itt.CongSuatIn / maxPac);
											}
											else
											{

												pr["color" + (count + 1).ToString()] = ((Color)pr["color" + (count + 1).ToString()]).MultiplyAlpha(0.1);
											}
										}
                                        count++;
									}
								}
							}
							// The measured inverter capacity replaces CongXuatInverter only in
							// this path, and only when every reading of today carried a Name_dv
							// above 1000.
							if (iscapnhat)
							{
								if (pr.CongXuatInverter != congsuatinverter)
								{
									pr.CongXuatInverter = congsuatinverter;
								}
							}
						}

						// The project's status comes from its newest reading. If even that is more
						// than 10 minutes old, the whole project counts as a network loss
						// (Fault_code 2), and the readings are added to loimorong, filtered by
						// listSN when that list exists.
						var tgs = tam.Max(p => p.Datetime.Value);
						var tgst = tgs - DateTime.Now;
						if (tgst.TotalMinutes < -10)
						{
							if (pr.listSN != null)
							{
								loimorong += tam.Where(p => pr.listSN.Contains(p.SN)).Count();
							}
							else
							{
								loimorong += tam.Count();
							}
							if (pr != null)
							{
								pr.Fault_code = 2;
							}
							// The age label uses the largest whole unit. For example, 150 minutes
							// gives hours 2 and "2h", and 3000 minutes gives days 2 and "2d".
							var timespan = DateTime.Now - tgs;
							long minutes = (long)timespan.TotalMinutes;
							long hours = minutes / 60;
							long day = hours / 24;
							if(day>0)
                            {
								pr.ThoiGianTruoc = day.ToString() + "d " + AppResources.ago;
							}else if(hours>0)
                            {
								pr.ThoiGianTruoc = hours.ToString() + "h " + AppResources.ago;
							}
							else if(minutes>0)
                            {
								pr.ThoiGianTruoc = minutes.ToString() + "m " + AppResources.ago;
							}
						}
						else
						{
							// A non-null but empty SN list falls to the unfiltered branch below,
							// so all readings in the group count.
							if (pr.listSN != null && pr.listSN.Count > 0)
							{
								// Fault code 65535 is counted as an inverter link loss, not as a
								// fault. Status 65535 is excluded from warnings.
								int loi = tam.Where(p => p.Fault_Code > 0 && p.Fault_Code != 65535 && pr.listSN.Contains(p.SN)).Count();
								int mangg = tam.Where(p => p.Fault_Code == 65535 && pr.listSN.Contains(p.SN)).Count();
								int statuss = tam.Where(p => p.Status > 0 && p.Status != 65535 && pr.listSN.Contains(p.SN)).Count();
								// Priority is fault (1), then inverter link loss (4), then warning
								// (3), then normal (5). Link losses are still added to loimorong
								// when faults are also present, but warnings are then not counted.
								if (loi > 0)
								{
									if (pr != null)
									{
										pr.Fault_code = 1;
									}
									soloi += loi;

									loimorong += mangg;
								}
								else if (mangg > 0)
								{
									loimorong += mangg;
									if (pr != null)
									{
										pr.Fault_code = 4;
									}
								}
								else if (statuss > 0)
								{
									// The warning total grows by the number of warning readings
									// plus one for the project.
									sostatus++;
									if (pr != null)
									{
										pr.Fault_code = 3;
									}
									sostatus += statuss;
								}
								else
								{
									pr.Fault_code = 5;
								}
							}
							else
							{
								// Same classification as above, without filtering by serial
								// number.
								int loi = tam.Where(p => p.Fault_Code > 0 && p.Fault_Code != 65535).Count();
								int mangg = tam.Where(p => p.Fault_Code == 65535).Count();
								int statuss = tam.Where(p => p.Status > 0 && p.Status != 65535).Count();
								if (loi > 0)
								{
									if (pr != null)
									{
										pr.Fault_code = 1;
									}
									soloi += loi;

									loimorong += mangg;
								}
								else if (mangg > 0)
								{
									loimorong += mangg;
									if (pr != null)
									{
										pr.Fault_code = 4;
									}
								}
								else if (statuss > 0)
								{
									sostatus++;
									if (pr != null)
									{
										pr.Fault_code = 3;
									}
									sostatus += statuss;
								}
								else
								{
									pr.Fault_code = 5;
								}
							}
						}

					}
				}
			}

			// The power bar width is PAC / PInverter / 1000 * 100. For example, PAC 40000 with
			// PInverter 50 gives 80.
			bvNang.WidthRequest = (int)(PAC / PInverter / 1000 * 100);
			lbPac.Text = (PAC / 1000).ToString("N1");

			var var_Chart = new BarChart();
			// One bar per detail yield row. The axis top is at least hnangKyVong * 120, so with
			// hnangKyVong 4 the axis reaches 480 unless some bar is larger.
			var_Chart.Entries = lissanluongChiTiet.Select(CreateEntryChiTiet);
			if(lissanluongChiTiet!=null && lissanluongChiTiet.Count > 0)
            {
				var max = lissanluongChiTiet.Max(p => p.SanLuong);
				if(max< hnangKyVong*120)
                {
					var_Chart.MaxValue = (float)hnangKyVong * 120;
				}
				else
                {
					var_Chart.MaxValue = (float)max;
				}
			}			
			var_Chart.BackgroundColor = SKColors.Transparent;
			var_Chart.Margin = 1;
			var_Chart.LabelTextSize = 50;
			oxyplot.Chart = var_Chart;
			var var_Chart2 = new RadialGaugeChart();
			var_Chart2.BackgroundColor = SKColor.Empty;
			var_Chart2.LabelTextSize = 25;
			// The fault gauge's full scale is the inverter count gathered above.
			var_Chart2.MaxValue = soinveter;


			var var_Chart3 = new RadialGaugeChart();
			var_Chart3.BackgroundColor = SKColor.Empty;
			var_Chart3.LabelTextSize = 25;
			// Actual hours are total yield divided by total panel capacity. For example, 2000 over
			// 500 gives 4.0h, shown next to the expected hnangKyVong.
			double pt = (lissanluong.Sum(p => p.SanLuong) / lissanluong.Sum(p => p.CongXuatPin.Value));
			var entries2 = new List<Entry>();
			entries2.Add(new Entry((float)hnangKyVong)
			{
				Color = SKColor.Parse(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"]).ToHex())
			});
			lbkyvong.Text = hnangKyVong.ToString("F1")+"h";
			entries2.Add(new Entry((float)pt)
			{
				Color = SKColor.Parse("#D8762B")
			});
			lbthucte.Text = pt.ToString("F1") + "h";

			var entries = new List<Entry>();
			entries.Add(new Entry((float)soloi)
			{
				Color = SKColor.Parse("#EC2629"),
				TextColor = SKColor.Parse("#EC2629"),
				Label = AppResources.loitb,
				ValueLabel = soloi.ToString(),
			});
			entries.Add(new Entry((float)loimorong)
			{
				Color = SKColor.Parse("#6D6D6D"),
				TextColor = SKColor.Parse("#6D6D6D"),
				Label = AppResources.loimang,
				ValueLabel = loimorong.ToString()
			});

			entries.Add(new Entry((float)sostatus)
			{
				Color = SKColor.Parse("#D8762B"),
				TextColor = SKColor.Parse("#D8762B"),
				Label = AppResources.canhbao,
				ValueLabel = sostatus.ToString(),
			});
			// Stable inverters are whatever remains of the inverter count after faults, network
			// and link losses, and warnings.
			int ondinh = soinveter - sostatus - soloi - loimorong;
			entries.Add(new Entry((float)ondinh)
			{
				Color = SKColor.Parse(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"]).ToHex()),
				TextColor = SKColor.Parse(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DarkBackgroundBrush"]).ToHex()),
				Label = AppResources.ondinh,
				ValueLabel = ondinh.ToString()
			});
			// The two comparison entries are sorted by value, so their order in the gauge depends
			// on which one is smaller.
			entries2 = entries2.OrderBy(p => p.Value).ToList();
			var_Chart3.Entries = entries2;
			var_Chart2.Entries = entries;
			chartloi.Chart = var_Chart2;

			chartpercent.Chart = var_Chart3;



			// Sorting by Fault_code puts faulty projects (1) first and normal ones (5) last.
			loaddatahientai = lissanluong.OrderBy(p => p.Fault_code);

			// Re-applies the current selection to the freshly built data.
			SetLuaChon(luachon);


		}

	}
}

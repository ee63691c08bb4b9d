/*
 * Drives a page that shows one plant's capacity and its output-limiting schedules, and lets the
 * operator post new schedules or delete existing ones. The constructor stores the project, fills
 * the pickers and runs LoadLich, which fetches the plant-level and inverter-level schedules into
 * one collection and passes it to SetTypeGiam to bind the list. Button_Clicked reads the date, the
 * from/to times and the number in eMaxp, turns a percentage cut into a watt limit where needed,
 * posts it through GetDataApiService and reloads. The list's ItemsSource is shared state:
 * pickerBieudo2_Unfocused casts it back, so LoadLich must have run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bikr;
using WebApi.Entities;
using WpfApplication1.GetDataApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace testxamarin
{
	[DesignTimeVisible(false)]
	public partial class MyPage : ContentPage
	{
		private readonly IRideRepository repository = new SampleRideRepository();

		public IEnumerable<RideItemViewModel> Rides =>
			repository.GetAll().Select(x =>
				new RideItemViewModel());

		public IEnumerable<Ride> LastRides =>
			repository.GetAll().Take(31);
		private List<DeviceLog> listDevicelog = new List<DeviceLog>();

		private ProjectSanLuongModel project;
		/// <summary>
		/// The project must be stored before LoadLich runs, and InitializeComponent must run before
		/// any named control is touched.
		/// </summary>
		public MyPage(ProjectSanLuongModel p)
		{
			project = p;
			InitializeComponent();
			pickerBieudo2.Items.Add(Resx.AppResources.giamtheopmax);
			pickerBieudo2.Items.Add(Resx.AppResources.giamtheophantram);
			pickchonloai.Items.Add(Resx.AppResources.giamtheoduan);
			pickchonloai.Items.Add(Resx.AppResources.giamtheoinverter);
			lbTenDuAn.Text = p.TenDuAn;
			// CongXuatInverter is shown as a kW figure, and later code multiplies it by 1000 to
			// get watts.
			lbCongXuat.Text = Resx.AppResources.congsuatpin + " :" + p.CongXuatPinString + " | " + Resx.AppResources.congsuatinverter + " :" + p.CongXuatInverter.Value.ToString("N0") + "kW";
			SizeChanged += MainPage_SizeChanged;
			LoadLich();
			pickchonloai.SelectedIndex = 0;
			pickerBieudo2.SelectedIndex = 0;
			pickchonloai_Unfocused(null, null);
			// Only the non-zero values among the fourteen indexed id slots become inverter
			// choices, and they keep their slot order.
			for (int i = 1; i <= 14; i++)
			{
				if ((int)project["id" + i] > 0)
				{
					pickchonin.Items.Add(project["id" + i].ToString());
				}
			}
			// Runs SetTypeGiam again with the index that was just set to 0, so the labels and rows
			// match the max-power mode.
			pickerBieudo2_Unfocused(null, null);
		}

		void MainPage_SizeChanged(object sender, EventArgs e)
		{

		}
		void datepicker_DateSelected(object sender, DateChangedEventArgs e)
		{
		}

		/// <summary>
		/// Merges the plant's schedules and its inverter schedules into one collection. A null
		/// plant list becomes an empty collection, so inverter rows still show.
		/// </summary>
		void LoadLich()
		{
			var listlich = GetDataApiService.GetListLichByIdProject(project.IdProjectString);
			var listlichinverter = GetDataApiService.GetListLichByIdProjectInverter(project.IdProjectString);
			if (listlich == null)
			{
				listlich = new System.Collections.ObjectModel.ObservableCollection<LichCatGiam>();
			}
			if (listlichinverter != null)
			{
				foreach (var t in listlichinverter)
				{
					listlich.Add(t);
				}
			}
			SetTypeGiam(listlich, pickerBieudo2.SelectedIndex);
		}

		async void Button_Clicked(object sender, EventArgs e)
		{
			bool action = await DisplayAlert("system Message", Resx.AppResources.banmuonthemlichcatgiam, "Yes", "No");
			if (!action)
			{
				eMaxp.Text = null;
				return;
			}
			// The span must lie within the day chosen in dpNgay, the end must be later than the
			// start, and eMaxp must hold a number. Otherwise nothing is posted and no message is
			// shown.
			if (eMaxp.Text != null && eMaxp.Text.Length > 0 && tpDen.Time > tpTu.Time && double.TryParse(eMaxp.Text, out double so))
			{
				if (pickchonloai.SelectedIndex == 0)
				{
					if (pickerBieudo2.SelectedIndex == 0)
					{
						DateTime? dtTu = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpTu.Time.Hours, tpTu.Time.Minutes, 0);
						DateTime? dtDen = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpDen.Time.Hours, tpDen.Time.Minutes, 0);
						// A decimal limit is cut to whole watts.
						int? maxp = (int)so;
						// A limit under 1000 W needs a second confirmation before it is posted.
						if (maxp < 1000)
						{
							action = await DisplayAlert("system Message", Resx.AppResources.banmuonthaphon1000, "Yes", "No");
							if (!action)
							{
								return;
							}
						}

						GetDataApiService.PostLichCatGiam(project.IdProjectString, dtTu.Value, dtDen.Value, maxp.Value, (int)project.CongXuatInverter.Value * 1000, null);
						LoadLich();
					}
					else
					{
						if (project == null)
						{
							await DisplayAlert("system Message", Resx.AppResources.loiloadthongtinduan, "Yes");
							return;
						}
						DateTime? dtTu = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpTu.Time.Hours, tpTu.Time.Minutes, 0);
						DateTime? dtDen = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpDen.Time.Hours, tpDen.Time.Minutes, 0);

						double? phantram = double.Parse(eMaxp.Text);

						// Capacity in watts, reduced by the percentage. Example: a 50 kW inverter
						// capacity gives 50000 W, and a 20% cut gives 50000 × 80 / 100 = 40000 W.
						// A cut above 100% posts 0 W.
						var congxuatoff = project.CongXuatInverter.Value * 1000;
						// Cuts above 90% need confirmation. Cuts above 100% are still confirmed
						// first and then clamped to zero.
						if (phantram > 90)
						{
							action = await DisplayAlert("system Message", Resx.AppResources.cathon90, "Yes", "No");
							if (!action)
							{
								return;
							}
						}
						if (phantram > 100)
						{
							congxuatoff = 0;
						}
						else
						{
							congxuatoff *= (100 - phantram.Value) / 100;
						}
						GetDataApiService.PostLichCatGiam(project.IdProjectString, dtTu.Value, dtDen.Value, (int)congxuatoff, (int)project.CongXuatInverter.Value * 1000, null);
						LoadLich();
					}
				}
				else
				{
					if (pickchonin.SelectedItem == null)
					{
						await DisplayAlert("system Message", Resx.AppResources.vuilongchonin, "Yes");
						return;
					}
					if (pickerBieudo2.SelectedIndex == 0)
					{
						DateTime? dtTu = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpTu.Time.Hours, tpTu.Time.Minutes, 0);
						DateTime? dtDen = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpDen.Time.Hours, tpDen.Time.Minutes, 0);
						int? maxp = (int)so;
						// The picker text is the inverter id taken from a non-zero id slot.
						var idinverter = int.Parse(pickchonin.SelectedItem.ToString());
						// The CX capacity slot is the one whose id slot holds the picked id, since
						// zero id slots are left out of the picker. Capacity is in kW and is
						// multiplied by 1000 below.
						int cxin = (int)project["CX" + Enumerable.Range(1, 14).First(i => project["id" + i].ToString() == pickchonin.SelectedItem.ToString())];

						GetDataApiService.PostLichCatGiam(project.IdProjectString, dtTu.Value, dtDen.Value, maxp.Value, cxin * 1000, idinverter);
						LoadLich();
					}
					else
					{
						DateTime? dtTu = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpTu.Time.Hours, tpTu.Time.Minutes, 0);
						DateTime? dtDen = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpDen.Time.Hours, tpDen.Time.Minutes, 0);

						double? phantram = double.Parse(eMaxp.Text);
						var idinverter = int.Parse(pickchonin.SelectedItem.ToString());
						int cxin = (int)project["CX" + Enumerable.Range(1, 14).First(i => project["id" + i].ToString() == pickchonin.SelectedItem.ToString())];
						double congxuatoff = cxin * 1000;
						if (phantram > 90)
						{
							action = await DisplayAlert("system Message", Resx.AppResources.cathon90, "Yes", "No");
							if (!action)
							{
								return;
							}
						}
						if (phantram > 100)
						{
							congxuatoff = 0;
						}
						else
						{
							congxuatoff *= (100 - phantram.Value) / 100;
						}
						GetDataApiService.PostLichCatGiam(project.IdProjectString, dtTu.Value, dtDen.Value, (int)congxuatoff, cxin * 1000, idinverter);
						LoadLich();
					}
				}
			}
		}
		void chartView_SizeChanged(object sender, EventArgs e)
		{

		}
		/// <summary>
		/// Pull-to-refresh refetches all schedules and then clears the spinner itself.
		/// </summary>
		void listview_Refreshing(object sender, EventArgs e)
		{
			LoadLich();
			listview.IsRefreshing = false;
		}
		/// <summary>
		/// Posts a plant-wide max-power limit at once, without the confirmations that
		/// Button_Clicked asks for.
		/// </summary>
		void Handle_SlideCompleted(object sender, System.EventArgs e)
		{
			if (eMaxp.Text != null && eMaxp.Text.Length > 0 && tpDen.Time > tpTu.Time && double.TryParse(eMaxp.Text, out double so))
			{
				DateTime? dtTu = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpTu.Time.Hours, tpTu.Time.Minutes, 0);
				DateTime? dtDen = new DateTime(dpNgay.Date.Year, dpNgay.Date.Month, dpNgay.Date.Day, tpDen.Time.Hours, tpDen.Time.Minutes, 0);
				int? maxp = (int)so;
				GetDataApiService.PostLichCatGiam(project.IdProjectString, dtTu.Value, dtDen.Value, maxp.Value, (int)project.CongXuatInverter.Value * 1000, null);
				LoadLich();
			}
		}
		void MenuItem_Clicked(object sender, EventArgs e)
		{
			// get selected item from binding context
			var menuItem = sender as MenuItem;
			if (menuItem != null)
			{
				var lich = menuItem.CommandParameter as LichCatGiam;
				if (lich != null)
				{
					// The list reloads only when the delete call returns non-null.
					if (GetDataApiService.DeleteLichById(lich.Id) != null)
					{
						LoadLich();
					}
				}
			}
		}

		async void ToolbarItem_Clicked(object sender, System.EventArgs e)
		{
			SettingPf setpf = new SettingPf();
			await Navigation.PushAsync(setpf);
		}

		/// <summary>
		/// Stamps every schedule with the current mode and attaches a copy of the project's name
		/// and capacities. The row bindings such as TitleGiam and MaxPString can then format values
		/// per mode.
		/// </summary>
		void SetTypeGiam(System.Collections.ObjectModel.ObservableCollection<LichCatGiam> listlich, int selectindex)
		{
			foreach (var t in listlich)
			{
				t.typeGiam = selectindex;
				if (project != null)
				{
					t.project = new Project();
					t.project.IdProjectString = project.IdProjectString;
					t.project.TenDuAn = project.TenDuAn;
					t.project.CongXuatInverter = project.CongXuatInverter;
					t.project.CongXuatPin = project.CongXuatPin;
				}
			}
			// Clearing ItemsSource first makes the ListView rebuild its rows even when the same
			// collection instance is assigned again.
			listview.ItemsSource = null;
			listview.ItemsSource = listlich;

			if (selectindex == 0)
			{
				lpMaxP.Text = "Max P";
				eMaxp.Placeholder = Resx.AppResources.maxcongsuat;
			}
			else
			{
				lpMaxP.Text = Resx.AppResources.giamper;
				eMaxp.Placeholder = Resx.AppResources.phantramcatgiam;
			}
		}
		void pickerBieudo2_Unfocused(object sender, FocusEventArgs e)
		{

			// The cast depends on LoadLich having bound an ObservableCollection to the list.
			// Otherwise the cast gets null and SetTypeGiam cannot loop over it.
			SetTypeGiam((System.Collections.ObjectModel.ObservableCollection<LichCatGiam>)listview.ItemsSource, pickerBieudo2.SelectedIndex);
		}
		void pickchonloai_Unfocused(object sender, FocusEventArgs e)
		{
			// Index 0 means a plant-wide limit, so the inverter picker and its label are hidden.
			if (pickchonloai.SelectedIndex == 0)
			{
				pickchonin.IsVisible = false;
				lpInverter.IsVisible = false;
			}
			else
			{
				pickchonin.IsVisible = true;
				lpInverter.IsVisible = true;
			}
		}
	}
}

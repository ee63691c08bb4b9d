/*
 * Builds an equipment list page. The constructor fills two filter pickers from localized
 * resources, sets the header labels and binds a fixed in-memory list of eight devices to the list
 * view. The header's arrow button shows or hides the filter frame. The toolbar button pushes a
 * continuous scan page, and each row's Delete context action passes its bound item to
 * MenuItem_Clicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microcharts;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Xamarin.Forms;

namespace testxamarin
{
	[DesignTimeVisible(false)]
	public partial class AssetManagerment : ContentPage
	{
		List<WebApi.Entities.DeviceLog> listDevicelog;
		List<WebApi.Entities.QuanLyThietBi> listthietbi;
		WpfApplication1.GetDataApi.ProjectSanLuongModel project;
		Sample.Forms.CustomContinuousScanPage contiPage;
		ZXing.Net.Mobile.Forms.ZXingScannerPage scanPage;
		readonly Bikr.IRideRepository repository = new Bikr.SampleRideRepository();
		/// <summary>
		/// Deferred query: each read calls repository.GetAll() again and creates one new view model
		/// per ride, without passing the ride into it.
		/// </summary>
		public IEnumerable<RideItemViewModel> Rides => repository.GetAll()
			.Select(x => new RideItemViewModel());

		/// <summary>
		/// Yields at most the first 31 rides in GetAll order, or fewer if the repository holds
		/// fewer, and re-queries the repository on every read.
		/// </summary>
		public IEnumerable<Bikr.Ride> LastRides => repository.GetAll().Take(31);

		public AssetManagerment(WpfApplication1.GetDataApi.ProjectSanLuongModel p)
		{
			InitializeComponent();
			pickerBieudo2.Items.Add(Resx.AppResources.giamtheopmax);
			pickerBieudo2.Items.Add(Resx.AppResources.giamtheophantram);

			pickchonloai.Items.Add(Resx.AppResources.giamtheoduan);
			pickchonloai.Items.Add(Resx.AppResources.giamtheoinverter);

			lbTenDuAn.Text = "Assetmanagerment";
			lbCongXuat.Text = "Sample Plant";
			listthietbi = new List<WebApi.Entities.QuanLyThietBi>();
			listthietbi.Add(new WebApi.Entities.QuanLyThietBi("Tam Pin Ja 410", "123543242354", "Sample Plant", "Tam Pin"));
			listthietbi.Add(new WebApi.Entities.QuanLyThietBi("Tam Pin Ja 410", "123543232354", "Sample Plant", "Tam Pin"));
			listthietbi.Add(new WebApi.Entities.QuanLyThietBi("Tam Pin Ja 410", "123463242354", "Sample Plant", "Tam Pin"));
			listthietbi.Add(new WebApi.Entities.QuanLyThietBi("Tam Pin Ja 410", "335443242354", "Sample Plant", "Tam Pin"));

			listthietbi.Add(new WebApi.Entities.QuanLyThietBi("Inverter SMA 110", "214352523", "Sample Plant", "Inverter"));
			listthietbi.Add(new WebApi.Entities.QuanLyThietBi("Inverter SMA 110", "214352526", "Sample Plant", "Inverter"));
			listthietbi.Add(new WebApi.Entities.QuanLyThietBi("Inverter SMA 110", "214352524", "Sample Plant", "Inverter"));
			listthietbi.Add(new WebApi.Entities.QuanLyThietBi("Inverter SMA 110", "214352525", "Sample Plant", "Inverter"));
			// ItemsSource gets a plain List, so later Add or Remove calls on listthietbi don't
			// update the view unless ItemsSource is assigned again.
			listview.ItemsSource = listthietbi;
		}
		void MainPage_SizeChanged(object sender, EventArgs e)
		{

		}
		void datepicker_DateSelected(object sender, DateChangedEventArgs e)
		{

		}
		private async void Button_Clicked(object sender, EventArgs e)
		{
		}
		private void chartView_SizeChanged(object sender, EventArgs e)
		{

		}
		private void listview_Refreshing(object sender, EventArgs e)
		{
			
		}
		private void Handle_SlideCompleted(object sender, EventArgs e)
		{
		
		}
		void MenuItem_Clicked(object sender, System.EventArgs e)
		{
			var mi = sender as MenuItem;
			// Does nothing unless the sender is a MenuItem and its CommandParameter is the row's
			// bound device; that device is then taken out of listthietbi and the list rebound.
			if (mi != null)
			{
				var thietbi = mi.CommandParameter as WebApi.Entities.QuanLyThietBi;
				if (thietbi != null)
				{
					listthietbi.Remove(thietbi);
					listview.ItemsSource = null;
					listview.ItemsSource = listthietbi;
				}
			}
		}

		private async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
			// Each tap creates a new scan page and overwrites the previous reference; PushAsync
			// needs this page to be hosted inside a NavigationPage.
			contiPage = new Sample.Forms.CustomContinuousScanPage();
			await Navigation.PushAsync(contiPage);
		}

		void pickerBieudo2_Unfocused(object sender, FocusEventArgs e)
		{
		}

		void pickchonloai_Unfocused(object sender, FocusEventArgs e)
		{
		}

		void Button_Clicked_1(object sender, EventArgs e)
		{
			// Flips the filter frame based on its current visibility: hiding it sets the button to
			// ▼, and showing it sets ▲.
			if (fAdvance.IsVisible)
			{
				fAdvance.IsVisible = false;
				bAdvance.Text = "▼";
			}
			else
			{
				bAdvance.Text = "▲";
				fAdvance.IsVisible = true;
			}
		}
	}
}

/*
 * Shows project locations as markers on a map and lets users act on a chosen marker. One
 * constructor plots every project in a list with no editing. The other plots a single project in
 * satellite view, then appends that project's saved markers fetched from GetDataApiService and
 * enables editing. In single-project mode, tapping the map drops one temporary marker with an
 * empty Label at the end of locations; btAdd saves it through the service, and btXoa deletes a
 * saved marker by the id kept in its ClassId. The marker last tapped is held in pinchon and read
 * by the direction, atlas and delete handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using WpfApplication1.GetDataApi;
using testxamarin.Resx;

namespace testxamarin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        /// <summary>
        /// Backs the map only in single-project mode; the list constructor binds a separate list,
        /// so this stays empty there and the Count guards below skip it.
        /// </summary>
        ObservableCollection<Pin> locations = new ObservableCollection<Pin>();
        /// <summary>
        /// True only for the single-project constructor; it gates map-click marker creation and the
        /// delete button.
        /// </summary>
        private bool isProject;
        private ProjectSanLuongModel project;
        /// <summary>
        /// Sender of the most recent MarkerClicked, cast to Pin by the handlers that use it; null
        /// until a marker is tapped.
        /// </summary>
        private object pinchon;
        public MapPage(ObservableCollection<ProjectSanLuongModel> list)
        {
            isProject = false;
            InitializeComponent();
            if (list == null || list.Count == 0)
                return;
            List<Pin> pins = new List<Pin>();
            // A decimal separator of "." makes parsing independent of the device culture, so
            // "10.76" reads as 10.76 even where the culture uses a comma.
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberGroupSeparator = ",";
            provider.NumberDecimalSeparator = ".";
            for (int i = 0; i < list.Count; i++)
            {
                // ViTri must split into exactly two parts, latitude then longitude; entries that
                // split any other way get no marker.
                string[] vitri = list[i].ViTri.Split(',');
                if (vitri != null && vitri.Length == 2)
                {
                    Position position = new Position(double.Parse(vitri[0], provider), double.Parse(vitri[1], provider));
                    Pin pin = new Pin()
                    {
                        Position = position,
                        Address = list[i].ThanhPho,
                        Label = list[i].TenDuAn
                    };
                    pins.Add(pin);
                }
            }
            if (pins.Count > 0)
                map.MoveToRegion(MapSpan.FromCenterAndRadius(pins[0].Position, Distance.FromMiles(300)));
            map.ItemsSource = pins;
            btAdd.IsVisible = false;
            btXoa.IsVisible = false;
        }

        public MapPage(ProjectSanLuongModel project)
        {
            isProject = true;
            this.project = project;
            InitializeComponent();
            if (project == null)
                return;
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberGroupSeparator = ",";
            provider.NumberDecimalSeparator = ".";

            string[] vitri = project.ViTri.Split(',');
            if (vitri != null && vitri.Length == 2)
            {
                locations.Add(new Pin()
                {
                    Position = new Position(double.Parse(vitri[0], provider), double.Parse(vitri[1], provider)),
                    Address = project.ThanhPho,
                    Label = project.TenDuAn
                });
            }
            map.MapType = MapType.Satellite;
            if (locations.Count > 0)
                map.MoveToRegion(MapSpan.FromCenterAndRadius(locations[0].Position, Distance.FromMiles(0.07)));
            map.ItemsSource = locations;
            btAdd.IsVisible = false;
            btXoa.IsVisible = false;
            // Runs without being awaited, so the constructor returns before saved markers arrive;
            // they appear on the map as they are added to the observable collection.
            Load();
        }

        private async void Load()
        {
            var pins = await GetDataApiService.GetListPin(project.IdProject.Value);
            if (pins != null && pins.Count > 0)
            {
                for (int i = 0; i < pins.Count; i++)
                {
                    // Saved markers follow the project's own marker, and ClassId keeps the service
                    // id as text for later deletion.
                    locations.Add(new Pin()
                    {
                        ClassId = pins[i].Id.ToString(),
                        Position = new Position(pins[i].Latitude.Value, pins[i].Longtitude.Value),
                        Address = "",
                        Label = pins[i].Label
                    });
                }
            }
        }

        private void OnButtonClicked(object sender, EventArgs e)
        {
            // Both view buttons share this handler; only the one whose text matches
            // AppResources.duong picks Street, and any other picks Satellite.
            if ((sender as Button).Text == AppResources.duong)
                map.MapType = MapType.Street;
            else
                map.MapType = MapType.Satellite;
        }        

        private void Pin_Clicked(object sender, EventArgs e)
        {
            pinchon = sender;
            btOpenMap.IsVisible = true;
            btOpenAtlas.IsVisible = true;
            btAdd.IsVisible = false;
            // Tapping a marker discards an unsaved temporary marker, which sits last and has an
            // empty Label; the index assumes map.Pins mirrors locations.
            if (locations != null && locations.Count > 0 && locations[map.Pins.Count - 1].Label == "")
            {
                locations.RemoveAt(map.Pins.Count - 1);
            }

            // Index 0 is the project's own marker, so it gets no delete button.
            if (isProject && map.Pins.IndexOf((Pin)pinchon) != 0)
            {
                btXoa.IsVisible = true;
            }
            else
            {
                btXoa.IsVisible = false;
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (pinchon != null)
            {
                NumberFormatInfo provider = new NumberFormatInfo();
                provider.NumberGroupSeparator = ",";
                provider.NumberDecimalSeparator = ".";

                Pin pin = (Pin)pinchon;
                // Example: latitude 10.5 and longitude 106.7 give "10.5,106.7", used both as the
                // place and as the map centre.
                string toado = pin.Position.Latitude.ToString(provider) + "," + pin.Position.Longitude.ToString(provider);
                await Launcher.OpenAsync("https://www.google.com/maps/place/+"+ toado + "/@"+toado);
            }
        }

        private async void btAdd_Clicked(object sender, EventArgs e)
        {
            // Only a temporary marker at the end can be saved, and only when project is set.
            if (map.Pins.Count > 0 && map.Pins[map.Pins.Count - 1].Label == "" && project != null)
            {
                var result = await DisplayPromptAsync("Mô tả ", "Nhập mô tả:", "OK", "Cancel");
                // Cancel returns null and an empty entry is refused, so neither case calls the
                // service.
                if (!string.IsNullOrEmpty(result))
                {
                    var pin = await GetDataApiService.AddPin(new WebApi.Entities.PinLuu()
                    {
                        Latitude = map.Pins[map.Pins.Count - 1].Position.Latitude,
                        Longtitude = map.Pins[map.Pins.Count - 1].Position.Longitude,
                        IdProject = project.IdProject,
                        Label = result
                    });
                    if (pin != null)
                    {
                        // The returned id makes the marker deletable, and the non-empty Label
                        // stops later clicks from discarding it.
                        locations[locations.Count - 1].ClassId = pin.Id.ToString();
                        locations[locations.Count - 1].Label = result;
                        btAdd.IsVisible = false;
                    }
                }
            }
        }

        private async void btOpenAtlas_Clicked(object sender, EventArgs e)
        {
            if (pinchon != null)
            {
                NumberFormatInfo provider = new NumberFormatInfo();
                provider.NumberGroupSeparator = ",";
                provider.NumberDecimalSeparator = ".";

                Pin pin = (Pin)pinchon;
                string toado = pin.Position.Latitude.ToString(provider) + "," + pin.Position.Longitude.ToString(provider);

                // The same coordinate pair fills both the s and c query parameters.
                var uri = new Uri("https://globalsolaratlas.info/detail?s=" + toado + "&m=site&c=" + toado + "&pv=small,180,10,1");

                try
                {
                    await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception)
                {
                    // An unexpected error occured. No browser may be installed on the device.
                }
            }
        }

        private async void btXoa_Clicked(object sender, EventArgs e)
        {
            if (pinchon != null)
            {
                int id;
                // The project's own marker has no ClassId, so the parse fails and nothing is sent.
                if (int.TryParse((pinchon as Pin).ClassId, out id))
                {
                    var r = await GetDataApiService.XoaPin(id);
                    // Only a result of 1 removes the marker locally; any other value leaves it
                    // shown.
                    if (r == 1)
                    {
                        locations.Remove((Pin)pinchon);
                        btXoa.IsVisible = false;
                    }
                }
            }
        }

        private void map_Unfocused(object sender, MapClickedEventArgs e)
        {
            // Hides the two marker actions, which need a tapped marker.
            btOpenMap.IsVisible = false;
            btOpenAtlas.IsVisible = false;
        }

        private void map_MapClicked(object sender, MapClickedEventArgs e)
        {
            btOpenMap.IsVisible = false;
            btOpenAtlas.IsVisible = false;
            btXoa.IsVisible = false;
            // Outside single-project mode a map tap only hides the buttons.
            if (isProject)
            {
                // Removing the old temporary marker first keeps at most one unsaved marker, and
                // keeps it last in locations.
                if (locations != null && locations.Count > 0 && locations[map.Pins.Count - 1].Label == "")
                {
                    locations.RemoveAt(map.Pins.Count - 1);
                }
                Pin pin = new Pin()
                {
                    Position = new Position(e.Position.Latitude, e.Position.Longitude),
                    Address = "",
                    Label = ""
                };
                btAdd.IsVisible = true;
                locations.Add(pin);
            }
        }
    }
}

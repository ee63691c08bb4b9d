// Stand-in for the Xamarin.Forms.Maps package (not served): only the members this app calls.
using System;

namespace Xamarin.Forms.Maps
{
    public enum PinType
    {
        Generic,
        Place
    }

    public class Pin : Element
    {
        /// <summary>
        /// New pins default to Place in this stub. In Xamarin.Forms.Maps the default is Generic.
        /// </summary>
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Place);

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));

        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        // What the platform map does when the marker is tapped; a host or test calls it to simulate one.
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }

        // Pins are equal when they show the same thing at the same place, as on the map.
        public override bool Equals(object obj) =>
            obj is Pin other && Label == other.Label && Address == other.Address && Type == other.Type && Position.Equals(other.Position);

        public override int GetHashCode() => HashCode.Combine(Label, Address, Type, Position);
    }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public class MapSpan
    {
        const double EarthRadiusKm = 6371;

        /// <summary>
        /// Only the upper limits are applied here, so a zero or negative span stays as given.
        /// Xamarin.Forms.Maps also raises each span to a small minimum of about one metre.
        /// </summary>
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(latitudeDegrees, 90.0);
            LongitudeDegrees = Math.Min(longitudeDegrees, 180.0);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        // The span holds a circle of the given radius around the centre.
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitude = radius.Meters / 1000 / EarthRadiusKm * 180 / Math.PI;
            double longitude = latitude / Math.Cos(center.Latitude * Math.PI / 180);
            return new MapSpan(center, 2 * latitude, 2 * longitude);
        }
    }
}

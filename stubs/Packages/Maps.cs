// Stand-in for Xamarin.Forms.Maps, which no registry here serves. Only the members the app calls:
// a view that holds its region and pins (nothing is drawn, no Xamarin.FormsMaps.Init needed).
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        /// <summary>
        /// Keeps both values as given; Xamarin.Forms.Maps clamps latitude to -90..90 and longitude
        /// to -180..180 here.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    public class MapSpan
    {
        public MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin
    {
        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        public PinType Type { get; set; }
    }

    public class Map : View
    {
        public Map(MapSpan region)
        {
            VisibleRegion = region;
        }

        public MapSpan VisibleRegion { get; }

        public IList<Pin> Pins { get; } = new List<Pin>();
    }
}

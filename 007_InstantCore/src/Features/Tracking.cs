/*
 * Holds the settings of a location-tracking feature: a URL, a fetch interval and mode, an optional
 * action, and an optional circular geofence given as centre latitude, longitude and radius. It can
 * be built from explicit values or from a dynamic object with matching member names. It measures
 * the great-circle distance from any point to the geofence centre.
 */
using System;
namespace InstantCore.Features
{
    public class Tracking : InstantFeature
    {
        public const string NAME = "Tracking";

        public enum FetchMode
        {
            Constant,
            WhenOpened
        }

        public double? Interval { get; private set; }
        public FetchMode Mode { get; private set; } = FetchMode.WhenOpened;
        public string Url { get; private set; }
        public double? GeofenceLatitude { get; private set; }
        public double? GeofenceLongitude { get; private set; }
        public double? GeofenceRadius { get; private set; }

        /// <summary>
        /// True only when latitude, longitude and radius are all set, so a partial geofence counts
        /// as none.
        /// </summary>
        public bool HasGeofence
        {
            get { return GeofenceLatitude != null && GeofenceLongitude != null && GeofenceRadius != null; }
        }

        public string Action { get; private set; }

        public Tracking(string csUrl, double dInterval, FetchMode eMode = FetchMode.WhenOpened, double? dGeofenceLat = null, double? dGeofenceLng = null, double? dGeofenceRadius = null, string csAction = null)
        {
            Interval = dInterval;
            Mode = eMode;
            Url = csUrl;
            GeofenceLatitude = dGeofenceLat;
            GeofenceLongitude = dGeofenceLng;
            GeofenceRadius = dGeofenceRadius;
            Action = csAction;
            Name = NAME;
        }

        /// <summary>
        /// Mode keeps its WhenOpened default when the source has no Mode. Every other member is
        /// copied as it is, so missing geofence values leave HasGeofence false.
        /// </summary>
        public Tracking(dynamic cFeature)
        {
            Interval = cFeature.Interval;
            Url = cFeature.Url;

            if (cFeature.Mode != null) Mode = cFeature.Mode;

            GeofenceLatitude = cFeature.GeofenceLatitude;
            GeofenceLongitude = cFeature.GeofenceLongitude;
            GeofenceRadius = cFeature.GeofenceRadius;

            if (cFeature.Action != null) Action = cFeature.Action;

            Name = NAME;
        }

        /// <summary>
        /// Haversine distance in meters from the given point to the geofence centre, or -1 when
        /// there is no full geofence. Example: a point one degree of latitude north of the centre
        /// gives dlat ≈ 0.017453 rad and c the same, so 6371 × 0.017453 ≈ 111.19 km, returned as
        /// about 111195.
        /// </summary>
        public double GetDistance(double dLatitude, double dLongitude)
        {
            if (!HasGeofence)
            {
                return -1;
            }

            int R = 6371; // radius of the earth in km
            double dlat = ToRadians(dLatitude - (double)GeofenceLatitude);
            double dlon = ToRadians(dLongitude - (double)GeofenceLongitude);
            double a =
              Math.Sin(dlat / 2) * Math.Sin(dlat / 2) +
              Math.Cos(ToRadians((double)GeofenceLatitude)) * Math.Cos(ToRadians(dLatitude)) *
              Math.Sin(dlon / 2) * Math.Sin(dlon / 2);
            // c is the central angle in radians between the two points, and a is the haversine
            // term it is built from.
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));

            double dKilometers = R * c;
            // return the distance in meters
            return dKilometers * 1000;
        }

        private double ToRadians(double deg)
        {
            return deg * (Math.PI / 180);
        }
    }
}

/*
 * Holds one geographic point as latitude and longitude, plus a radius that circle zones read from
 * their first point.
 */
namespace InstantCore
{
    public class Coordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Radius { get; set; }

        public Coordinate(double latitude, double longitude, double radius = 0)
        {
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
        }

        public Coordinate()
        {

        }
    }
}

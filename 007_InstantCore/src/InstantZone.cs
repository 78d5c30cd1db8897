/*
 * Describes a zone as a typed list of coordinates and tests whether a point lies inside it.
 * Polygon zones use an even-odd crossing test on the vertices. Circle zones compare great-circle
 * distance from the first coordinate with that coordinate's radius. Other types, and any
 * exception, count as outside.
 */
using InstantCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantCore
{
    public class InstantZone
    {
        public ZoneType Type { get; set; }

        public List<Coordinate> Coordinates { get; set; }

        public int RelatedId { get; set; }

        public string Command { get; set; }

        public string RelatedName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Trapezoid form of the shoelace formula over consecutive vertex pairs, in squared
        /// degrees; the last-to-first edge counts only if the list repeats the first vertex, and an
        /// empty list gives 0.
        /// </summary>
        [JsonIgnore]
        public double Area
        {
            get
            {
                return Math.Abs(Coordinates.
                    Take(Coordinates.Count - 1).
                    Select((p, i) => (Coordinates[i + 1].Longitude - p.Longitude) * (Coordinates[i + 1].Latitude + p.Latitude))
                    .Sum() / 2);
            }
        }

        public bool IsInZone(Coordinate point)
        {
            try
            {
                switch (Type)
                {
                    case ZoneType.Polygon:
                        {
                            bool result = false;
                            // j trails i by one vertex, starting at the last, so each pass tests
                            // the edge from vertex j to vertex i.
                            int j = Coordinates.Count - 1;
                            for (int i = 0; i < Coordinates.Count; i++)
                            {
                                if (Coordinates[i].Latitude < point.Latitude && Coordinates[j].Latitude >= point.Latitude
                                    || Coordinates[j].Latitude < point.Latitude && Coordinates[i].Latitude >= point.Latitude)
                                {
                                    // The latitude test above ensures the two latitudes differ, so
                                    // the divisor is never zero; this finds where the edge crosses
                                    // the point's latitude and toggles when that lies west of the
                                    // point.
                                    if (Coordinates[i].Longitude + (point.Latitude - Coordinates[i].Latitude) / (Coordinates[j].Latitude - Coordinates[i].Latitude) * (Coordinates[j].Longitude - Coordinates[i].Longitude) < point.Longitude)
                                    {
                                        result = !result;
                                    }
                                }
                                j = i;
                            }
                            return result;
                        }
                    case ZoneType.Circle:
                        {
                            // Earth radius in meters, so Radius is also read as meters.
                            const double R = 6376.5 * 1000;

                            double lat0 = Coordinates[0].Latitude * (Math.PI / 180); //convert to radians
                            double lng0 = Coordinates[0].Longitude * (Math.PI / 180); //convert to radians
                            double lat1 = (point.Latitude * (Math.PI / 180)); //convert to radians
                            double lng1 = ((point.Longitude * (Math.PI / 180)) - lng0);

                            var a = Math.Pow(Math.Sin((lat1 - lat0) / 2), 2) +
                                    Math.Cos(lat0) * Math.Cos(lat1) * Math.Pow(Math.Sin(lng1 / 2),2);
                            var distance = R * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
                            return distance <= Coordinates[0].Radius;
                        }
                    default:
                        return false;
                }
            }
            catch
            {
                // A null list, or an empty one under Circle, throws on access and lands here as
                // outside.
                return false;
            }
        }
    }
}

/*
 * Holds a place's names, codes and coordinates, and turns them into a display string or tells
 * whether any location data is present.
 */
namespace InstantCore.Support
{
    public class InstantCity
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string County { get; set; }
        public string CountyCode { get; set; }
        public string ZIPCode { get; set; }
        public string Address { get; set; }
        public string Region { get; set; }
        public string RegionCode { get; set; }
        public string Nation { get; set; }
        public string NationCode { get; set; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Writes Name, optionally cut, then the county code in parentheses. In short format a name
        /// longer than eight characters keeps its first five plus an ellipsis: "Springfield" with
        /// code "XX" becomes "Sprin... (XX)", while names of six to eight characters stay whole.
        /// Returns an empty string when both parts are empty.
        /// </summary>
        public string ParseToReadable(bool shortFormat = false)
        {
            string cString = "";
            if (!string.IsNullOrEmpty(Name))
            {
                if(Name.Length>8 & shortFormat)
                {
                    cString += Name.Substring(0,5) + "...";
                }else
                {
                    cString += Name;
                }
            }
            if (!string.IsNullOrEmpty(CountyCode))
            {
                cString += " (" + CountyCode + ")";
            }
            return cString;
        }
        /// <summary>
        /// True once any of Name, County, CountyCode, ZIPCode, Region or Nation is non-empty;
        /// Address, RegionCode and NationCode are not checked. Coordinates count only when both are
        /// non-zero, so a point with latitude 0 alone is ignored.
        /// </summary>
        public bool HasValue()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(County))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(CountyCode))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(ZIPCode))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(Region))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(Nation))
            {
                return true;
            }
            if (Latitude!=0&Longitude != 0)
            {
                return true;
            }
            return false;
        }
    }
}

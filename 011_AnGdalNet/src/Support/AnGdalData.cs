/*
 * Request and result for GDALInfo: Info selects the value, and Value receives it.
 */
namespace AnGdalNet.Support
{
    public class AnGdalData
    {
        public InfoType Info
        {
            get;
            set;
        }

        public double Value
        {
            get;
            set;
        }
    }
}

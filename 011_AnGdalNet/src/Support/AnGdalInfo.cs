/*
 * Holds the projection parameter name that GDALInfo reads for the central meridian.
 */
namespace AnGdalNet.Support
{
    public class AnGdalInfo
    {
        public const string    CENTRAL_MERIDIAN_PARAM = "central_meridian";
    }
}

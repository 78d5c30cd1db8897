/*
 * Selects which value GDALInfo returns; only the central meridian is defined.
 */
namespace AnGdalNet.Support
{
    public enum InfoType
    {
        CENTRAL_MERIDIAN = 0
    }
}

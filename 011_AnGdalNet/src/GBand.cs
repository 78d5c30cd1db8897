/*
 * Numbers raster bands 1 to 5 for the AnGdal.dll band parameters.
 */
namespace AnGdalNet
{
    public enum GBand
    {
        G1 = 1,
        G2 = 2,
        G3 = 3,
        G4 = 4,
        G5 = 5
    }
}

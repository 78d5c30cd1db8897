/*
 * Result codes of the wrapper methods and of the AnGdal.dll calls that return Status.
 */
namespace AnGdalNet
{
    public enum Status
    {
        SUCCESS = 0,
        BAD_PARAM = 1,
        FAIL = 2
    }
}

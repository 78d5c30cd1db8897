/*
 * Contract for a single yes-or-no check for internet access.
 */
namespace InstantCore.Managers
{
    public interface INetworkStateChecker
    {
        bool CheckForInternet();
    }
}

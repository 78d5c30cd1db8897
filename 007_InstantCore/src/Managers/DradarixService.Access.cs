using System;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        /// <summary>
        /// Asks the service whether the user of the device may open the menu (a paid menu needs
        /// it); the menu's IsUnlocked takes the answer, and any failure leaves it locked.
        /// </summary>
        public InstantResult CheckUserAccess(string deviceId, ref DradarixObj dradarixObj)
        {
            InstantResult result = new InstantResult();
            try
            {
                if (!RESTManager.CheckForInternet())
                    return NoConnection();
                dradarixObj.IsUnlocked = false;
                if (_restManager.Get(APICalls.CheckUserAccess(deviceId, dradarixObj.Oid), ResultType.JSON, out RestResult restResult) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", restResult.Error);
                if (restResult.Status != InstantStatus.SUCCESS)
                {
                    result.Status = restResult.Status;
                    return result;
                }
                dradarixObj.IsUnlocked = restResult.Result.IsUnlocked == true;
                result.Status = dradarixObj.IsUnlocked ? InstantStatus.SUCCESS : InstantStatus.ACCESS_DENIED;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
    }
}

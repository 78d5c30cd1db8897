/*
 * Supplies login and profile endpoint paths, plus helpers that hand back a path and its parameters
 * together through out arguments. The eResponse=1 flag is written into the query string for the
 * firebase login and logout paths. The helpers instead add it as a string parameter.
 */
using System;
using System.Collections.Generic;

namespace RentaRo.Api.Apis.RentaRo
{
    public class APICalls
    {
        public const string LOGIN = "admin/Login/Login";
        public const string LOGIN_BY_SERIAL = "admin/Login/LoginBySerial";
        public const string LOGIN_FIREBASE_PERSON = "admin/Login/FirebaseLogin?eResponse=1";
        public const string LOGOUT = "admin/Login/Logout?eResponse=1";

        public const string GET_PROFILE = "admin/Account/GetCurrentVisitor";
        /// <summary>
        /// Builds the GetCurrentVisitor path with csToken as a TOKEN query value. The token is
        /// escaped with Uri.EscapeDataString, so a space, for example, becomes %20.
        /// </summary>
        public static string Login(string csToken)
        {
            return "admin/Account/GetCurrentVisitor?TOKEN=" + Uri.EscapeDataString(csToken);
        }

        /// <summary>
        /// Fills url with LOGIN_BY_SERIAL and params with eResponse as the string 1 and the serial,
        /// which a caller sends together.
        /// </summary>
        public static void LoginBySerial(
            string csSerial,
            out string url,
            out Dictionary<string, object> @params)
        {
            url = LOGIN_BY_SERIAL;

            @params = new Dictionary<string, object>
            {
                { "eResponse", "1" },
                { "csSerial", csSerial }
            };
        }

        /// <summary>
        /// Unlike eResponse, bGetVisitorDetail goes into the dictionary as a bool, not a string.
        /// </summary>
        public static void GetCurrentVisitor(
            bool bGetVisitorDetail,
            out string url,
            out Dictionary<string, object> @params)
        {
            url = GET_PROFILE;

            @params = new Dictionary<string, object>
            {
                { "eResponse", "1" },
                { "bGetVisitorDetail", bGetVisitorDetail }
            };
        }
    }
}

/*
 * Holds relative endpoint paths for person login and lookup calls; both login paths already carry
 * an eResponse=1 query parameter.
 */
using System;

namespace RentaRo.Api.Apis.MPPersonWeb
{
    public class APICalls
    {
        public const string FACEBOOK_PERSON_LOGIN = "Site/MPPersonWeb/Person/FacebookLogin?eResponse=1";
        public const string GOOGLE_PERSON_LOGIN = "Site/MPPersonWeb/Person/GoogleLogin?eResponse=1";
        public const string PERSON_GET = "admin/MPPersonWeb/Person/GetPersonByCriteria";
        public const string PERSONS_GET = "admin/MPPersonWeb/Home/Index";
    }
}

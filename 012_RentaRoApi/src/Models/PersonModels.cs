/*
 * Sign-in credentials plus visitor, person and user records. Visitors and users point at a person
 * through PersonOid, and the person search criteria leave a field unset when it is null.
 */
namespace RentaRo.Api.Models
{
    // Sign-in and person models.
    public class LoginRestModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class MPVisitorRestModel
    {
        public int Oid { get; set; }
        public string Username { get; set; }
        public int PersonOid { get; set; }
        /// <summary>
        /// Of these records, only the visitor carries a Token alongside its Username.
        /// </summary>
        public string Token { get; set; }
    }

    public class PersonRestModel
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class PersonRestModelSearchCriteria
    {
        public int? Oid { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class UserRestModel
    {
        public int Oid { get; set; }
        public string Username { get; set; }
        public int PersonOid { get; set; }
    }
}

/*
 * Converts a dynamic visitor record into an InstantUser, mapping its flat address fields into a
 * new nested location and copying phone and token as strings.
 */
using SQLite;
using Newtonsoft.Json;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        private InstantUser castVisitorToUser(dynamic visitor)
        {
            InstantUser u = visitor.ToObject<InstantUser>();

            if (u == null)
                return null;

            // A fresh location replaces whatever ToObject set, so any address field that is null
            // below stays unset.
            u.Location = new Support.InstantCity();

            if (visitor.Address != null)
                u.Location.Address = visitor.Address.ToString();
            if (visitor.City != null)
                u.Location.Name = visitor.City.ToString();
            if (visitor.Nation != null)
                u.Location.Nation = visitor.Nation.ToString();
            if (visitor.Province != null)
                u.Location.County = visitor.Province.ToString();
            if (visitor.Zip != null)
                u.Location.ZIPCode = visitor.Zip.ToString();
            // Phone and Token are reassigned only when non-null; otherwise the values from
            // ToObject remain.
            if (visitor.Phone != null)
                u.Phone = visitor.Phone.ToString();
            if (visitor.Token != null)
                u.Token = visitor.Token.ToString();

            return u;
        }
    }

}

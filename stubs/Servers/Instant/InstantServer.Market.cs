// Stand-in for the Instant service's market routes (MPListingWeb/..., MPCompanyWeb/..., comments under
// admin/MPDradarixWeb/Comment/...): listings, favourites, companies, comments and showcases kept in
// memory. A user's company is the one they saved; listings and showcases they save belong to it.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class InstantServer
    {
        /// <summary>Applies Take/From of a posted search model.</summary>
        static JObject Page(IEnumerable<JObject> cRows, JToken cCriteria, string csName)
        {
            var cList = cRows.ToList();
            int nTake = (int?)cCriteria?["Take"] ?? 0;
            return new JObject { ["Total"] = cList.Count, [csName] = new JArray(cList.Skip((int?)cCriteria?["From"] ?? 0).Take(nTake > 0 ? nTake : int.MaxValue).Select(c => c.DeepClone())) };
        }

        /// <summary>Integers of a form field holding a JSON array.</summary>
        static List<int> Oids(Request r, string csName) => JArray.Parse(r[csName] ?? "[]").Select(o => (int)o).ToList();

        int CompanyOf(JObject cUser) => (int?)cUser["CompanyOid"] ?? 0;

        /// <summary>A row of the user's own (owner or company), else refused.</summary>
        JObject Owned(Request r, string csTable, int nOid)
        {
            var cUser = Need(r);
            var cRow = Must(csTable, nOid);
            bool bOwn = (int?)cRow["OwnerId"] == (int)cUser["Oid"] || (CompanyOf(cUser) > 0 && (int?)cRow["CompanyOid"] == CompanyOf(cUser));
            return bOwn ? cRow : throw new Refusal(ACCESS_DENIED, csTable + " " + nOid + " is not yours");
        }

        /// <summary>Saves a posted row: new ones get the user as owner and the user's company; old ones must be the user's.</summary>
        JObject SaveOwned(Request r, string csTable, JObject cPosted)
        {
            var cUser = Need(r);
            int nOid = (int?)cPosted["Oid"] ?? 0;
            var cRow = nOid > 0 ? Owned(r, csTable, nOid) : new JObject { ["OwnerId"] = cUser["Oid"], ["CompanyOid"] = CompanyOf(cUser), ["Entry"] = DateTime.Now };
            foreach (var cProperty in cPosted.Properties().Where(p => p.Name != "Oid" && p.Name != "OwnerId" && p.Name != "CompanyOid" && p.Name != "Entry"))
                cRow[cProperty.Name] = cProperty.Name == "Attachments" ? Attachments(cProperty.Value) : cProperty.Value;
            return Save(csTable, cRow);
        }

        IEnumerable<JObject> ShowcaseLinks(string csTable, int nShowcase, string csFrom) =>
            Rows(csTable).Where(l => (int)l["ShowcaseOid"] == nShowcase).Select(l => Get(csFrom, (int)l["RelatedOid"])).Where(x => x != null);

        /// <summary>Links the listings or categories to the showcase (after dropping the old links when asked).</summary>
        JObject Associate(Request r, string csTable, string csFrom)
        {
            int nShowcase = (int)Owned(r, "Showcases", r.Int("nShowcaseOid"))["Oid"];
            var cOids = Oids(r, "csOids");
            if (cOids.Any(o => Get(csFrom, o) == null))
                return Reply(NO_ITEM_FIND, "Message", "Unknown " + csFrom);
            if (r["bDeleteOldItems"] == "True")
                Rows(csTable).RemoveAll(l => (int)l["ShowcaseOid"] == nShowcase);
            foreach (int nOid in cOids.Where(o => !Rows(csTable).Any(l => (int)l["ShowcaseOid"] == nShowcase && (int)l["RelatedOid"] == o)))
                Save(csTable, new JObject { ["ShowcaseOid"] = nShowcase, ["RelatedOid"] = nOid });
            return new JObject();
        }

        JObject Unlink(Request r, string csTable)
        {
            int nShowcase = (int)Owned(r, "Showcases", r.Int("nShowcaseOid"))["Oid"];
            var cOids = Oids(r, "csOids");
            Rows(csTable).RemoveAll(l => (int)l["ShowcaseOid"] == nShowcase && cOids.Contains((int)l["RelatedOid"]));
            return new JObject();
        }

        static bool NameHas(JObject cRow, string csText) => string.IsNullOrEmpty(csText) || ((string)cRow["Name"] ?? "").IndexOf(csText, StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>A comment as the client reads it: its Owner and, when asked, its replies.</summary>
        JObject CommentView(JObject cComment, bool bChildren)
        {
            var cView = (JObject)cComment.DeepClone();
            cView["Owner"] = Visitor(Get("Users", (int)cComment["OwnerId"]) ?? new JObject());
            cView["Replies"] = new JArray(bChildren ? Rows("Comments").Where(c => (int)c["ParentOid"] == (int)cComment["Oid"]).Select(c => CommentView(c, true)) : Enumerable.Empty<JObject>());
            return cView;
        }

        partial void MapMarket()
        {
            // Listings
            Map("MPListingWeb/Listing/Save", r => new JObject { ["Listing"] = SaveOwned(r, "Listings", (JObject)r.Json) });
            Map("MPListingWeb/Listing/Get", r =>
            {
                if (r["nOid"] != null)
                    return new JObject { ["Listing"] = Must("Listings", r.Int("nOid")) };
                var cCriteria = r.Json?["searchModel"];
                return Page(Rows("Listings").Where(l => (cCriteria?["CompanyOid"]?.Type != JTokenType.Integer || (int)l["CompanyOid"] == (int)cCriteria["CompanyOid"])
                    && (string.IsNullOrEmpty((string)cCriteria?["EAN"]) || (string)l["EAN"] == (string)cCriteria["EAN"])), cCriteria, "Listings");
            });
            Map("MPListingWeb/Listing/GetCount", r =>
            {
                int? nCompany = (int?)r.Json?["CompanyOid"];
                return new JObject { ["Total"] = Rows("Listings").Count(l => nCompany == null || (int)l["CompanyOid"] == nCompany) };
            });
            Map("MPListingWeb/Listing/GetCurrentCompanyListings", r =>
            {
                var cUser = Need(r);
                return Page(Rows("Listings").Where(l => (int?)l["OwnerId"] == (int)cUser["Oid"] || (CompanyOf(cUser) > 0 && (int)l["CompanyOid"] == CompanyOf(cUser))), r.Json, "Listings");
            });
            Map("MPListingWeb/Listing/Delete", r =>
            {
                int nOid = (int)Owned(r, "Listings", r.Int("nOid"))["Oid"];
                Remove("Listings", nOid);
                Rows("Favorites").RemoveAll(f => (int)f["Listing"]["Oid"] == nOid);
                return new JObject();
            });

            // Favourites
            Map("MPListingWeb/FavoriteListing/Save", r =>
            {
                int nUser = (int)Need(r)["Oid"];
                var cListing = Must("Listings", (int)r.Json["Items"][0]["Listing"]["Oid"]);
                var cFavorite = Rows("Favorites").FirstOrDefault(f => (int)f["UserOid"] == nUser && (int)f["Listing"]["Oid"] == (int)cListing["Oid"])
                    ?? Save("Favorites", new JObject { ["UserOid"] = nUser, ["Entry"] = DateTime.Now, ["Listing"] = cListing.DeepClone() });
                return new JObject { ["FavoriteListing"] = cFavorite };
            });
            Map("MPListingWeb/FavoriteListing/GetCurrentVisitorFavoriteListings", r =>
            {
                int nUser = (int)Need(r)["Oid"];
                return Page(Rows("Favorites").Where(f => (int)f["UserOid"] == nUser), r.Json, "FavoriteListings");
            });
            Map("MPListingWeb/FavoriteListing/Remove", r =>
            {
                int nUser = (int)Need(r)["Oid"], nListing = r.Int("nListingOid");
                return Rows("Favorites").RemoveAll(f => (int)f["UserOid"] == nUser && (int)f["Listing"]["Oid"] == nListing) > 0
                    ? new JObject() : Reply(NO_ITEM_FIND, "Message", "Not a favourite");
            });

            // Companies
            Map("MPListingWeb/Listing/SaveCompany", r =>
            {
                var cUser = Need(r);
                var cPosted = (JObject)r.Json;
                if (((int?)cPosted["Oid"] ?? 0) > 0 && (int)cPosted["Oid"] != CompanyOf(cUser))
                    return Reply(ACCESS_DENIED, "Message", "Not your company");
                cPosted["Attachments"] = Attachments(cPosted["Attachments"]);
                var cCompany = Save("Companies", cPosted);
                cUser["CompanyOid"] = cCompany["Oid"];
                return new JObject { ["Company"] = cCompany };
            });
            Map("MPCompanyWeb/Company/Get", r => r["nOid"] != null
                ? new JObject { ["Company"] = Must("Companies", r.Int("nOid")) }
                : Page(Rows("Companies"), r.Json?["searchModel"], "Companies"));

            // Comments
            Map("admin/MPDradarixWeb/Comment/SaveComment", r =>
            {
                int nUser = (int)Need(r)["Oid"];
                var cPosted = (JObject)r.Json["data"];
                if (string.IsNullOrEmpty((string)cPosted["Comment"]))
                    return Reply(INVALID_INPUT, "Message", "Empty comment");
                if (((int?)cPosted["ParentOid"] ?? 0) > 0)
                    Must("Comments", (int)cPosted["ParentOid"]);
                var cComment = ((int?)cPosted["Oid"] ?? 0) > 0 ? Must("Comments", (int)cPosted["Oid"]) : new JObject { ["OwnerId"] = nUser, ["Entry"] = DateTime.Now };
                if ((int)cComment["OwnerId"] != nUser)
                    return Reply(ACCESS_DENIED, "Message", "Not your comment");
                foreach (var cProperty in cPosted.Properties().Where(p => p.Name != "Oid"))
                    cComment[cProperty.Name] = cProperty.Value;
                return new JObject { ["Comment"] = CommentView(Save("Comments", cComment), false) };
            });
            Map("admin/MPDradarixWeb/Comment/GetComments", r =>
            {
                var cCriteria = r.Json["searchModel"];
                bool bChildren = (bool?)r.Json["showChildren"] == true;
                Func<string, JToken> fCriterion = n => cCriteria?[n] != null && cCriteria[n].Type != JTokenType.Null ? cCriteria[n] : null;
                var cFound = Rows("Comments").Where(c => (fCriterion("Oid") == null || (int)c["Oid"] == (int)fCriterion("Oid"))
                    && (fCriterion("TableName") == null || (string)c["TableName"] == (string)fCriterion("TableName"))
                    && (fCriterion("RelatedId") == null || (int)c["RelatedId"] == (int)fCriterion("RelatedId"))
                    && ((int?)c["ParentOid"] ?? 0) == ((int?)fCriterion("ParentOid") ?? 0)).ToList();
                var cPage = Page(cFound, cCriteria, "Comments");
                cPage["Comments"] = new JArray(cPage["Comments"].Select(c => CommentView(Get("Comments", (int)c["Oid"]), bChildren)));
                return cPage;
            });
            Map("admin/MPDradarixWeb/Comment/RemoveComment", r =>
            {
                var cComment = Must("Comments", r.Int("nOid"));
                if ((int)cComment["OwnerId"] != (int)Need(r)["Oid"])
                    return Reply(ACCESS_DENIED, "Message", "Not your comment");
                Rows("Comments").RemoveAll(c => (int)c["Oid"] == (int)cComment["Oid"] || (int?)c["ParentOid"] == (int)cComment["Oid"]);
                return new JObject();
            });

            // Showcases
            Map("MPListingWeb/Showcase/Save", r => new JObject { ["Showcase"] = SaveOwned(r, "Showcases", (JObject)r.Json) });
            Map("MPListingWeb/Showcase/Get", r => new JObject { ["Showcase"] = Must("Showcases", r.Int("nOid")) });
            Map("MPListingWeb/Showcase/GetByCompany", r =>
            {
                int nCompany = r.Int("nCompanyOid");
                var cFound = Rows("Showcases").Where(s => (int)s["CompanyOid"] == nCompany && (r["eState"] == null || ((int?)s["State"] ?? 0) == r.Int("eState")));
                return new JObject { ["Showcase"] = new JArray(cFound.Select(s => r["bLight"] == "True" ? new JObject { ["Oid"] = s["Oid"], ["Name"] = s["Name"], ["CompanyOid"] = s["CompanyOid"], ["State"] = s["State"] } : s.DeepClone())) };
            });
            Map("MPListingWeb/Showcase/Delete", r =>
            {
                int nOid = (int)Owned(r, "Showcases", r.Int("nOid"))["Oid"];
                Remove("Showcases", nOid);
                Rows("ShowcaseProducts").RemoveAll(l => (int)l["ShowcaseOid"] == nOid);
                Rows("ShowcaseCategories").RemoveAll(l => (int)l["ShowcaseOid"] == nOid);
                return new JObject();
            });
            Map("MPListingWeb/Showcase/AssociateProducts", r => Associate(r, "ShowcaseProducts", "Listings"));
            Map("MPListingWeb/Showcase/AssociateCategories", r => Associate(r, "ShowcaseCategories", "Categories"));
            Map("MPListingWeb/Showcase/DeleteProducts", r => Unlink(r, "ShowcaseProducts"));
            Map("MPListingWeb/Showcase/DeleteCategories", r => Unlink(r, "ShowcaseCategories"));
            Map("MPListingWeb/Showcase/GetProducts", r => new JObject
            {
                ["Products"] = new JArray(ShowcaseLinks("ShowcaseProducts", (int)Must("Showcases", r.Int("nShowcaseOid"))["Oid"], "Listings")
                    .Where(l => NameHas(l, r["csName"]) && (r["eState"] == null || ((int?)l["Visibility"] ?? 0) == r.Int("eState"))).Select(l => l.DeepClone()))
            });
            Map("MPListingWeb/Showcase/GetCategories", r => new JObject
            {
                ["Categories"] = new JArray(ShowcaseLinks("ShowcaseCategories", (int)Must("Showcases", r.Int("nShowcaseOid"))["Oid"], "Categories")
                    .Where(c => NameHas(c, r["csName"])).Select(c => c.DeepClone()))
            });
        }
    }
}

/*
 * One long walk through the market for a freshly signed-in user, using InstantSearchManager for
 * companies, listings and favourites and DradarixService for comments, showcases and company
 * users. Each step uses Oids produced by earlier steps (company, listing, comment, showcase), so
 * the steps must stay in order. It ends with a share string round trip, a push to the company's
 * staff and the listing's deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using InstantCore;
using InstantCore.Managers;
using InstantCore.Search;
using InstantCore.Search.Models;
using InstantCore.Social;
using InstantCore.Social.Models;
using InstantCore.Support;
using Xunit;
using static Program.Tests.InstantCore.InstantTestSupport;

namespace Program.Tests.InstantCore
{
    /// <summary>The market through InstantSearchManager and DradarixService against the Instant stand-in.</summary>
    public class InstantMarketTests
    {
        [Fact]
        public void Market_ListingsFavouritesCompaniesCommentsShowcases_AndNotifications()
        {
            var service = SignedIn(out InstantUser user);
            var appData = new MemoryAppData();
            // The search manager reads the user's access from this app data when GetUserAccess is
            // called for the provider.
            appData.StoreAccesses(new List<InstantUser> { user });
            var search = new InstantSearchManager(Provider(), appData);
            Assert.Equal(InstantStatus.SUCCESS, search.GetUserAccess(Provider()));
            Assert.Empty(search.FavoriteListings);

            var company = new InstantCompany { Name = "Pizzeria Bella", City = "Roma" };
            // SaveCompany fills company.Oid through ref, and the listing saved next is then
            // attached to this company.
            Ok(search.SaveCompany(ref company));
            Assert.True(company.Oid > 0);
            Ok(search.GetCompany(company.Oid, out InstantCompany gotCompany));
            Assert.Equal("Pizzeria Bella", gotCompany.Name);
            Ok(search.GetCompanies(new CompanyModelSearchCriteria(), out List<InstantCompany> companies, out _));
            Assert.Contains(companies, c => c.Oid == company.Oid);

            var listing = new InstantListing { Name = "Margherita", Description = "la pizza con il pomodoro e la mozzarella", EAN = "8001", Price = 6.5 };
            Ok(search.SaveListing(listing));
            Ok(search.GetUserListings(new ListingModelSearchCriteria(), out List<InstantListing> mine, out int total));
            var saved = Assert.Single(mine);
            Assert.Equal(1, total);
            // The service returns the saved listing with language "it" and the company's Oid.
            Assert.Equal("it", saved.LanguageCode);
            Assert.Equal(company.Oid, saved.CompanyOid);
            Ok(search.FindListingByCompanyAndBarcode("8001", company.Oid, out InstantListing byBarcode));
            Assert.Equal(saved.Oid, byBarcode.Oid);
            Ok(search.GetListingsCount(new ListingModelSearchCriteria { CompanyOid = company.Oid }, out int count));
            Assert.Equal(1, count);

            Ok(search.AddFavoriteListing(saved.Oid, out InstantFavoriteListing favourite));
            Assert.NotNull(favourite.Listing);
            Assert.Equal(saved.Oid, favourite.Listing.Oid);
            // Clearing UserLogged and reading the access again reloads the favourites, and the
            // favourite added above must still be there.
            search.UserLogged = false;
            search.GetUserAccess(Provider());
            Assert.True(search.IsFavoriteListing(saved.Oid));
            Ok(search.RemoveFavoriteListing(saved.Oid));
            Assert.False(search.IsFavoriteListing(saved.Oid));
            Ok(search.GetUserFavoriteListings(new FavoriteListingModelSearchCriteria(), out List<InstantFavoriteListing> favourites, out _));
            Assert.Empty(favourites);

            // Comments with a reply, listed with their children, removed with them.
            var comment = new InstantComment(user, "Buonissima") { TableName = "tblListing", RelatedId = saved.Oid };
            Ok(service.SaveComment(ref comment));
            // The reply points at the first comment through ParentOid.
            var reply = new InstantComment(user, "Grazie") { TableName = "tblListing", RelatedId = saved.Oid, ParentOid = comment.Oid };
            Ok(service.SaveComment(ref reply));
            var criteria = new CommentModelSearchCriteria { TableName = "tblListing", RelatedId = saved.Oid };
            // With the flag set, the listing returns only the top comment, with the reply among
            // its Replies. Removing the top comment takes the reply with it, leaving nothing.
            Ok(service.GetComments(criteria, true, out List<InstantComment> comments, out _));
            var top = Assert.Single(comments);
            Assert.NotNull(top.Author);
            Assert.Equal(user.Username, top.Author.Username);
            Assert.Equal("Grazie", Assert.Single(top.Replies).Comment);
            Ok(service.RemoveComment(top.Oid));
            service.GetComments(criteria, true, out comments, out _);
            Assert.Empty(comments);

            // A showcase with the listing and a category.
            service.GetCategories(out List<InstantCategory> categories);
            var showcase = new InstantShowcase { Name = "Menu del giorno" };
            Ok(service.SaveShowcase(ref showcase, false));
            Ok(service.AssociateProducts(showcase.Oid, new List<int> { saved.Oid }, false));
            Ok(service.AssociateCategories(showcase.Oid, new List<int> { categories[0].Oid }, true));
            // The lower-case filter "marg" finds "Margherita".
            Ok(service.GetShowcaseProducts("marg", showcase.Oid, null, out List<InstantListing> products));
            Assert.Equal("Margherita", Assert.Single(products).Name);
            Ok(service.GetShowcaseCategories("", showcase.Oid, null, out List<InstantCategory> showcaseCategories));
            Assert.Equal(categories[0].Name, Assert.Single(showcaseCategories).Name);
            Ok(service.GetShowcasesByCompany(company.Oid, true, null, out List<InstantShowcase> showcases));
            Assert.Equal(showcase.Oid, Assert.Single(showcases).Oid);
            Ok(service.DeleteShowcaseProducts(showcase.Oid, new List<int> { saved.Oid }));
            service.GetShowcaseProducts("", showcase.Oid, null, out products);
            Assert.Empty(products);
            Ok(service.DeleteShowcase(showcase.Oid));
            // Once the showcase is deleted, fetching it gives FAILED.
            Assert.Equal(InstantStatus.FAILED, service.GetShowcase(showcase.Oid, out _).Status);

            // Share string and the notification to the company's users.
            var shared = InstantSearchManager.EncryptShareString(Provider(), saved);
            // The share string is URL-escaped before decrypting, and still yields the listing Oid
            // and a provider whose Url is the server's base URL.
            Assert.Equal(InstantStatus.SUCCESS, InstantSearchManager.DecryptShareString(Uri.EscapeDataString(shared), out InstantListing fromShare, out InstantProvider sharedProvider));
            Assert.Equal(saved.Oid, fromShare.Oid);
            Assert.Equal(Server.BaseUrl, sharedProvider.Url);
            // Decrypt and DecryptAll agree on a share string, and DecryptAll reverses SimpleCrypt.
            Assert.Equal(CryptSupp.Decrypt(shared), CryptSupp.DecryptAll(shared));
            Assert.Equal("menu", CryptSupp.DecryptAll(CryptSupp.SimpleCrypt("menu")));
            Ok(service.GetUsersByCompany(company.Oid, out List<InstantUser> staff));
            // The company has exactly one user, and the push is expected on that user's messaging
            // topic.
            string topic = "/topics/" + Assert.Single(staff).GetMessagingTopic();
            search.SendNotification(saved, "New price", new InstantCommand("OPEN_LISTING"));
            // The notification is sent asynchronously, so this waits up to 5 s for a push titled
            // with the listing's name.
            Assert.True(SpinWait.SpinUntil(() => Server.Pushes.ToList().Any(p => (string)p["to"] == topic && (string)p["data"]["title"] == "Margherita"), 5000));

            Ok(search.DeleteListing(saved));
            // After deletion, fetching the listing gives NO_ITEM_FIND.
            Assert.Equal(InstantStatus.NO_ITEM_FIND, search.GetListing(saved.Oid, out _).Status);
        }
    }
}

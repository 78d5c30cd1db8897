/*
 * Tests the RentaRo.Api request classes for each service area against a local RentaRoServer, which
 * each test starts with using so it gets its own server and data. Client builds an ApiClient from
 * the server's base URL, with cookies on or off and an optional token. SignedIn also sets a logger
 * and debug mode, then signs in as demo/demo, so later calls carry the session cookie. Each test
 * drives one ApiRequests class and checks the returned Status, models and totals, including
 * refused calls, which come back as a FAILED status instead of an exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using log4net;
using RentaRo.Api;
using RentaRo.Api.Models;
using Servers;
using Xunit;
using static Utility.Status;
using Cde = RentaRo.Api.Apis.MPCDEWeb;
using Cloud = RentaRo.Api.Apis.MPCloudWeb;
using License = RentaRo.Api.Apis.MPLicenseWeb;
using Lookup = RentaRo.Api.Apis.MPLookupWeb;
using Person = RentaRo.Api.Apis.MPPersonWeb;
using Pricing = RentaRo.Api.Apis.MPPricingWeb;
using Product = RentaRo.Api.Apis.MPProductWeb;
using SignIn = RentaRo.Api.Apis.RentaRo;

namespace Program.Tests.RentaRoApi
{
    public class RentaRoApiTests
    {
        static ApiClient Client(RentaRoServer cServer, bool bCookies = true, string csJwt = null)
        {
            // EnableCookies controls whether the session cookie set at sign-in is kept and sent
            // again. JwtToken, when set, lets Login() with no arguments succeed.
            return new ApiClient(new ApiClientSettings { RestUrl = cServer.BaseUrl, EnableCookies = bCookies, JwtToken = csJwt });
        }

        /// <summary>A client signed in with the stand-in's account (session cookie).</summary>
        static async Task<ApiClient> SignedIn(RentaRoServer cServer, bool bDebug = false)
        {
            var cClient = Client(cServer);
            cClient.Settings.DebugMode = bDebug;
            // The logger is set so debug mode can write responses to it.
            cClient.Settings.Logger = LogManager.GetLogger(typeof(RentaRoApiTests));
            // Stops the calling test at once if the demo sign-in does not return OK.
            Assert.Equal(eStatus.OK, (await new SignIn.ApiRequests(cClient).Login("demo", "demo")).Status);
            return cClient;
        }

        [Fact]
        public async Task SignInSessionAndLogout()
        {
            using var cServer = RentaRoServer.Start();
            var cClient = Client(cServer);
            var cApi = new SignIn.ApiRequests(cClient);

            // A wrong password and an unknown serial both give FAILED, and the serial attempt
            // returns no visitor.
            var cWrong = await cApi.Login("demo", "wrong");
            Assert.Equal(eStatus.FAILED, cWrong.Status);
            var cSerial = await cApi.LoginBySerial("ABCD-1234");
            Assert.Equal(eStatus.FAILED, cSerial.Status);
            Assert.Null(cSerial.Visitor);
            // Login() with no arguments and no token gives Fail, a different enum member from
            // FAILED, and none of these attempts grants access.
            Assert.Equal(eStatus.Fail, (await cApi.Login()).Status);
            Assert.False(cClient.HasAccess);

            var cLogin = await cApi.Login("demo", "demo");
            Assert.Equal(eStatus.OK, cLogin.Status);
            Assert.True(cClient.HasAccess);
            Assert.Equal("demo", cClient.Visitor.Username);
            // The session is held as a cookie named RRSESSION in the client's cookie collection.
            Assert.Contains(cClient.RestManager.CookieCollection.Cast<System.Net.Cookie>(), c => c.Name == "RRSESSION");
            var cDetail = await cApi.GetCurrentVisitorDetail();
            Assert.Equal(eStatus.OK, cDetail.Status);
            Assert.Equal("demo", cDetail.User.Username);
            // The detail result ties visitor and person together: the visitor's PersonOid equals
            // the returned person's Oid.
            Assert.Equal(cDetail.Visitor.PersonOid, cDetail.Person.Oid);

            // The visitor's token signs in other clients: as a bearer token from the settings, or in the query.
            var cByJwt = Client(cServer, false, cLogin.Visitor.Token);
            Assert.Equal(eStatus.OK, (await new SignIn.ApiRequests(cByJwt).Login()).Status);
            var cByToken = Client(cServer, false);
            // Passing the token to Login yields the same visitor Oid as the password sign-in.
            Assert.Equal(cLogin.Visitor.Oid, (await new SignIn.ApiRequests(cByToken).Login(cLogin.Visitor.Token)).Visitor.Oid);

            // Without EnableCookies the session cookie is not sent back.
            var cNoCookies = Client(cServer, false);
            Assert.Equal(eStatus.OK, (await new SignIn.ApiRequests(cNoCookies).Login("demo", "demo")).Status);
            Assert.Equal(eStatus.FAILED, (await new SignIn.ApiRequests(cNoCookies).GetCurrentVisitor()).Status);

            // A first access with an external identity creates a visitor whose username is the
            // person's e-mail.
            var cFirebase = await new SignIn.ApiRequests(Client(cServer)).AccessWithFirebase(new PersonRestModel { Name = "Ann", Email = "ann@site.test" }, "firebase-id");
            Assert.Equal(eStatus.OK, cFirebase.Status);
            Assert.Equal("ann@site.test", cFirebase.Visitor.Username);

            Assert.Equal(eStatus.OK, (await cApi.Logout()).Status);
            // After logout the cookie may remain in the collection, but only in expired form.
            Assert.DoesNotContain(cClient.RestManager.CookieCollection.Cast<System.Net.Cookie>(), c => c.Name == "RRSESSION" && !c.Expired);
            Assert.Equal(eStatus.FAILED, (await cApi.GetCurrentVisitor()).Status);
        }

        [Fact]
        public async Task PersonsExternalLoginAndSearch()
        {
            using var cServer = RentaRoServer.Start();
            var cGoogle = Client(cServer);
            var cApi = new Person.ApiRequests(cGoogle);
            // An empty Google id is refused; a non-empty one signs the client in.
            Assert.Equal(eStatus.FAILED, (await cApi.LoginWithGoogle("")).Status);
            var cLogin = await cApi.LoginWithGoogle("g-123");
            Assert.Equal(eStatus.OK, cLogin.Status);
            Assert.True(cGoogle.HasAccess);
            Assert.Equal(eStatus.OK, (await new Person.ApiRequests(Client(cServer)).LoginWithFacebook("fb-7", "fb-token")).Status);

            // The Facebook sign-in created a person named "facebook:fb-7", so this name search
            // matches exactly one person.
            var cPersons = await cApi.GetPersons(new PersonRestModelSearchCriteria { Name = "facebook" });
            Assert.Equal(1, cPersons.Total);
            Assert.Equal("facebook:fb-7", cPersons.Persons.Single().Name);
            // a set criterion matches only persons holding it: those without e-mail stay out
            await new SignIn.ApiRequests(Client(cServer)).AccessWithFirebase(new PersonRestModel { Name = "Bea", Email = "bea@x" }, "firebase-bea");
            Assert.Equal("Bea", (await cApi.GetPersons(new PersonRestModelSearchCriteria { Email = "bea@x" })).Persons.Single().Name);
            // The Google sign-in's person, looked up by the visitor's PersonOid, is named
            // "google:g-123".
            var cPerson = await cApi.GetPerson(new PersonRestModelSearchCriteria { Oid = cLogin.Visitor.PersonOid });
            Assert.Equal("google:g-123", cPerson.Person.Name);
            // An unknown Oid gives FAILED rather than an empty result.
            Assert.Equal(eStatus.FAILED, (await cApi.GetPerson(new PersonRestModelSearchCriteria { Oid = 999 })).Status);
        }

        [Fact]
        public async Task LookupUrlsTransactionsAndSlots()
        {
            using var cServer = RentaRoServer.Start();
            var cApi = new Lookup.ApiRequests(await SignedIn(cServer));

            // Binds the key k7 to a URL; Total counts the bindings returned.
            var cAllocated = await cApi.AllocateUrl(new Lookup.ApiResults.LookupAssociateUrlRestModel { Url = "k7", ResUrl = "https://site.test/model/7" });
            Assert.Equal(1, cAllocated.Total);
            Assert.Equal("https://site.test/model/7", cAllocated.Lookup.Single().ResolveUrl);
            Assert.Equal("https://site.test/model/7", (await cApi.ResolveUrl(new Lookup.ApiResults.DispatchModel { p = "k7" })).ResolveUrl);
            // Unbinding returns Total 0, after which resolving the key fails.
            Assert.Equal(0, (await cApi.UnbindUrl(new Lookup.ApiResults.LookupAssociateUrlRestModel { Url = "k7", ResUrl = "https://site.test/model/7" })).Total);
            Assert.Equal(eStatus.FAILED, (await cApi.ResolveUrl(new Lookup.ApiResults.DispatchModel { p = "k7" })).Status);

            var cSaved = await cApi.SaveTransactions(new TransactionLKRestModel { Name = "Site survey" });
            Assert.True(cSaved.Transaction.Oid > 0);
            // Name search matches part of the name regardless of case: "survey" finds "Site
            // survey", as "mach" and "bri" do below.
            Assert.Equal("Site survey", (await cApi.GetTransactions(new TransactionLKModelSearchCriteria { Name = "survey" })).Transactions.Single().Name);
            // Slot numbers continue from the transaction's highest: 3 new slots are 1, 2 and 3,
            // one more is 4, and a count of 0 is refused.
            var cSlots = await cApi.AddSlots(cSaved.Transaction.Oid, 3);
            Assert.Equal(new[] { 1, 2, 3 }, cSlots.Slots.Select(s => s.Number));
            Assert.Equal(4, (await cApi.AddSlots(cSaved.Transaction.Oid, 1)).Slots.Single().Number);
            Assert.Equal(eStatus.FAILED, (await cApi.AddSlots(cSaved.Transaction.Oid, 0)).Status);
        }

        [Fact]
        public async Task LicenceAdminIsAlwaysRefused()
        {
            using var cServer = RentaRoServer.Start();
            var cApi = new License.ApiRequests(await SignedIn(cServer));

            // For the demo account, every licence call is refused: each returns FAILED, and
            // payloads such as LicenseKey and License are null.
            var cKey = await cApi.GenerateLicenseKey("IT", "C001", "P1", "2099-12-31", "00:11:22:33:44:55");
            Assert.Equal(eStatus.FAILED, cKey.Status);
            Assert.Null(cKey.LicenseKey);
            Assert.Null((await cApi.Save(new LicenseRestModel(), true)).License);
            Assert.Equal(eStatus.FAILED, (await cApi.Get(new LicenseRestModelSearchCriteria())).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.GetCount(new LicenseActivationRestModelSearchCriteria())).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.Save(new LicenseHardwareKeyRestModel())).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.GetMacCount(new LicenseHardwareKeyRestModelSearchCriteria())).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.Save(new LicenseHardwareKeyActivationRestModel())).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.SetLicenseAttributeValueByOid(1, "x")).Status);
        }

        [Fact]
        public async Task CloudRemoteAccessAndDeployments()
        {
            using var cServer = RentaRoServer.Start();
            var cApi = new Cloud.ApiRequests(await SignedIn(cServer));

            // Wrong credentials are refused. Repeating the right ones with the same URL returns
            // the same CloudOid instead of creating a new cloud.
            Assert.Equal(eStatus.FAILED, (await cApi.RemoteAccess("demo", "wrong", "https://cloud.site.test/d1")).Status);
            var cAccess = await cApi.RemoteAccess("demo", "demo", "https://cloud.site.test/d1");
            Assert.Equal(eStatus.OK, cAccess.Status);
            Assert.Equal(cAccess.CloudOid, (await cApi.RemoteAccess("demo", "demo", "https://cloud.site.test/d1")).CloudOid);

            // The cloud is named after the URL's host, while its deployment keeps the full URL.
            Assert.Equal("cloud.site.test", (await cApi.Get(new CloudRestModelSearchCriteria { Oid = cAccess.CloudOid })).Clouds.Single().Name);
            var cDeployments = await cApi.Get(new CloudDeploymentRestModelSearchCriteria { CloudOid = cAccess.CloudOid });
            Assert.Equal("https://cloud.site.test/d1", cDeployments.Deployments.Single().Url);
            // A licence Oid without a deployment still returns OK, with a null Deployment.
            var cByLicense = await cApi.GetDeploymentUrlByLicenseOid(5);
            Assert.Equal(eStatus.OK, cByLicense.Status);
            Assert.Null(cByLicense.Deployment);
        }

        [Fact]
        public async Task CdeProjectsMicroServiceAndSpeechUpload()
        {
            using var cServer = RentaRoServer.Start();
            var cApi = new Cde.ApiRequests(await SignedIn(cServer, bDebug: true));
            const string KEY = "svc";

            // Licence info is refused for this account, and saving a project with a null key
            // fails.
            Assert.Equal(eStatus.FAILED, (await cApi.LicenseInfo()).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.MicroServiceLicenseInfo()).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.MicroServiceSaveProject(new CDEProjectRestModel { Name = "x" }, null)).Status);

            // With the key, the saved project can be read back both through the key-based calls
            // and through GetProjects.
            var cProject = (await cApi.MicroServiceSaveProject(new CDEProjectRestModel { Name = "Bridge" }, KEY)).CDEProject;
            Assert.Equal("Bridge", (await cApi.GetProjects(new CDEProjectRestModel { Name = "bri" })).CDEProjects.Single().Name);
            Assert.Equal("Bridge", (await cApi.MicroServiceGetProject(cProject.Oid, KEY)).CDEProject.Name);
            var cFolder = (await cApi.MicroServiceSaveFolder(new CDEFolderRestModel { ProjectOid = cProject.Oid, Name = "Models" }, KEY)).CDEFolder;
            Assert.Equal(cProject.Oid, (await cApi.MicroServiceGetFolder(cFolder.Oid, KEY)).CDEFolder.ProjectOid);

            // Starting a 2048-byte upload creates a handler that records the size and an item that
            // stays incomplete. Sharing that item fails until the upload is completed.
            var cInit = await cApi.MicroServiceInitUploadItemShadow(new CDEItemRestModel { FolderOid = cFolder.Oid, Name = "deck.ifc" }, 2048, KEY);
            Assert.Equal(eStatus.OK, cInit.Status);
            Assert.Equal(2048, (await cApi.MicroServiceGetHandler(cInit.CDEHandler.Oid, KEY)).CDEHandler.Size);
            Assert.False((await cApi.MicroServiceGetItem(cInit.CDEItem.Oid, KEY)).CDEItem.Completed);
            Assert.Equal(eStatus.FAILED, (await cApi.MicroServiceSharePublicShadow(cInit.CDEItem.Oid, KEY)).Status);
            // Completing the upload marks the item done and gives it one component with the full
            // 2048 bytes.
            var cDone = await cApi.MicroServiceCompleteUploadItemShadow(cInit.CDEHandler.Oid, KEY);
            Assert.True(cDone.CDEItem.Completed);
            Assert.Equal(2048, cDone.CDEComponents.Single().Size);
            var cShare = (await cApi.MicroServiceSharePublicShadow(cInit.CDEItem.Oid, KEY)).CDEShare;
            Assert.Equal(cInit.CDEItem.Oid, cShare.ItemOid);
            // A share can be removed once; removing the same Oid again is FAILED.
            Assert.Equal(eStatus.OK, (await cApi.MicroServiceSharePublicShadowRemove(cShare.Oid, KEY)).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.MicroServiceSharePublicShadowRemove(cShare.Oid, KEY)).Status);

            // A JSON upload starts with the given component. Rolling it back removes the item, so
            // fetching it afterwards fails.
            var cJson = await cApi.MicroServiceInitUploadItemJson(new CDEItemRestModel { Name = "data.json" }, new CDEComponentRestModel { Name = "part" }, 10, KEY);
            Assert.Equal("part", cJson.CDEComponents.Single().Name);
            Assert.Equal(eStatus.OK, (await cApi.MicroServiceRollbackUploadItemJson(cJson.CDEHandler.Oid, 10, KEY)).Status);
            Assert.Equal(eStatus.FAILED, (await cApi.MicroServiceGetItem(cJson.CDEItem.Oid, KEY)).Status);

            // A multipart upload, in debug mode (the response is logged).
            var cSpeech = await cApi.MicroServiceSpeechToText(Encoding.ASCII.GetBytes("RIFF0000WAVE"), "note.wav", "it", KEY);
            Assert.Equal(eStatus.OK, cSpeech.Status);
            Assert.Equal(12, (int)cSpeech.Result["Result"]["Size"]);
            Assert.Equal("it", (string)cSpeech.Result["Result"]["Lang"]);
        }

        [Fact]
        public async Task ProductsLinksRowsAndCategories()
        {
            using var cServer = RentaRoServer.Start();
            var cApi = new Product.ApiRequests(await SignedIn(cServer));

            var cCategory = (await cApi.SaveCategory(new CategoryRestModel { Name = "Machines" })).Category;
            // A second product with no category follows, so the category filter below matches only
            // P1, and after P1 is deleted one product remains.
            Assert.Equal(1, (await cApi.GetCategories(new CategoryRestModelSearchCriteria { Name = "mach" })).Total);
            var cProduct = (await cApi.Save(new ProductRestModel { Code = "P1", Name = "Crane", CategoryOid = cCategory.Oid, Price = 9.5m })).Product;
            await cApi.Save(new ProductRestModel { Code = "P2", Name = "Pump" });
            var cFound = await cApi.Get(new ProductRestModelSearchCriteria { CategoryOid = cCategory.Oid });
            Assert.Equal(1, cFound.Total);
            Assert.Equal(9.5m, cFound.Products.Single().Price);

            cProduct.Name = "Tower crane";
            // Saving a model that already has an Oid updates it: the same Oid comes back, and the
            // new name is found by code.
            Assert.Equal(cProduct.Oid, (await cApi.Save(cProduct)).Product.Oid);
            Assert.Equal("Tower crane", (await cApi.Get(new ProductRestModelSearchCriteria { Code = "P1" })).Products.Single().Name);

            var cLink = (await cApi.SaveProductDownloadLink(new ProductDownloadLinkRestModel { ProductOid = cProduct.Oid, Name = "Manual", Url = "https://site.test/m.pdf" })).ProductDownloadLink;
            // Links can be listed by product Oid or by search criteria; the two calls fill
            // different result properties.
            Assert.Equal("https://site.test/m.pdf", (await cApi.GetProductDownloadLinks(cProduct.Oid)).DownloadLinks.Single().Url);
            Assert.Single((await cApi.GetProductDownloadLinks(new ProductDownloadLinkRestModelSearchCriteria { ProductOid = cProduct.Oid })).ProductDownloadLinkRows);
            // Deletes take a list of Oids, here a single link, then a single row, product and
            // category.
            await cApi.DeleteProductDownloadLinks(new List<int> { cLink.Oid });
            Assert.Empty((await cApi.GetProductDownloadLinks(cProduct.Oid)).DownloadLinks);

            var cRow = (await cApi.SaveProductPersonRow(new ProductPersonRowRestModel { ProductOid = cProduct.Oid, PersonOid = 1 })).ProductPersonRow;
            Assert.Equal(1, (await cApi.GetProductPersonRows(new ProductPersonRowRestModelSearchCriteria { ProductOid = cProduct.Oid })).Total);
            await cApi.DeleteProductPersonRows(new List<int> { cRow.Oid });
            Assert.Equal(0, (await cApi.GetProductPersonRows(new ProductPersonRowRestModelSearchCriteria { ProductOid = cProduct.Oid })).Total);

            Assert.Equal(eStatus.OK, (await cApi.Delete(new List<int> { cProduct.Oid })).Status);
            Assert.Equal(1, (await cApi.Get(new ProductRestModelSearchCriteria())).Total);
            await cApi.DeleteCategory(new List<int> { cCategory.Oid });
            Assert.Empty((await cApi.GetCategories(new CategoryRestModelSearchCriteria())).Categories);
        }

        [Fact]
        public async Task PricingSearchAndRowFilter()
        {
            using var cServer = RentaRoServer.Start();
            var cApi = new Pricing.ApiRequests(await SignedIn(cServer));

            // The server holds exactly one pricing whose name matches "building"; Single fails if
            // it finds none or more than one.
            var cPricing = (await cApi.Get(new PricingBaseRestModelSearchCriteria { Name = "building" })).Pricings.Single();
            // Search returns chapter 02 and its child 02.01 for "concrete", while SearchVoices
            // returns only 02.01.
            var cAll = await cApi.Search(new PricingSearchRestModel { PricingOid = cPricing.Oid, Text = "concrete" });
            Assert.Equal(new[] { "02", "02.01" }, cAll.Chapters.Select(c => c.Code));
            var cVoices = await cApi.SearchVoices(new PricingSearchRestModel { PricingOid = cPricing.Oid, Text = "concrete" });
            Assert.Equal("02.01", cVoices.Chapters.Single().Code);

            // ParentIsNull limits the rows to the top level, ordered by code.
            var cTop = await cApi.GetRows(new PricingRowRestModelSearchCriteria { PricingOid = cPricing.Oid, ParentIsNull = true });
            Assert.Equal(new[] { "01", "02" }, cTop.Chapters.Select(c => c.Code));
            // Index 1 is chapter 02, given the order just asserted.
            int nConcrete = cTop.Chapters[1].Oid;
            var cChildren = await cApi.GetRows(new PricingRowRestModelSearchCriteria { PricingOid = cPricing.Oid, ParentOid = nConcrete });
            Assert.Equal(new[] { "02.01", "02.02" }, cChildren.Chapters.Select(c => c.Code));
            // Filtering by Oid returns the row itself followed by its children, in code order.
            var cBranch = await cApi.GetRows(new PricingRowRestModelSearchCriteria { PricingOid = cPricing.Oid, Oid = nConcrete });
            Assert.Equal(new[] { "02", "02.01", "02.02" }, cBranch.Chapters.Select(c => c.Code));
        }
    }
}

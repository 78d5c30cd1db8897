/*
 * Exercises a RentaRo REST service through three request classes that all wrap the one ApiClient
 * built here with EnableCookies set, so whatever the client keeps after the login, including the
 * access it reports through HasAccess, also serves the product and pricing calls. Each async
 * request is waited on with .Result, so the calls run strictly one after another on the calling
 * thread. A missing base URL gives exit code 2.
 */
using System;
using System.Linq;
using RentaRo.Api;
using RentaRo.Api.Models;
using Pricing = RentaRo.Api.Apis.MPPricingWeb;
using Products = RentaRo.Api.Apis.MPProductWeb;
using SignIn = RentaRo.Api.Apis.RentaRo;

namespace Examples
{
    /// <summary>
    /// Examples.exe rentaro &lt;baseUrl&gt; [user password]: signs in, saves and lists a product, runs a
    /// pricing search and logs out, printing each status and result.
    /// </summary>
    public static class RentaRoExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Examples.exe rentaro <baseUrl> [user password]");
                return 2;
            }
            var cClient = new ApiClient(new ApiClientSettings { RestUrl = args[0], EnableCookies = true });

            // Both credentials are taken from the arguments only when both are given: with just a
            // user name (two arguments in all), the demo/demo pair is used instead.
            var cLogin = new SignIn.ApiRequests(cClient).Login(args.Length > 2 ? args[1] : "demo", args.Length > 2 ? args[2] : "demo").Result;
            Console.WriteLine($"Login: {cLogin.Status} visitor {cLogin.Visitor?.Username} (oid {cLogin.Visitor?.Oid}) {cLogin.Error?.Message}");
            // With no access after the login attempt, the run ends with exit code 1 and no product
            // or pricing call is made.
            if (!cClient.HasAccess)
                return 1;

            var cProducts = new Products.ApiRequests(cClient);
            var cSaved = cProducts.Save(new ProductRestModel { Code = "EX-1", Name = "Example excavator hire", Price = 250m }).Result;
            Console.WriteLine($"Save product: {cSaved.Status} oid {cSaved.Product?.Oid} {cSaved.Product?.Name}");
            var cList = cProducts.Get(new ProductRestModelSearchCriteria { Name = "excavator" }).Result;
            // A null product list is replaced by an empty one, so the line prints no products
            // instead of Select throwing.
            Console.WriteLine($"Products matching 'excavator': {cList.Status} total {cList.Total}: " + string.Join(", ", (cList.Products ?? new System.Collections.Generic.List<ProductRestModel>()).Select(p => $"{p.Oid} {p.Code} {p.Name} {p.Price}")));

            var cSearch = new Pricing.ApiRequests(cClient).Search(new PricingSearchRestModel { Text = "excavation" }).Result;
            Console.WriteLine($"Pricing search 'excavation': {cSearch.Status} total {cSearch.Total}");
            foreach (var cChapter in cSearch.Chapters ?? new System.Collections.Generic.List<PricingChapterBaseRestModel>())
                Console.WriteLine($"  {cChapter.Code} {cChapter.Description} {cChapter.Unit} {cChapter.Price}");

            var cLogout = new SignIn.ApiRequests(cClient).Logout().Result;
            Console.WriteLine($"Logout: {cLogout.Status}");
            // Asking for the visitor after logout shows whether the session really ended.
            var cAfter = new SignIn.ApiRequests(cClient).GetCurrentVisitor().Result;
            Console.WriteLine($"Visitor after logout: {cAfter.Status} {cAfter.Error?.Message}");
            // Exit code 0 needs OK from both login and logout; the save, list, search and visitor
            // results do not affect it.
            return cLogin.Status == Utility.Status.eStatus.OK && cLogout.Status == Utility.Status.eStatus.OK ? 0 : 1;
        }
    }
}

/*
 * Runs an HttpListener on a free local port and checks the HTTP traffic DradarixService produces.
 * The listener answers exactly two requests in arrival order with fixed JSON and records each
 * request's method, path with query, and body. The test signs in, lists menus, and then checks
 * both the parsed results and the recorded requests. The sign-in must come first because its
 * answer supplies the token the menu request sends.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using InstantCore;
using InstantCore.Managers;
using Xunit;

namespace Program.Tests.InstantCore
{
    public class DradarixServiceTests
    {
        [Fact]
        public void SignInThenListMenus_PostsTheRoutesAndBodiesTheClientBuilds()
        {
            int port = Servers.HttpStandIn.FreePort();
            var requests = new List<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // GetContext blocks, so the listener is served on another task while the service
                // calls run on the test thread.
                var server = Task.Run(() =>
                {
                    // The first answer goes to the login request and the second to the menu
                    // request.
                    string[] answers =
                    {
                        "{\"Status\":0,\"Token\":\"tok-1\",\"Visitor\":{\"Oid\":7,\"Username\":\"ann\"}}",
                        "{\"Status\":0,\"Items\":[{\"MenuOid\":3,\"MenuName\":\"Lunch\",\"MenuVersion\":1,\"MenuPrice\":0,\"OwnerId\":7,\"TypeShared\":0,\"SplashScreen\":\"\",\"Options\":null}]}"
                    };
                    foreach (var answer in answers)
                    {
                        var context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + reader.ReadToEnd());
                        var bytes = System.Text.Encoding.UTF8.GetBytes(answer);
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });

                var service = new DradarixService(new InstantProvider("local", "http://127.0.0.1:" + port + "/"));
                // The space in "p w" is expected in the body as "p+w", as form encoding writes it.
                var access = service.AccessWithCredentials("ann", "p w", out InstantUser user);
                // take: 5 is expected as nTake=5, alongside nFrom=0 and the token from the login
                // answer.
                var load = service.LoadDradarixs(out List<DradarixObj> menus, take: 5);
                // If the client sends fewer than two requests, the task is still blocked in
                // GetContext and the wait fails after five seconds.
                Assert.True(server.Wait(5000));

                Assert.Equal(InstantStatus.SUCCESS, access.Status);
                Assert.Equal("tok-1", user.Token);
                Assert.Null(load.Error);
                Assert.Equal("Lunch", Assert.Single(menus).Name);
                Assert.Equal(new[]
                {
                    "POST /Admin/Login/Login?eResponse=1 csLogin=ann&csPassword=p+w",
                    "POST /admin/MPConfigWeb/Menu/GetMenus TOKEN=tok-1&nTake=5&nFrom=0"
                }, requests);
            }
        }
    }
}

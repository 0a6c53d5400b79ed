using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Droid.Tests
{
    // Team settings, the team payment page and sending to the PC, with the backend and PC peer
    // stand-ins running (scripts/servers.sh).
    public class TeamTests
    {
        // The backend keeps its teams between runs: each test makes a team of its own.
        static string NewTeamName() => "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        // Creates a team on the Team Settings page; its admin is signed in on this phone.
        static string CreateTeam(Phone phone, string team, string accessKey)
        {
            // The fields are filled by their labels in the page's order, and the screen after Save
            // is returned so callers can check the team state.
            phone.OpenFromFlyout("Team Settings");
            phone.Send("tap Premium Team New");
            phone.Send("type Team Name = " + team);
            phone.Send("type Access Key = " + accessKey);
            phone.Send("type Team User Name = boss");
            phone.Send("type Admin Password = secret");
            phone.Send("type team Admin Email = boss@example.com");
            return phone.Send("tap Save");
        }

        // A backend of the test's own on a free port: it hands each request to answer.
        static HttpListener Backend(Func<HttpListenerContext, Task> answer, out string apiUri)
        {
            // HttpListener needs its prefix to end in a slash; the same URI goes to the phone as
            // its ApiUri pref.
            apiUri = "http://127.0.0.1:" + Phone.FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(apiUri);
            listener.Start();
            // The loop runs on the thread pool so the listener is returned at once; requests are
            // served one after another, each closed after answer has written its body, which ends
            // the reply.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    await answer(context);
                    context.Response.Close();
                }
            });
            return listener;
        }

        // One that gives every function the same answer, one the stand-in never gives.
        static HttpListener Answering(string body, out string apiUri) =>
            Backend(context => context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body)).AsTask(), out apiUri);

        // The backend stand-in behind one that answers a scan list's line calls (get and save)
        // with an empty 200: no response object.
        static HttpListener LinelessBackend(out string apiUri) => Backend(async context =>
        {
            var path = context.Request.Url.PathAndQuery;
            if (!path.Contains("/BarcodeItemsGetFun") && !path.Contains("/BarcodeItemsSetFun"))
            {
                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:7071" + path) { Content = new ByteArrayContent(body.ToArray()) };
                // Only these three request headers are copied to the forwarded request.
                foreach (var key in new[] { "Team", "AccessKey", "AdminPassword" })
                    request.Headers.TryAddWithoutValidation(key, context.Request.Headers[key]);
                var response = await client.SendAsync(request);
                // The reply is marked as JSON and carries the backend's body; the backend's status
                // code is not passed on.
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(await response.Content.ReadAsByteArrayAsync());
            }
        }, out apiUri);

        /// <summary>
        /// Shared by every request that LinelessBackend forwards.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        [Fact]
        public void AnAdminCreatesATeamAndAMemberSignsInWithItsNameAndAccessKey()
        {
            // The admin's phone is disposed before the member's starts, and each has its own home
            // folder, so the member shares nothing with it but the team name and access key it
            // types.
            var team = NewTeamName();
            using (var admin = new Phone())
            {
                var created = CreateTeam(admin, team, "key1");
                Assert.Contains("[x] Team Use", created);
                // The line after [Sign In] names the role: Team Admin for the creator, Team User
                // for the member.
                Assert.Contains("[Sign In]" + Environment.NewLine + "Team Admin", created);
            }
            using (var member = new Phone())
            {
                member.OpenFromFlyout("Team Settings");
                member.Send("type Team Name = " + team);
                member.Send("type Access Key = key1");
                member.Send("type Team User Name = joe");
                var signedIn = member.Send("tap Sign In");
                Assert.Contains("[x] Team Use", signedIn);
                Assert.Contains("[Sign In]" + Environment.NewLine + "Team User", signedIn);
            }
        }

        [Fact]
        public void APurchaseThatBillingRefusesLeavesTheTeamUnpaid()
        {
            using (var phone = new Phone())
            {
                CreateTeam(phone, NewTeamName(), "key2");
                phone.OpenFromFlyout("Payment Team");
                // The Team-5 plan's button (its price text is empty: the store has no products).
                var refused = phone.Send("tap image");
                // The store refuses the purchase, and after OK the page does not show the team as
                // in use.
                Assert.Contains("(dialog) PaymentNotAllowed: Payment does not seem to be enabled/allowed", refused);
                Assert.DoesNotContain("The Team is using it.", phone.Send("tap OK"));
            }
        }

        [Fact]
        public void ASharedListWhoseLinesTheBackendAnswersWithNothingKeepsItsLinesAndSends()
        {
            var team = NewTeamName();
            // ScannerDevice=20 makes the list take codes from the Line feed input, as with the
            // keyboard wedge; every call reaches LinelessBackend first.
            using (LinelessBackend(out var apiUri))
            using (var phone = new Phone("ApiUri=" + apiUri, "ScannerDevice=20"))
            {
                CreateTeam(phone, team, "key3");
                phone.Send("tick Enable team data sharing");
                phone.OpenFromFlyout("Screen View Barcode Scan");
                var title = "Shelf " + team;
                // The empty answer to a line call shows a Warning dialog with an empty code, which
                // OK dismisses.
                Assert.Contains("(dialog) Warning: ,", phone.OpenNewScanList(title));
                phone.Send("tap OK");
                phone.Send("type Line feed input = 4006381333931");
                phone.Send("enter");
                // Leaving the list sends its lines to be saved, and that empty answer warns too.
                Assert.Contains("(dialog) Warning: ,", phone.Send("back"));
                phone.Send("tap OK");

                phone.Send("tap " + title);
                // After the warning from the empty get, the reopened list still shows the typed
                // line.
                Assert.NotNull(Phone.Row(phone.Send("tap OK"), "4006381333931"));
                phone.Send("tap send64");
                // The send goes to the PC peer at the app's own port setting, and the dialog
                // reports the count the peer received.
                Assert.Contains("(dialog) Send: 1 lines of \"" + title + "\" received", phone.Send("tap OK"));
            }
        }

        [Fact]
        public void AListMadeBeforeTeamDataSharingTakesANewTitle()
        {
            using (var phone = new Phone())
            {
                // The list Local is made before team mode is on, then renamed once team data
                // sharing is enabled.
                phone.Send("tap plus64");
                phone.Send("type Local");
                phone.Send("tap OK");
                CreateTeam(phone, NewTeamName(), "key3");
                phone.Send("tick Enable team data sharing");
                phone.OpenFromFlyout("Screen View Barcode Scan");
                phone.Send("tap pencil64");
                phone.Send("type Barcode Scan = Renamed");
                // The renamed list shows (0), as it has no lines.
                Assert.Contains("(0)Renamed |", phone.Send("tap OK"));
            }
        }

        [Fact]
        public void SendToPcPushesTheListsLinesToThePeer()
        {
            using (var phone = new Phone())
            {
                // Each run gets a title of its own, so it differs from the lists of other runs.
                var title = "Shelf " + NewTeamName();
                phone.OpenNewScanList(title);
                phone.Send("camera " + Phone.Ean13);
                phone.Send("camera");
                // One line was scanned from the image, so the peer reports 1 line.
                Assert.Contains("(dialog) Send: 1 lines of \"" + title + "\" received", phone.Send("tap send64"));
            }
        }

        // The team edit opens on the admin's info only: a success without it, or an error with it, is a warning.
        [Theory]
        [InlineData("{\"Code\":\"00\"}", "(dialog) Warning: 00,")]
        [InlineData("{\"Code\":\"24\",\"TeamInfoAdmin\":{\"UserName\":\"boss\"}}", "(dialog) Warning: 24,")]
        public void TeamEditWarnsOnAnAnswerWithoutTheAdminsInfo(string answer, string warning)
        {
            // The same body answers every call, and the prefs start the phone already signed in as
            // team admin, so no team is created.
            using (Answering(answer, out var apiUri))
            using (var phone = new Phone("ApiUri=" + apiUri, "TeamInfo=T", "AccessKey=key", "AdminPassword=secret", "TeamUserName=boss", "IsTeamAdmin=true", "IsTeam=true", "IsTeamMode=true"))
            {
                phone.OpenFromFlyout("Team Settings");
                phone.Send("wait 1"); // the page's own team check
                var edit = phone.Send("tap Premium Team Edit");
                Assert.Contains(warning, edit);
                // No popup opens with the warning, so the edit form stays closed.
                Assert.DoesNotContain("(popup)", edit);
            }
        }

        [Fact]
        public void PullingTheMasterFromTheTeamAndThePcKeepsTheTeamsBarcodes()
        {
            // The scan lists' page asks for the team's lists first: there are none.
            var master = "{\"Code\":\"00\",\"BarcodeHeaders\":[],\"BarcodeModels\":[{\"Barcode\":\"C111\",\"BarcodeName\":\"Cloud apple\"}]}";
            // This body answers the lists query with no headers and the master pull with one
            // model.
            using (Answering(master, out var apiUri))
            using (var phone = new Phone("ApiUri=" + apiUri, "TeamInfo=T", "AccessKey=key", "IsTeamMode=true", "IsTeam=true", "IsTeamDataShare=true", "IsBarcodeMasterDeleteInsert=true"))
            {
                phone.OpenFromFlyout("Barcode Master");
                // Tapping send64 on the Barcode Master page pulls the master, and the team's C111
                // row is shown.
                Assert.Contains("- C111 | Cloud apple |", phone.Send("tap send64"));
            }
        }

        // With the camera (10) and the keyboard wedge (20): the page stays in use while the peer
        // is silent, and shows its answer when it comes.
        [Theory]
        [InlineData("10")]
        [InlineData("20")]
        public void SendToAPeerThatAnswersLateKeepsThePageInUse(string device)
        {
            // Port 0 lets the system pick the port; nothing is accepted until after the tap, so
            // the phone's connection waits unanswered.
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            try
            {
                using (var phone = new Phone("ScannerDevice=" + device, "Port=" + ((IPEndPoint)peer.LocalEndpoint).Port))
                {
                    phone.OpenNewScanList("Shelf " + NewTeamName());
                    // The tap returns while the peer is silent, so no Send dialog is shown yet.
                    Assert.DoesNotContain("(dialog) Send", phone.Send("tap send64"));
                    using (var client = peer.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        var request = "";
                        var buffer = new byte[8192];
                        // Reads until the request text holds the <EOF> marker, however many reads
                        // that takes.
                        while (!request.Contains("<EOF>"))
                            request += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                        // The answer is JSON with CMD RESPONSE and the RESULT that the dialog must
                        // show.
                        stream.Write(Encoding.UTF8.GetBytes("{\"CMD\":\"RESPONSE\",\"RESULT\":\"late\"}"));
                    }
                    // wait 1 lets the phone receive the late answer and show its RESULT.
                    Assert.Contains("(dialog) Send: late", phone.Send("wait 1"));
                }
            }
            finally
            {
                // Stopped in finally, so the port is released even when an assertion fails.
                peer.Stop();
            }
        }
    }
}

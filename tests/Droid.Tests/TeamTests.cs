using System;
using System.Net;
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
            phone.OpenFromFlyout("Team Settings");
            phone.Send("tap Premium Team New");
            phone.Send("type Team Name = " + team);
            phone.Send("type Access Key = " + accessKey);
            phone.Send("type Team User Name = boss");
            phone.Send("type Admin Password = secret");
            phone.Send("type team Admin Email = boss@example.com");
            return phone.Send("tap Save");
        }

        // A backend that gives every function the same answer, one the stand-in never gives.
        static HttpListener Answering(string body, out string apiUri)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            apiUri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(apiUri);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void AnAdminCreatesATeamAndAMemberSignsInWithItsNameAndAccessKey()
        {
            var team = NewTeamName();
            using (var admin = new Phone())
            {
                var created = CreateTeam(admin, team, "key1");
                Assert.Contains("[x] Team Use", created);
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
                Assert.Contains("(dialog) PaymentNotAllowed: Payment does not seem to be enabled/allowed", refused);
                Assert.DoesNotContain("The Team is using it.", phone.Send("tap OK"));
            }
        }

        [Fact]
        public void AListMadeBeforeTeamDataSharingTakesANewTitle()
        {
            using (var phone = new Phone())
            {
                phone.Send("tap plus64");
                phone.Send("type Local");
                phone.Send("tap OK");
                CreateTeam(phone, NewTeamName(), "key3");
                phone.Send("tick Enable team data sharing");
                phone.OpenFromFlyout("Screen View Barcode Scan");
                phone.Send("tap pencil64");
                phone.Send("type Barcode Scan = Renamed");
                Assert.Contains("(0)Renamed |", phone.Send("tap OK"));
            }
        }

        [Fact]
        public void SendToPcPushesTheListsLinesToThePeer()
        {
            using (var phone = new Phone())
            {
                var title = "Shelf " + NewTeamName();
                phone.OpenNewScanList(title);
                phone.Send("camera " + Phone.Ean13);
                phone.Send("camera");
                Assert.Contains("(dialog) Send: 1 lines of \"" + title + "\" received", phone.Send("tap send64"));
            }
        }

        // The team edit opens on the admin's info only: a success without it, or an error with it, is a warning.
        [Theory]
        [InlineData("{\"Code\":\"00\"}", "(dialog) Warning: 00,")]
        [InlineData("{\"Code\":\"24\",\"TeamInfoAdmin\":{\"UserName\":\"boss\"}}", "(dialog) Warning: 24,")]
        public void TeamEditWarnsOnAnAnswerWithoutTheAdminsInfo(string answer, string warning)
        {
            using (Answering(answer, out var apiUri))
            using (var phone = new Phone("ApiUri=" + apiUri, "TeamInfo=T", "AccessKey=key", "AdminPassword=secret", "TeamUserName=boss", "IsTeamAdmin=true", "IsTeam=true", "IsTeamMode=true"))
            {
                phone.OpenFromFlyout("Team Settings");
                phone.Send("wait 1"); // the page's own team check
                var edit = phone.Send("tap Premium Team Edit");
                Assert.Contains(warning, edit);
                Assert.DoesNotContain("(popup)", edit);
            }
        }

        [Fact]
        public void PullingTheMasterFromTheTeamAndThePcKeepsTheTeamsBarcodes()
        {
            // The scan lists' page asks for the team's lists first: there are none.
            var master = "{\"Code\":\"00\",\"BarcodeHeaders\":[],\"BarcodeModels\":[{\"Barcode\":\"C111\",\"BarcodeName\":\"Cloud apple\"}]}";
            using (Answering(master, out var apiUri))
            using (var phone = new Phone("ApiUri=" + apiUri, "TeamInfo=T", "AccessKey=key", "IsTeamMode=true", "IsTeam=true", "IsTeamDataShare=true", "IsBarcodeMasterDeleteInsert=true"))
            {
                phone.OpenFromFlyout("Barcode Master");
                Assert.Contains("- C111 | Cloud apple |", phone.Send("tap send64"));
            }
        }
    }
}

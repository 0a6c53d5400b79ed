/*
 * Runs AzureFunctionService and SocketClient against local servers whose ports come from
 * BACKEND_PORT and PCPEER_PORT. For each test, the constructor points GlobalSetting.ApiUri and the
 * Settings address and port at them. Dispose puts back the values saved in before. The team tests
 * start from NewTeam, which creates a team on the server and stores its credentials in Settings,
 * where calls such as PutMembers read them. The socket tests exchange files with the PC peer under
 * .run/pcpeer at the repository root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BarcodeScanner.Helpers;
using BarcodeScanner.Models;
using BarcodeScanner.Models.Request;
using BarcodeScanner.Services;
using Newtonsoft.Json;

namespace Phone.Tests;

// AzureFunctionService and SocketClient against the stand-in servers that scripts/servers.sh
// starts (test.sh runs it first), on the same ports: BACKEND_PORT (7071), PCPEER_PORT (11000).
// The addresses go back as they were afterwards, for the tests that expect no server.
public class ServerTests : IDisposable
{
    static readonly CancellationToken None = CancellationToken.None;
    static readonly string PcPeerData = Path.Combine(RepoRoot(), ".run", "pcpeer");
    /// <summary>
    /// Field initialisers run before the constructor body, so these are the values as they stood
    /// before this test changed them.
    /// </summary>
    readonly string[] before = { GlobalSetting.Instance.ApiUri, Settings.ServerIP, Settings.Port };

    public ServerTests()
    {
        // Falls back to port 7071 when BACKEND_PORT is unset, and to 11000 for the peer.
        GlobalSetting.Instance.ApiUri = $"http://127.0.0.1:{Environment.GetEnvironmentVariable("BACKEND_PORT") ?? "7071"}/";
        Settings.ServerIP = "127.0.0.1";
        Settings.Port = Environment.GetEnvironmentVariable("PCPEER_PORT") ?? "11000";
    }

    public void Dispose()
    {
        GlobalSetting.Instance.ApiUri = before[0];
        Settings.ServerIP = before[1];
        Settings.Port = before[2];
    }

    /// <summary>
    /// Walks up from the test binaries' folder to the first one holding BarcodeScanner.sln.
    /// </summary>
    static string RepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "BarcodeScanner.sln")))
            dir = dir.Parent;
        return dir.FullName;
    }

    // A new team each run; the name has a space, a slash and Hangul, which go URL-encoded in the headers.
    static async Task<TeamInfo> NewTeam()
    {
        // A new GUID in the name keeps this team apart from teams made by earlier runs on the same
        // server. Creation must return 00 before the test goes on.
        var team = new TeamInfo { Team = "Team /한 " + Guid.NewGuid().ToString("N"), AccessKey = "key 1", AdminPassword = "admin pw", AdminEmail = "boss@example.com", UserName = "boss", IsTeamMemberSeparation = "N" };
        Assert.Equal("00", (await AzureFunctionService.Instance.ScannerDbCreate(team, None)).Code);
        // Calls that take no team argument read these values. TeamChecksRefuseWrongCredentials
        // later overwrites AdminPassword so that PutMembers is refused.
        Settings.Team = team.Team;
        Settings.AccessKey = team.AccessKey;
        Settings.AdminPassword = team.AdminPassword;
        return team;
    }

    static Member Device(string uuid, string user) => new Member { Uuid = uuid, UserName = user, IsUse = "Y" };

    [Fact]
    public async Task CreateTeamThenConfirmAdminAndMember()
    {
        var team = await NewTeam();

        // The admin check needs the admin password. The member check needs only the access key and
        // a user name, here "ann", who was never registered, and both answer 00.
        var admin = await AzureFunctionService.Instance.GetTeamAdmin(new TeamInfo { Team = team.Team, AccessKey = team.AccessKey, AdminPassword = team.AdminPassword, UserName = "boss" }, None);
        var user = await AzureFunctionService.Instance.GetTeamUser(new TeamInfo { Team = team.Team, AccessKey = team.AccessKey, UserName = "ann" }, None);

        Assert.Equal("00", admin.Code);
        Assert.Equal("boss@example.com", admin.TeamInfoAdmin.AdminEmail);
        // A team that has just been created is not a paying team.
        Assert.False(admin.IsPayTeam);
        Assert.Equal("00", user.Code);
    }

    [Fact]
    public async Task TeamChecksRefuseWrongCredentials()
    {
        var team = await NewTeam();
        var afs = AzureFunctionService.Instance;

        // Creating the same team again gives 91, and an empty team name gives 20. A wrong admin
        // password gives 24, both directly and through PutMembers once Settings holds it. A wrong
        // access key gives 21.
        Assert.Equal("91", (await afs.ScannerDbCreate(team, None)).Code);
        Assert.Equal("20", (await afs.ScannerDbCreate(new TeamInfo { Team = "", UserName = "boss" }, None)).Code);
        Assert.Equal("24", (await afs.GetTeamAdmin(new TeamInfo { Team = team.Team, AccessKey = team.AccessKey, AdminPassword = "wrong" }, None)).Code);
        Assert.Equal("21", (await afs.GetTeamUser(new TeamInfo { Team = team.Team, AccessKey = "wrong", UserName = "ann" }, None)).Code);
        Settings.AdminPassword = "wrong";
        Assert.Equal("24", (await afs.PutMembers(new MembersPutReq { Status = "DISABLE" }, None)).Code);
    }

    [Fact]
    public async Task ScanListAndItsLinesSaveAndFetch()
    {
        var team = await NewTeam();
        var afs = AzureFunctionService.Instance;
        var header = new BarcodeHeaderModel { Title = "Shelf A", HeaderDate = DateTime.Today.ToString("yyyy-MM-dd"), ServerHeaderID = -1, Team = team.Team, User = "boss" };
        // The server assigns the header's ID, and every line carries it as ServerHeaderID.
        var id = (await afs.SetBarcodeHeader(new BarcodeHeaderSetReq { BarcodeHeader = header }, None)).Id;
        var lines = new List<BarcodeItemsModel>
        {
            new BarcodeItemsModel { Barcode = "8801", OrderQty = 2, Guid = "g1", ServerHeaderID = id, ServerLineID = -1 },
            new BarcodeItemsModel { Barcode = "8802", OrderQty = 1, Guid = "g2", ServerHeaderID = id, ServerLineID = -1 },
        };
        // The first save reports both lines. The same list is then sent again with one line
        // flagged IsChange and the other set unused. The server keeps both rows with their new
        // values: 8801 at 5 and in use, and 8802 marked N, not removed.
        var first = await afs.SetBarcodeItems(new BarcodeItemsSetReq { ServerHeaderID = id, BarcodeItems = lines }, None);
        // the second device changes one line and deletes the other
        lines[0].OrderQty = 5;
        lines[0].IsChange = "Y";
        lines[1].IsUse = "N";
        await afs.SetBarcodeItems(new BarcodeItemsSetReq { ServerHeaderID = id, BarcodeItems = lines }, None);

        var today = DateTime.Today.ToString("yyyy-MM-dd");
        // IsTeamAdmin with today's range lists the team's headers. Only Shelf A exists, because
        // the team is new.
        var headers = await afs.GetBarcodeHeader(new BarcodeHeaderGetReq { Team = team.Team, User = "boss", IsTeamAdmin = true, DateFrom = today, DateTo = today }, None);
        var items = await afs.GetBarcodeItems(new BarcodeItemsGetReq { Team = team.Team, ServerHeaderID = id }, None);

        Assert.True(id > 0);
        Assert.Equal(2, first.ResultCount);
        Assert.Equal("Shelf A", Assert.Single(headers.BarcodeHeaders).Title);
        // Sorting makes the check independent of the order the server returns lines in. Each line
        // also gets a server ID above zero, though both were sent with -1.
        Assert.Equal(new[] { "8801:5:Y", "8802:1:N" }, items.BarcodeItems.Select(i => $"{i.Barcode}:{i.OrderQty}:{i.IsUse}").OrderBy(s => s));
        Assert.All(items.BarcodeItems, i => Assert.True(i.ServerLineID > 0));
    }

    [Fact]
    public async Task MembersRegisterListRevokeAndDelete()
    {
        var team = await NewTeam();
        var afs = AzureFunctionService.Instance;
        await afs.SetMember(team, new MemberSetReq { Team = team.Team, Member = Device("dev-1", "ann") }, None);
        await afs.SetMember(team, new MemberSetReq { Team = team.Team, Member = Device("dev-2", "bob") }, None);

        // DISABLE keeps dev-1 and sets its IsUse to N, while DelMembers removes dev-2. So the list
        // holds ann alone and the team total is one.
        await afs.PutMembers(new MembersPutReq { Status = "DISABLE", Members = { Device("dev-1", "ann") } }, None);
        await afs.DelMembers(new MembersDelReq { Members = { Device("dev-2", "bob") } }, None);
        var members = await afs.GetMembers(new MembersGetReq { Team = team.Team }, None);
        var ann = await afs.GetMember(new MemberGetReq { Team = team.Team, Uuid = "dev-1" }, None);

        Assert.Equal("ann", Assert.Single(members.Members).UserName);
        Assert.Equal("N", ann.Member.IsUse);
        Assert.Equal(1, ann.TotalMember);
    }

    [Fact]
    public void PushSendsTheListToThePc()
    {
        // A GUID in the title lets the test pick out its own file among those pushed by earlier
        // runs.
        var header = new BarcodeHeaderModel { ID = 7, Title = "Shelf " + Guid.NewGuid().ToString("N") };
        var items = new List<BarcodeItemsModel> { new BarcodeItemsModel { Barcode = "8801", OrderQty = 3 }, new BarcodeItemsModel { Barcode = "8802", OrderQty = 1 } };

        // Push sends the dictionary, closed by the EOF entry. It returns the peer's reply text,
        // which names the line count and the title.
        var result = SocketClient.Instance.Push(new Dictionary<string, string>
        {
            { "CMD", "PUSH" },
            { "UDID", "dev-1" },
            { "USER_NAME", "ann" },
            { "HEADER", JsonConvert.SerializeObject(header) },
            { "ITEM", JsonConvert.SerializeObject(items) },
            { "EOF", "<EOF>" }
        });

        Assert.Equal($"2 lines of \"{header.Title}\" received", result);
        // The peer keeps each push as a file under pushed. Single fails if the title appears in no
        // file or in several.
        var saved = Directory.GetFiles(Path.Combine(PcPeerData, "pushed")).Select(File.ReadAllText).Single(t => t.Contains(header.Title));
        Assert.Contains("8802", saved);
    }

    [Fact]
    public void PullBarcodeMasterReadsThePcMaster()
    {
        var master = new List<BarcodeModel> { new BarcodeModel { Barcode = "8801", BarcodeName = "Tea", AlterQty = 6 }, new BarcodeModel { Barcode = "8802", BarcodeName = "Coffee" } };
        // The master is written where the peer reads it before the pull. An AlterQty left unset
        // comes back as 0.
        File.WriteAllText(Path.Combine(PcPeerData, "barcode-master.json"), JsonConvert.SerializeObject(master));

        var pulled = SocketClient.Instance.PullBarcodeMaster();

        Assert.Equal(new[] { "8801 Tea 6", "8802 Coffee 0" }, pulled.Select(b => $"{b.Barcode} {b.BarcodeName} {b.AlterQty}"));
    }
}

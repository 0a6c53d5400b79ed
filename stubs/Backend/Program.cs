// Stands in for the phone app's cloud backend: the functions AzureFunctionService posts to, keeping what they are sent in <data>/backend.json.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

// Backend.dll [port] [data folder]; BACKEND_PORT and BACKEND_DATA when no argument is given.
var port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BACKEND_PORT") ?? "7071";
var dataDir = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("BACKEND_DATA") ?? "backend-data";
Directory.CreateDirectory(dataDir);
var file = Path.Combine(dataDir, "backend.json");
var store = File.Exists(file)
    ? JsonNode.Parse(File.ReadAllText(file)).AsObject()
    : new JsonObject { ["Teams"] = new JsonObject(), ["UserAuths"] = new JsonObject() };
var teams = store["Teams"].AsObject();
var auths = store["UserAuths"].AsObject();
var indented = new JsonSerializerOptions { WriteIndented = true };

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

// Every function is a POST to /api/<name>; the ?code= key is not checked. Business errors go back
// as HTTP 200 with a Code other than "00", as the client reads them.
app.MapPost("/api/{fun}", async (string fun, HttpRequest http) =>
{
    var text = await new StreamReader(http.Body).ReadToEndAsync();
    var body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    // The client URL-encodes each header value (space as +).
    string Header(string name) => WebUtility.UrlDecode(http.Headers[name].ToString());
    JsonObject res;
    lock (store)
    {
        res = Handle(fun, Header("Team"), Header("AccessKey"), Header("AdminPassword"), body);
        if (res != null)
            File.WriteAllText(file, store.ToJsonString(indented));
    }
    return res == null ? Results.NotFound() : Results.Text(res.ToJsonString(), "application/json");
});

Console.WriteLine($"Backend listening on http://127.0.0.1:{port}, data in {Path.GetFullPath(file)}");
app.Run();

JsonObject Handle(string fun, string teamName, string accessKey, string adminPassword, JsonNode body)
{
    var now = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
    switch (fun)
    {
        case "ScannerDbCreateFun":
            if (S(body, "Team") == "" || S(body, "UserName") == "")
                return Fail("20", "Team name and administrator ID are required.");
            if (teams.ContainsKey(S(body, "Team")))
                return Fail("91", "This team exists already.");
            teams[S(body, "Team")] = new JsonObject
            {
                ["Info"] = body.DeepClone(), ["NextId"] = 1, ["Members"] = new JsonArray(),
                ["Headers"] = new JsonArray(), ["Items"] = new JsonArray(), ["BarcodeModels"] = new JsonArray(),
            };
            return Ok();
        case "TeamAdminSetFun":
            // The edit may bring a new access key, so the old admin password proves the admin here.
            if (teamName == "")
                return Fail("22", "Enter the team name.");
            if (teams[teamName] is not JsonObject edited)
                return Fail("21", "No such team.");
            if (S(edited["Info"], "AdminPassword") != S(body, "OldAdminPassword"))
                return Fail("24", "Wrong team administrator password.");
            foreach (var key in new[] { "AccessKey", "AdminPassword", "AdminEmail", "UserName", "IsTeamMemberSeparation" })
                edited["Info"][key] = S(body, key);
            return Ok();
        case "AppleGetSubscriptionsFun":
            // No App Store can be asked here: every transaction is answered as not subscribed
            // (status 2, expired, with no expiry date).
            return Ok(("Message", "not subscribed"), ("Status", 2));
        case "UserValidate":
            // An order is bound to the device (Uuid) that first validated it, and to its team.
            var order = S(body, "OrderId");
            if (order == "")
                return Fail("10", "No order to validate.");
            var bound = auths[order];
            if (bound != null && S(bound, "Uuid") != S(body, "Uuid"))
                return Fail("10", "This order is in use on another device.");
            var auth = body.DeepClone();
            auth["Team"] = bound != null && S(bound, "Team") != "" ? S(bound, "Team") : S(body, "Team");
            auth["CreatedDate"] = bound != null ? S(bound, "CreatedDate") : now;
            auth["ModifiedDate"] = now;
            auths[order] = auth;
            return Ok();
        case "UserAuthGetFun":
            return Ok(("UserAuth", auths[S(body, "OrderId")]?.DeepClone()));
    }

    string[] teamFuns = { "TeamAdminGetFun", "TeamAdmin2GetFun", "TeamUserGetFun", "BarcodeHeaderDelFun", "BarcodeHeaderGetFun",
        "BarcodeHeaderSetFun", "BarcodeItemsGetFun", "BarcodeItemsSetFun", "MemberSetFun", "MemberGetFun", "MembersGetFun",
        "MembersDelFun", "MembersPutFun", "PayTeamSetFun", "BarcodeMasterGetFun" };
    if (!teamFuns.Contains(fun))
        return null;
    // The rest act for one team, named and proved by the Team and AccessKey headers.
    if (teamName == "")
        return Fail("22", "Enter the team name.");
    if (teams[teamName] is not JsonObject team || S(team["Info"], "AccessKey") != accessKey)
        return Fail("21", "No such team, or a wrong access key.");
    var info = team["Info"];
    if ((fun is "TeamAdminGetFun" or "TeamAdmin2GetFun" && S(body, "AdminPassword") != S(info, "AdminPassword"))
        || (fun is "MembersDelFun" or "MembersPutFun" && adminPassword != S(info, "AdminPassword")))
        return Fail("24", "Wrong team administrator password.");
    var members = team["Members"].AsArray();
    var headers = team["Headers"].AsArray();
    var items = team["Items"].AsArray();
    // No store can confirm a team purchase here, so no team is answered as paid.
    var isPayTeam = false;

    switch (fun)
    {
        case "TeamAdminGetFun":
        case "TeamAdmin2GetFun":
            var admin = info.DeepClone().AsObject();
            admin.Remove("AdminPassword");
            admin.Remove("OldAdminPassword");
            return Ok(("TeamInfoAdmin", admin), ("IsPayTeam", isPayTeam));
        case "TeamUserGetFun":
            return Ok();
        case "BarcodeHeaderGetFun":
            // Deleted lists (IsUse "N") go back too, so that other devices drop them. With member
            // separation a member sees only the lists of its user name.
            var from = S(body, "DateFrom");
            var to = S(body, "DateTo");
            var separate = S(info, "IsTeamMemberSeparation") == "Y";
            var isAdmin = body?["IsTeamAdmin"]?.GetValue<bool>() == true;
            var found = headers.Where(h => (from == "" || string.CompareOrdinal(S(h, "HeaderDate"), from) >= 0)
                && (to == "" || string.CompareOrdinal(S(h, "HeaderDate"), to) <= 0)
                && (!separate || isAdmin || S(h, "User") == S(body, "User")));
            return Ok(("BarcodeHeaders", Copy(found)), ("IsTeamMemberSeparation", separate ? "Y" : "N"));
        case "BarcodeHeaderSetFun":
            // ServerHeaderID -1 saves a new list and answers its new id; a known id replaces that list.
            var header = body["BarcodeHeader"].DeepClone();
            header["Team"] = teamName;
            var id = Int(header, "ServerHeaderID");
            if (id <= 0)
            {
                id = NextId(team);
                header["ServerHeaderID"] = id;
                headers.Add(header);
            }
            else
            {
                var old = headers.FirstOrDefault(h => Int(h, "ServerHeaderID") == id);
                if (old == null)
                    return Fail("23", "No such scan list.");
                headers[headers.IndexOf(old)] = header;
            }
            return Ok(("Id", id));
        case "BarcodeHeaderDelFun":
            var deleted = headers.FirstOrDefault(h => Int(h, "ServerHeaderID") == Int(body?["BarcodeHeader"], "ServerHeaderID"));
            if (deleted != null)
                deleted["IsUse"] = "N";
            return Ok();
        case "BarcodeItemsGetFun":
            return Ok(("BarcodeItems", Copy(items.Where(i => Int(i, "ServerHeaderID") == Int(body, "ServerHeaderID")))));
        case "BarcodeItemsSetFun":
            // Lines merge by Guid: a new one is added with a new ServerLineID, a line sent with
            // IsUse "N" is marked deleted, one sent with IsChange "Y" replaces the stored one; the
            // answer holds every line of the list, deleted ones too.
            var listId = Int(body, "ServerHeaderID");
            var count = 0;
            foreach (var sent in body["BarcodeItems"].AsArray())
            {
                var line = sent.DeepClone();
                line["Team"] = teamName;
                line["ServerHeaderID"] = listId;
                line["IsChange"] = "N";
                var stored = items.FirstOrDefault(i => Int(i, "ServerHeaderID") == listId && S(i, "Guid") == S(sent, "Guid"));
                if (stored == null)
                {
                    line["ServerLineID"] = NextId(team);
                    items.Add(line);
                }
                else if (S(sent, "IsUse") == "N" && S(stored, "IsUse") != "N")
                    stored["IsUse"] = "N";
                else if (S(sent, "IsChange") == "Y")
                {
                    line["ServerLineID"] = Int(stored, "ServerLineID");
                    items[items.IndexOf(stored)] = line;
                }
                else
                    continue;
                count++;
            }
            return Ok(("ResultCount", count), ("BarcodeItems", Copy(items.Where(i => Int(i, "ServerHeaderID") == listId))));
        case "BarcodeMasterGetFun":
            return Ok(("BarcodeModels", team["BarcodeModels"].DeepClone()));
        case "MemberSetFun":
            // A device (Uuid) is saved once; saving it again keeps its first date and the use flag
            // the admin gave it.
            var member = body["Member"].DeepClone();
            var known = members.FirstOrDefault(m => S(m, "Uuid") == S(member, "Uuid"));
            member["CreatedDate"] = known != null ? S(known, "CreatedDate") : now;
            member["ModifiedDate"] = now;
            member["IsUse"] = known != null ? S(known, "IsUse") : "Y";
            if (known == null)
                members.Add(member);
            else
                members[members.IndexOf(known)] = member;
            return Capacity(("Id", members.IndexOf(member) + 1));
        case "MemberGetFun":
            return Capacity(("Member", members.FirstOrDefault(m => S(m, "Uuid") == S(body, "Uuid"))?.DeepClone()));
        case "MembersGetFun":
            return Ok(("Members", members.DeepClone()));
        case "MembersDelFun":
            var gone = Chosen();
            foreach (var m in gone)
                members.Remove(m);
            return Ok(("ResultCount", gone.Count));
        case "MembersPutFun":
            var changed = Chosen();
            foreach (var m in changed)
                m["IsUse"] = S(body, "Status") == "ENABLE" ? "Y" : "N";
            return Ok(("ResultCount", changed.Count));
        default: // PayTeamSetFun: CREATE, PATCH and RESTORE all keep the team's purchase as sent
            foreach (var key in new[] { "OrderId", "Platform", "SkuId", "PurchaseToken", "SubExpirationDate", "SubscriptionState" })
                info[key] = S(body?["PayTeamInfo"], key);
            return Ok();
    }

    List<JsonNode> Chosen()
    {
        var uuids = body["Members"].AsArray().Select(m => S(m, "Uuid")).ToHashSet();
        return members.Where(m => uuids.Contains(S(m, "Uuid"))).ToList();
    }

    JsonObject Capacity((string, JsonNode) field) => Ok(field, ("MemberMaxConnection", Int(info, "MemberMaxConnection")),
        ("TotalMember", members.Count), ("SubExpirationDate", S(info, "SubExpirationDate")), ("NowDate", now),
        ("IsPayTeam", isPayTeam), ("SkuId", S(info, "SkuId")));
}

static string S(JsonNode node, string key) => node?[key]?.ToString() ?? "";

static int Int(JsonNode node, string key) => node?[key]?.GetValue<int>() ?? 0;

static int NextId(JsonObject team)
{
    var id = Int(team, "NextId");
    team["NextId"] = id + 1;
    return id;
}

static JsonArray Copy(IEnumerable<JsonNode> nodes) => new JsonArray(nodes.Select(n => n.DeepClone()).ToArray());

static JsonObject Ok(params (string Key, JsonNode Value)[] fields)
{
    var res = new JsonObject { ["Code"] = "00", ["Message"] = "" };
    foreach (var (key, value) in fields)
        res[key] = value;
    return res;
}

static JsonObject Fail(string code, string message) => new JsonObject { ["Code"] = code, ["Message"] = message };

// Stands in for the PC program the phone app's SocketClient talks to: PULL_BM answers its barcode master file, PUSH stores the sent list in a folder.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

// PcPeer.dll [port] [barcode master file] [push folder]; PCPEER_PORT when no port is given.
var port = int.Parse(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PCPEER_PORT") ?? "11000");
var masterFile = args.Length > 1 ? args[1] : "barcode-master.json";
var pushDir = args.Length > 2 ? args[2] : "pushed";
Directory.CreateDirectory(pushDir);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"PC peer listening on 127.0.0.1:{port}, master {Path.GetFullPath(masterFile)}, pushes to {Path.GetFullPath(pushDir)}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

// The phone sends one JSON object of strings (its last entry "EOF":"<EOF>") and keeps its side
// open, so the request ends where the object parses; the reply ends when this side closes.
void Serve(TcpClient client)
{
    using (client)
    {
        var stream = client.GetStream();
        var received = new MemoryStream();
        var buffer = new byte[8192];
        Dictionary<string, string> request = null;
        int n;
        while (request == null && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            received.Write(buffer, 0, n);
            try
            {
                request = JsonSerializer.Deserialize<Dictionary<string, string>>(received.ToArray());
            }
            catch (JsonException)
            {
            }
        }
        if (request == null)
            return;

        Dictionary<string, string> reply;
        switch (request.GetValueOrDefault("CMD"))
        {
            case "PULL_BM":
                // The master goes as a string holding the JSON list of barcodes; no file, no barcodes.
                var master = File.Exists(masterFile) ? JsonNode.Parse(File.ReadAllText(masterFile)).ToJsonString() : "[]";
                reply = new() { ["CMD"] = "PULL_BM_RESULT", ["BARCODE_MASTER"] = master };
                break;
            case "PUSH":
                var header = JsonNode.Parse(request["HEADER"]);
                var lines = JsonNode.Parse(request["ITEM"]).AsArray();
                var saved = new JsonObject
                {
                    ["UDID"] = request.GetValueOrDefault("UDID"),
                    ["USER_NAME"] = request.GetValueOrDefault("USER_NAME"),
                    ["HEADER"] = header,
                    ["ITEM"] = lines,
                };
                var path = Path.Combine(pushDir, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid():N}.json");
                File.WriteAllText(path, saved.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                reply = new() { ["CMD"] = "RESPONSE", ["RESULT"] = $"{lines.Count} lines of \"{header?["Title"]}\" received" };
                break;
            default:
                reply = new() { ["CMD"] = "RESPONSE", ["RESULT"] = $"Unknown command {request.GetValueOrDefault("CMD")}" };
                break;
        }
        stream.Write(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply)));
    }
}

/*
 * Exchanges JSON messages with a TCP server whose host and port come from Settings, through one
 * shared instance. Each call checks Connectivity for internet access and resolves the address. It
 * then opens a fresh IPv4 socket, sends one UTF-8 JSON object, reads until the server closes the
 * connection, and parses the reply as a string-to-string dictionary. PullBarcodeMaster asks for
 * the barcode master list and returns it, or an empty list on failure, logging errors to the
 * console. Push sends a caller-supplied dictionary and returns the server's RESULT text, an
 * exception message, or an empty string.
 */
using BarcodeScanner.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xamarin.Essentials;

namespace BarcodeScanner.Services
{
    public class SocketClient
    {
        /// <summary>
        /// Built once when the type is initialised; the class keeps no per-call state, so all
        /// callers share it.
        /// </summary>
        private static readonly SocketClient _instance = new SocketClient();
        public static SocketClient Instance
        {
            get
            {
                return _instance;
            }
        }

        public List<BarcodeModel> PullBarcodeMaster()
        {
            List<BarcodeModel> barcodeModels = new List<BarcodeModel>();

            // Without internet access no connection is attempted, and the empty list is returned.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                //no Internet
                return barcodeModels;
            }

            byte[] bytes = new byte[8192];

            try
            {

                IPAddress ipAddress;
                IPEndPoint remoteEP;

                // ServerIP may be a literal address or a host name, and a name is resolved by DNS
                // with its first address taken. If resolution gives no addresses, IPAddress.Parse
                // on a name throws FormatException, which the outer catch logs.
                if (!IPAddress.TryParse(Helpers.Settings.ServerIP, out ipAddress))
                {
                    var host = Dns.GetHostEntry(Helpers.Settings.ServerIP);
                    if (host != null)
                    {
                        var list = host.AddressList;
                        if (list != null && list.Any()) ipAddress = list[0];
                        else ipAddress = IPAddress.Parse(Helpers.Settings.ServerIP);
                    }
                    else
                    {
                        ipAddress = IPAddress.Parse(Helpers.Settings.ServerIP);
                    }
                }

                // The port setting is converted to int here. A value that fails to convert throws
                // into the outer catch before any socket exists.
                remoteEP = new IPEndPoint(ipAddress, Convert.ToInt32(Helpers.Settings.Port));

                // The socket is IPv4-only, so remoteEP needs an IPv4 address for Connect to
                // succeed.
                Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                try
                {

                    sender.Connect(remoteEP);

                    // Serialized as the flat object {"CMD":"PULL_BM","EOF":"<EOF>"}.
                    var requestDic = new Dictionary<string, string>
                    {
                        { "CMD", "PULL_BM" },
                        { "EOF", "<EOF>" }
                    };

                    string jsonRequest = JsonConvert.SerializeObject(requestDic);

                    byte[] toBeSent = Encoding.UTF8.GetBytes(jsonRequest);

                    sender.Send(toBeSent);

                    // MemoryStream for reading.
                    var memoryStream = new MemoryStream();

                    int received;

                    // Receive returns 0 only when the server closes or shuts down its sending
                    // side, so the server must end the connection after replying or this loop
                    // blocks. The 8192-byte buffer is reused, and chunks are appended in order; a
                    // 20000-byte reply might arrive as 8192, 8192 and 3616 bytes.
                    while ((received = sender.Receive(bytes)) > 0)
                    {
                        memoryStream.Write(bytes, 0, received);
                    }

                    byte[] data = memoryStream.ToArray();

                    memoryStream.Close();

                    // The whole reply must be one JSON object with string values. BARCODE_MASTER
                    // holds the barcode list as a JSON string, which is parsed a second time
                    // below. A reply without the expected CMD leaves the list empty.
                    var result = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(data));

                    if (result.ContainsKey("CMD") && result["CMD"].ToString() == "PULL_BM_RESULT")
                    {
                        barcodeModels = JsonConvert.DeserializeObject<List<BarcodeModel>>(result["BARCODE_MASTER"].ToString());
                    }

                }
                catch (ArgumentNullException ane)
                {

                    Console.WriteLine("ArgumentNullException : {0}", ane.ToString());
                }
                catch (SocketException se)
                {

                    Console.WriteLine("SocketException : {0}", se.ToString());
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unexpected exception : {0}", e.ToString());
                }
                finally
                {
                    // This runs even when Connect failed; if Shutdown throws there, the outer
                    // catch logs it and the list built so far is still returned.
                    sender.Shutdown(SocketShutdown.Both);
                    sender.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return barcodeModels;

        }

        public string Push(Dictionary<string, string> requestDic)
        {

            string result = string.Empty;

            byte[] bytes = new byte[8192];

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {

                try
                {

                    IPAddress ipAddress;
                    IPEndPoint remoteEP;

                    if (!IPAddress.TryParse(Helpers.Settings.ServerIP, out ipAddress))
                    {
                        var host = Dns.GetHostEntry(Helpers.Settings.ServerIP);
                        if (host != null)
                        {
                            var list = host.AddressList;
                            if (list != null && list.Any()) ipAddress = list[0];
                            else ipAddress = IPAddress.Parse(Helpers.Settings.ServerIP);
                        }
                        else
                        {
                            ipAddress = IPAddress.Parse(Helpers.Settings.ServerIP);
                        }
                    }

                    remoteEP = new IPEndPoint(ipAddress, Convert.ToInt32(Helpers.Settings.Port));

                    Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    try
                    {

                        sender.Connect(remoteEP);

                        // The caller's dictionary is sent as-is, so it must carry the CMD and any
                        // other keys the server expects.
                        string jsonRequest = JsonConvert.SerializeObject(requestDic);

                        byte[] toBeSent = Encoding.UTF8.GetBytes(jsonRequest);

                        sender.Send(toBeSent);

                        // MemoryStream for reading.
                        var memoryStream = new MemoryStream();
                        
                        int received;
                        
                        while ((received = sender.Receive(bytes)) > 0)
                        {
                            memoryStream.Write(bytes, 0, received);
                        }
                        
                        byte[] data = memoryStream.ToArray();
                        
                        memoryStream.Close();

                        var res = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(data));

                        // Only a reply with CMD "RESPONSE" sets the result to its RESULT value;
                        // any other reply leaves the empty string.
                        if (res.ContainsKey("CMD") && res["CMD"].ToString() == "RESPONSE")
                        {
                            result = res["RESULT"].ToString();
                        }

                    }
                    catch (ArgumentNullException ane)
                    {

                        // Failures come back through the return value as the exception message, in
                        // the same string a RESULT would use.
                        result = ane.Message;
                    }
                    catch (SocketException se)
                    {

                        result = se.Message;
                    }
                    catch (Exception e)
                    {
                        result = e.Message;
                    }
                    finally
                    {
                        sender.Shutdown(SocketShutdown.Both);
                        sender.Close();
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
            }

            return result;
        }

    }
}

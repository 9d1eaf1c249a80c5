// Stands in for the remote services GarneLor talks to, which can't be reached here: the vendor's
// user and licence API (userstarts, linklicense, recoverLicenseKey, getrandomvoices under
// http://api.desktop-service.example/api.showcases/windowsb2c/), the analytics collector
// (http://www.google-analytics.com/collect) and the crash-report service that Feedback uploads the
// error log to (http://api.crashreports.example/api.showcases/crashwindows/). A local HTTP server on
// a loopback port, reached as the HTTP proxy (http_proxy, or defaultProxy in an .exe.config) of the
// process, so the code's fixed addresses arrive here whole. GarneLor's tests start it as a class; run
// as a program, it serves the port given (a free one when none) until Enter.
// Requests are form posts whose "content" is RNCryptor-encrypted JSON under the send key; replies
// are encrypted under the user's UUID + the receive key. It knows no licence: every one is
// refused. The analytics hits and the uploaded files (name and bytes) it gets are kept for reading.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    public sealed class RemoteServer : IDisposable
    {
        const string SendKey = "<SEND_KEY_PLACEHOLDER>";
        const string ReceiveKey = "<RECEIVE_KEY_PLACEHOLDER>";
        const string ApiPath = "/api.showcases/windowsb2c/";
        static readonly string[] FreeVoices = { "party-time", "speechifier", "wah-wah", "sword", "vr", "sleepyhead" };

        readonly HttpListener listener = new HttpListener();
        readonly List<string> uuids = new List<string>();   // the UUID given each user id (its index + 1)
        readonly List<NameValueCollection> hits = new List<NameValueCollection>();
        readonly List<KeyValuePair<string, byte[]>> uploads = new List<KeyValuePair<string, byte[]>>();
        readonly Random random = new Random();

        /// <summary>The address to give as http_proxy.</summary>
        public string Address { get; }

        public RemoteServer(int port = 0)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            Task.Run(Listen);
        }

        /// <summary>The analytics hits received so far, each as its form fields (v, tid, cid, t, ec, ea, ev, ...).</summary>
        public NameValueCollection[] AnalyticsHits()
        {
            lock (hits)
                return hits.ToArray();
        }

        /// <summary>The files uploaded to the crash-report service so far, each as its file name and bytes.</summary>
        public KeyValuePair<string, byte[]>[] Uploads()
        {
            lock (uploads)
                return uploads.ToArray();
        }

        static void Main(string[] args)
        {
            using (RemoteServer server = new RemoteServer(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine("Proxy address: " + server.Address + " (Enter stops)");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                Uri url = context.Request.Url;
                MemoryStream received = new MemoryStream();
                context.Request.InputStream.CopyTo(received);
                NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(received.ToArray()));

                string reply = null;
                int status = 404;
                if (context.Request.HttpMethod == "POST" && url.Host == "www.google-analytics.com" && url.AbsolutePath == "/collect")
                {
                    lock (hits)
                        hits.Add(form);
                    status = 200;
                }
                else if (context.Request.HttpMethod == "POST" && url.Host == "api.crashreports.example" && url.AbsolutePath == "/api.showcases/crashwindows/")
                {
                    // A multipart/form-data post, as WebClient.UploadFile sends it: each file part is kept.
                    received.Position = 0;
                    StreamContent upload = new StreamContent(received);
                    upload.Headers.TryAddWithoutValidation("Content-Type", context.Request.ContentType);
                    status = 400;
                    if (upload.IsMimeMultipartContent())
                    {
                        foreach (HttpContent part in upload.ReadAsMultipartAsync().GetAwaiter().GetResult().Contents)
                            if (part.Headers.ContentDisposition?.FileName != null)
                                lock (uploads)
                                    uploads.Add(new KeyValuePair<string, byte[]>(part.Headers.ContentDisposition.FileName.Trim('"'), part.ReadAsByteArrayAsync().Result));
                        status = 200;
                    }
                }
                else if (context.Request.HttpMethod == "POST" && url.Host == "api.desktop-service.example" && url.AbsolutePath.StartsWith(ApiPath))
                {
                    string request = new RNCryptor.Decryptor().Decrypt(form["content"] ?? "", SendKey);
                    status = request == "" ? 400 : 404;
                    if (request != "")
                        reply = Api(url.AbsolutePath.Substring(ApiPath.Length).TrimEnd('/'), JObject.Parse(request), ref status);
                }

                context.Response.StatusCode = status;
                byte[] body = Encoding.UTF8.GetBytes(reply ?? "");
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e) when (e is JsonReaderException || e is IOException)
            {
                // The request's content decrypted to something that is not JSON, or a multipart body is broken.
                context.Response.StatusCode = 400;
            }
            finally
            {
                context.Response.Close();
            }
        }

        // Returns the encrypted reply and sets status 200, or leaves status as it is and returns null.
        string Api(string name, JObject request, ref int status)
        {
            string uuid = (string)request["uuid"];
            object answer;
            switch (name)
            {
                case "userstarts":
                    answer = UserStarts(uuid);
                    break;
                case "linklicense":
                    answer = new JObject { ["status"] = "ko", ["content"] = "license_not_active" };
                    break;
                case "recoverLicenseKey":
                    answer = new JObject { ["status"] = "ko", ["content"] = "email_not_registered" };
                    break;
                case "getrandomvoices":
                    // Only the user id comes: the reply goes under the UUID that id was given.
                    int idUser;
                    lock (uuids)
                    {
                        if (!int.TryParse((string)request["idUser"], out idUser) || idUser < 1 || idUser > uuids.Count)
                        {
                            status = 400;
                            return null;
                        }
                        uuid = uuids[idUser - 1];
                    }
                    lock (random)
                        answer = string.Join(",", FreeVoices.OrderBy(v => random.Next()).Take(3));
                    break;
                default:
                    return null;
            }
            if (string.IsNullOrEmpty(uuid))
            {
                status = 400;
                return null;
            }
            status = 200;
            return new RNCryptor.Encryptor().Encrypt(answer.ToString(), uuid + ReceiveKey);
        }

        // A free user with no licence, offered a one-time payment (with a limited offer) and a subscription.
        JObject UserStarts(string uuid)
        {
            int idUser;
            lock (uuids)
            {
                idUser = uuids.IndexOf(uuid) + 1;
                if (idUser == 0)
                {
                    uuids.Add(uuid);
                    idUser = uuids.Count;
                }
            }
            JArray plans = new JArray
            {
                new JObject
                {
                    ["planType"] = "oneTimePayment", ["internalName"] = "onetimepayment", ["price"] = "29.99",
                    ["productId"] = "lifetime", ["offer"] = "1",
                    ["offerInfo"] = new JObject { ["offerPrice"] = "14.99", ["offerProductId"] = "lifetime-offer", ["offerDiscount"] = "50%", ["offerDuration"] = "60" }
                },
                new JObject
                {
                    ["planType"] = "subscription", ["internalName"] = "monthly", ["price"] = "4.99",
                    ["productId"] = "monthly", ["offer"] = "0"
                }
            };
            JObject licence = new JObject
            {
                ["licenseInfo"] = "no_license", ["typeLicense"] = "", ["expirationDate"] = "", ["licenseStatus"] = "inactive",
                ["subscriptionStatus"] = "", ["productName"] = "", ["paymentMethod"] = ""
            };
            return new JObject
            {
                ["status"] = "ok",
                ["content"] = new JObject
                {
                    ["idUser"] = idUser, ["userStatus"] = "registered", ["typeUser"] = "free", ["newUuid"] = uuid,
                    ["plans"] = plans, ["licenseKeyInfo"] = licence, ["timerCheckUser"] = 30, ["betaTester"] = 0
                }
            };
        }
    }
}

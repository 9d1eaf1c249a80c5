/*
 * Talks to a remote licensing service: each request method builds a small JSON body by string
 * concatenation, encrypts it with the send key, posts it as a single form field, and decrypts the
 * reply with the current UUID plus the receive key. Results reach the UI only through the static
 * events, because every request method is async void and cannot be awaited. UserStarts stores the
 * server's user id in UserID for SendVoiceQuery. It may also replace the UUID that every later
 * request and decryption key uses. Parsing license info caches it encrypted in settings, and
 * GetEmergencyUserData reads that cache back when the server cannot be reached or answers with a
 * non-OK status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RNCryptor;
using Microsoft.Win32;
using GarneLor.Properties;
using GarneLor.Util;
using System.Threading;

namespace GarneLor
{
    public static class WebCommunicator
    {
        /// <summary>
        /// One HttpClient instance is shared by every request method and is also passed as the
        /// sender of every event.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Stays 0 until a successful UserStarts sets it, so a voice query sent earlier carries
        /// idUser "0"; written and read only under lockingObject.
        /// </summary>
        static int UserID = 0;
        /// <summary>
        /// Encrypts every outgoing body and, joined to the registry machine id, the UUID saved in
        /// settings.
        /// </summary>
        static readonly string strKS = "<SEND_KEY_PLACEHOLDER>";
        /// <summary>
        /// Joined after the current UUID to form the key for server replies and the cached voice
        /// list.
        /// </summary>
        static readonly string strKR = "<RECEIVE_KEY_PLACEHOLDER>";
        /// <summary>
        /// Guards UserID between UserStarts and SendVoiceQuery, which can run on different threads.
        /// </summary>
        static readonly object lockingObject = new object();

        /// <summary>
        /// Raised from a live server reply or from the offline cache, so handlers must accept the
        /// default values produced by a cache-based UserData.
        /// </summary>
        public static event EventHandler<UserData> UserStartsReceived;

        /// <summary>
        /// On failure the handler gets the server's content string, e.g. "license_already_linked".
        /// </summary>
        public static event EventHandler LinkLicenseReceived;
        public static event EventHandler<string> LinkLicenseError;

        public static event EventHandler RecoverLicenseReceived;
        public static event EventHandler<string> RecoverLicenseErrorReceived;

        public static event EventHandler<String[]> VoicesListReceived;

        /// <summary>
        /// Values every request body shares; UUID is recomputed on each read, so it changes as soon
        /// as UserStarts saves a server-issued UUID.
        /// </summary>
        public struct PostData
        {
            public static String UUID
            {
                get
                {
                    return getUUID();
                }
            }

            public static readonly String appVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            /// <summary>
            /// OS name and version joined by a pipe, e.g. "Name|Version".
            /// </summary>
            public static readonly String OSVersion = OSInfo.Name + "|" + OSInfo.VersionString;

            /// <summary>
            /// Sent as the "sandbox" field of each request except SendVoiceQuery, always with the
            /// value "0".
            /// </summary>
            public static readonly String Sandbox = "0";
        }

        /// <summary>
        /// Parsed from a decrypted reply shaped like {status, content:{idUser, userStatus,
        /// typeUser, newUuid, plans, licenseKeyInfo, timerCheckUser, betaTester}}.
        /// </summary>
        public struct UserData
        {
            public String status { get; private set; }
            public int IdUser { get; set; }
            public String UserStatus { get; set; }
            public String TypeUser { get; set; }
            public String UUID { get; set; }
            public List<Plan> Plans { get; set; }

            public LicenseKeyInfo LicenseKeyInfo;

            public int TimerCheckUser;

            public bool BetaTester;

            /// <summary>
            /// Has three outcomes: a full parse, status set but content missing or empty (defaults
            /// below), or null or empty JSON (defaults with status ""). A content object without
            /// idUser, timerCheckUser or betaTester makes its int cast throw, which callers catch.
            /// </summary>
            public UserData(JObject json)
            {
                if (json != null && json.HasValues)
                {
                    status = (string)json["status"];
                    var content = json["content"];
                    if (content != null && content.HasValues)
                    {
                        IdUser = (int)content["idUser"];
                        UserStatus = (string)content["userStatus"];
                        TypeUser = (string)content["typeUser"];
                        UUID = (string)content["newUuid"];
                        Plans = new List<Plan>();
                        var plans = content["plans"];
                        if (plans != null && plans.HasValues)
                        {
                            foreach (var plan in plans)
                            {
                                Plans.Add(new Plan(plan));
                            }
                        }
                        // Building LicenseKeyInfo is not side-effect free: a non-empty
                        // licenseKeyInfo is also saved encrypted to settings.
                        LicenseKeyInfo = new LicenseKeyInfo(content["licenseKeyInfo"]);

                        TimerCheckUser = (int)content["timerCheckUser"];

                        // Only an integer value of 1 means beta tester; 0 or any other number
                        // gives false.
                        BetaTester = (int)content["betaTester"] == 1;
                    }
                    else
                    {
                        // IdUser -1 and TimerCheckUser 30 mark data that did not come from a full
                        // server reply.
                        IdUser = -1;
                        UserStatus = "";
                        TypeUser = "";
                        UUID = "";
                        Plans = new List<Plan>();
                        LicenseKeyInfo = new LicenseKeyInfo();
                        TimerCheckUser = 30;
                        BetaTester = false;
                    }
                }
                else
                {
                    status = "";
                    IdUser = -1;
                    UserStatus = "";
                    TypeUser = "";
                    UUID = "";
                    Plans = new List<Plan>();
                    LicenseKeyInfo = new LicenseKeyInfo();
                    TimerCheckUser = 30;
                    BetaTester = false;
                }
            }

        }

        public struct Content
        {
            public int IdUser { get; set; }
            public String UserStatus { get; set; }
            public String TypeUser { get; set; }
        }

        /// <summary>
        /// One entry of content.plans; keys absent from the token become null strings.
        /// </summary>
        public struct Plan
        {
            public String PlanType;
            public String InternalName;
            public String Price;
            public String ProductID;
            public bool Offer;
            public OfferInfo OfferInfo;

            public Plan(JToken json)
            {
                PlanType = (string)json["planType"];
                InternalName = (string)json["internalName"];
                Price = (string)json["price"];
                ProductID = (string)json["productId"];
                // The value is compared as text, so only a token whose text is exactly "1" turns
                // the offer on.
                Offer = (string)json["offer"] == "1" ? true : false;
                if (Offer)
                {
                    OfferInfo = new OfferInfo(json["offerInfo"]);
                }
                else
                {
                    // OfferProductId is not set here and stays null while the other offer fields
                    // are empty strings.
                    OfferInfo = new OfferInfo() { OfferPrice = "", OfferDiscount = "", OfferDuration = ""};
                }
                    
            }
        }

        public struct OfferInfo
        {
            public String OfferPrice;
            public String OfferProductId;
            public String OfferDiscount;
            public String OfferDuration;

            /// <summary>
            /// Each missing key yields a null string rather than an exception.
            /// </summary>
            public OfferInfo(JToken json)
            {
                OfferPrice = (string)json["offerPrice"];
                OfferProductId = (string)json["offerProductId"];
                OfferDiscount = (string)json["offerDiscount"];
                OfferDuration = (string)json["offerDuration"];
            }
        }

        /// <summary>
        /// License details, which double as the offline cache used by GetEmergencyUserData.
        /// </summary>
        public struct LicenseKeyInfo
        {
            public String LicenseInfo;
            public String TypeLicense;
            public String ExpirationDate;
            public String LicenseStatus;
            public String ProductName;
            public String SubscriptionStatus;
            public String PaymentMethod;

            /// <summary>
            /// With a non-empty token it parses the fields and then re-serializes the whole token,
            /// encrypts it with the current getUUID value and overwrites Settings.Default.Data.
            /// Reading it back needs the same UUID as the key.
            /// </summary>
            public LicenseKeyInfo(JToken json)
            {
                if (json != null && json.HasValues)
                {
                    LicenseInfo = (string)json["licenseInfo"];
                    TypeLicense = (string)json["typeLicense"];
                    ExpirationDate = (string)json["expirationDate"];
                    LicenseStatus = (string)json["licenseStatus"];
                    SubscriptionStatus = (string)json["subscriptionStatus"];
                    ProductName = (string)json["productName"];
                    PaymentMethod = (string)json["paymentMethod"];
                    String tempStrJson = json.ToString();
                    RNCryptor.Encryptor encryptor = new RNCryptor.Encryptor();
                    string encryptedData = encryptor.Encrypt(tempStrJson, getUUID());
                    Settings.Default.Data = encryptedData;
                    Settings.Default.Save();
                }
                else
                {
                    // An empty or null token leaves the previously saved cache unchanged.
                    LicenseInfo = "";
                    TypeLicense = "";
                    ExpirationDate = "";
                    LicenseStatus = "";
                    SubscriptionStatus = "";
                    ProductName = "";
                    PaymentMethod = "";
                }
            }
        }

        /// <summary>
        /// Offline fallback: decrypts the cached license JSON and raises UserStartsReceived with
        /// it. The cached object has no content key, so UserData takes its defaults branch (IdUser
        /// -1, TimerCheckUser 30). Its status is whatever t["status"] holds.
        /// </summary>
        private static void GetEmergencyUserData()
        {
            RNCryptor.Decryptor decryptor = new RNCryptor.Decryptor();

            String strData = "";

            String data = Settings.Default.Data;
            // An empty setting means nothing has been cached yet, so no event is raised.
            if (data != "")
            {
                strData = decryptor.Decrypt(data, getUUID());
            }

            if (strData != "")
            {
                try
                {
                    JObject t = JObject.Parse(strData);
                    UserData userData = new UserData(t);

                    // Rebuilds the license fields from the cached object itself, which also
                    // encrypts and saves it again.
                    userData.LicenseKeyInfo = new LicenseKeyInfo(t);

                    // UserID is not updated on this path, so it keeps its previous value.
                    if (UserStartsReceived != null)
                        UserStartsReceived(client, userData);   //Event fired, users info retrieved

                }
                catch (Exception objException)
                {
                    LogWriter.LogWrite(objException.ToString());
                }
            }
        }

        /// <summary>
        /// Sends uuid, licenseKey, appVersion, osVersion and sandbox. A network exception or a
        /// non-200 status falls back to GetEmergencyUserData, while a 200 reply with a non-ok
        /// status raises nothing.
        /// </summary>
        public static async void UserStarts()
        {
            JObject t = new JObject();

            String licenseKey = Settings.Default.LicenseKey;

            // Values are inserted verbatim into the JSON text, e.g. {"uuid": "u1",  "licenseKey":
            // "K", ...}.
            string strPostData = "{ ";
            strPostData = strPostData + "\"uuid\": \"" + PostData.UUID + "\", " +
                " \"licenseKey\": \"" + licenseKey + "\", " +
                " \"appVersion\": \"" + PostData.appVersion + "\", " +
                " \"osVersion\": \"" + PostData.OSVersion + "\"," +
                " \"sandbox\": \"" + PostData.Sandbox +"\"";
            strPostData += "}";

            RNCryptor.Encryptor encryptor1 = new RNCryptor.Encryptor();
            string encryptedData = encryptor1.Encrypt(strPostData, strKS);

            // The server receives a single form field named "content" holding the encrypted body.
            var values = new Dictionary<string, string> {
                { "content", encryptedData },
            };

            var content = new FormUrlEncodedContent(values);
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                // Only HttpRequestException is caught here, and it leads to the offline fallback.
                response = await client.PostAsync("http://api.desktop-service.example/api.showcases/windowsb2c/userstarts/", content);
                
            }
            catch (HttpRequestException)
            {
                LogWriter.LogWrite("http Request exception when communicating with the server");
                GetEmergencyUserData();
                return;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {

                string serverData = await response.Content.ReadAsStringAsync();

                RNCryptor.Decryptor decryptor = new RNCryptor.Decryptor();

                // The reply key is the UUID followed by the receive key, so it changes once a new
                // UUID has been saved.
                String strData = decryptor.Decrypt(serverData, WebCommunicator.PostData.UUID + strKR);

                // An empty decryption result ends the call with no event and no fallback.
                if (strData != "")
                {
                    try
                    {
                        t = JObject.Parse(strData);

                        if ((string)t["status"] == "ok")
                        {
                            UserData userData = new UserData(t);
                            // Published under the lock so that SendVoiceQuery reads a complete
                            // value.
                            lock (lockingObject)
                            {
                                UserID = userData.IdUser;
                            }

                            // Saved as text and only when it differs, so an unchanged id causes no
                            // settings write.
                            if (Settings.Default.UserID != userData.IdUser.ToString())
                            {
                                Settings.Default.UserID = userData.IdUser.ToString();
                                Settings.Default.Save();
                            }

                            // A server-issued UUID is stored encrypted with the registry machine
                            // id plus the send key. From then on getUUID returns it for request
                            // bodies, reply keys and the license cache.
                            if (userData.UUID != null && userData.UUID.ToString() != "")
                            {
                                Settings.Default.UUID = encryptor1.Encrypt(userData.UUID.ToString(), getInitialUUID() + strKS);
                                Settings.Default.Save();
                            }

                            // Fires after the settings writes, so handlers already see the updated
                            // UserID and UUID.
                            if (UserStartsReceived != null)
                                UserStartsReceived(client, userData);   //Event fired, users info retrieved
                            

                        }
                        else
                        {
                            String errorMsg = (string)t["content"];
                        }
                    }
                    catch (Exception objException)
                    {
                        LogWriter.LogWrite(objException.ToString());
                    }
                }
            }
            else
            {
                GetEmergencyUserData();

            }

        }

        /// <summary>
        /// Asks the server to tie licenseKey to this UUID. No offline fallback exists, and a
        /// network failure is only logged.
        /// </summary>
        public static async void LinkLicense(String licenseKey)
        {
            JObject t = new JObject();

            string strPostData = "{ ";
            strPostData = strPostData + "\"uuid\": \"" + PostData.UUID + "\", " +
                " \"appVersion\": \"" + PostData.appVersion + "\"," +
                " \"licenseKey\": \"" + licenseKey + "\"," +
                " \"sandbox\": \"" + PostData.Sandbox + "\"";
            strPostData += "}";

            RNCryptor.Encryptor encryptor = new RNCryptor.Encryptor();
            string encryptedData = encryptor.Encrypt(strPostData, strKS);

            var values = new Dictionary<string, string> {
                { "content", encryptedData },
            };

            var content = new FormUrlEncodedContent(values);
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                response = await client.PostAsync("http://api.desktop-service.example/api.showcases/windowsb2c/linklicense/", content);
            }
            catch (HttpRequestException)
            {
                LogWriter.LogWrite("http Request exception when communicating with the server");
                return;
            }


            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string serverData = await response.Content.ReadAsStringAsync();

                RNCryptor.Decryptor decryptor = new RNCryptor.Decryptor();

                String strData = decryptor.Decrypt(serverData, WebCommunicator.PostData.UUID + strKR);

                if (strData != "")
                {
                    try
                    {
                        t = JObject.Parse(strData);
                        if (t != null && t.HasValues)
                        {
                            if ((string)t["status"] == "ok")
                            {
                                // The key is saved before the event, so a handler that calls
                                // UserStarts sends the new key.
                                Settings.Default.LicenseKey = licenseKey;
                                Settings.Default.Save();

                                if (LinkLicenseReceived != null)
                                    LinkLicenseReceived(client, new EventArgs());
                            }
                            else
                            {
                                //Rising Event
                                String errorMsg = (string)t["content"];

                                // These two server codes still count as a usable key and keep it
                                // for the next UserStarts; any other error leaves the saved key
                                // unchanged.
                                if (errorMsg == "verify_new_link_via_email" || errorMsg == "license_already_linked")
                                {
                                    Settings.Default.LicenseKey = licenseKey;
                                    Settings.Default.Save();
                                }

                                if (LinkLicenseError != null)
                                    LinkLicenseError(client, errorMsg);

                            }
                        }
                    }
                    catch (Exception objException)
                    {
                        LogWriter.LogWrite(objException.ToString());
                    }
                }

            }
        }

        /// <summary>
        /// Requests recovery of the license for clientEmail, which is inserted verbatim into the
        /// JSON. It writes no settings and only raises the success or error event.
        /// </summary>
        public static async void RecoverLicense(String clientEmail)
        {
            JObject t = new JObject();

            string strPostData = "{ ";
            strPostData = strPostData + "\"uuid\": \"" + PostData.UUID + "\", " +
                " \"appVersion\": \"" + PostData.appVersion + "\"," +
                " \"email\": \"" + clientEmail + "\"," +
                " \"sandbox\": \"" + PostData.Sandbox + "\"";
            strPostData += "}";

            RNCryptor.Encryptor encryptor = new RNCryptor.Encryptor();
            string encryptedData = encryptor.Encrypt(strPostData, strKS);

            var values = new Dictionary<string, string> {
                { "content", encryptedData },
            };

            var content = new FormUrlEncodedContent(values);
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                response = await client.PostAsync("http://api.desktop-service.example/api.showcases/windowsb2c/recoverLicenseKey/", content);
            }
            catch (HttpRequestException)
            {
                LogWriter.LogWrite("http Request exception when communicating with the server");
                return;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string serverData = await response.Content.ReadAsStringAsync();

                RNCryptor.Decryptor decryptor = new RNCryptor.Decryptor();

                String strData = decryptor.Decrypt(serverData, WebCommunicator.PostData.UUID + strKR);

                if (strData != "")
                {
                    try
                    {
                        t = JObject.Parse(strData);
                        // Any status other than "ok" goes to the error event with the content
                        // string.
                        if ((string)t["status"] == "ok")
                        {
                            if (RecoverLicenseReceived != null)
                                RecoverLicenseReceived(client, new EventArgs());
                        }
                        else
                        {
                            //Rising Event
                            String errorMsg = (string)t["content"];

                            if (RecoverLicenseErrorReceived != null)
                                RecoverLicenseErrorReceived(client, errorMsg);
                        }
                    }
                    catch (Exception objException)
                    {
                        LogWriter.LogWrite(objException.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Requests the voice list with the user id from UserStarts. The raw encrypted reply is
        /// saved before decryption so ReadSavedVoices can decrypt it later with the same key.
        /// </summary>
        public static async void SendVoiceQuery(Mutex VoicesMutex)
        {
            JObject t = new JObject();

            string strPostData = "{ ";
            lock (lockingObject)
            {
                strPostData = strPostData + "\"idUser\": \"" + UserID + "\", " +
                " \"appVersion\": \"" + PostData.appVersion + "\"";
            }
            strPostData += "}";

            RNCryptor.Encryptor encryptor = new RNCryptor.Encryptor();
            string encryptedData = encryptor.Encrypt(strPostData, strKS);

            var values = new Dictionary<string, string> {
                { "content", encryptedData },
            };

            var content = new FormUrlEncodedContent(values);
            HttpResponseMessage response = new HttpResponseMessage();

            try
            {
                response = await client.PostAsync("http://api.desktop-service.example/api.showcases/windowsb2c/getrandomvoices/", content);
            }
            catch (HttpRequestException)
            {
                LogWriter.LogWrite("http Request exception when communicating with the server");
                return;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string serverData = await response.Content.ReadAsStringAsync();

                // The caller owns this mutex and must pass the same instance to ReadSavedVoices so
                // that writes and reads of the cache do not overlap.
                VoicesMutex.WaitOne();
                Settings.Default.AvailableVoices = serverData;
                Settings.Default.Save();
                VoicesMutex.ReleaseMutex();
                RNCryptor.Decryptor decryptor = new RNCryptor.Decryptor();

                String strData = decryptor.Decrypt(serverData, WebCommunicator.PostData.UUID + strKR);

                if (strData != "")
                {
                    try
                    {
                        // Split returns at least one element, so the check always passes, e.g.
                        // "a,b" gives ["a","b"] and "a" gives ["a"]. Exceptions thrown by handlers
                        // are swallowed by the empty catch.
                        String[] voices = strData.Split(',');
                        if (voices.Count() > 0)
                            VoicesListReceived(client, voices);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Synchronous reader for the cached voice list that SendVoiceQuery writes; it returns an
        /// empty array when nothing is cached or decryption yields "".
        /// </summary>
        public static String[] ReadSavedVoices(Mutex VoicesMutex)
        {
            VoicesMutex.WaitOne();

            if (Settings.Default.AvailableVoices != "")
            {
                RNCryptor.Decryptor decryptor = new RNCryptor.Decryptor();
                // Uses the current UUID, so this only succeeds while the UUID is still the one in
                // use when the list was fetched.
                String strData = decryptor.Decrypt(Settings.Default.AvailableVoices, WebCommunicator.PostData.UUID + strKR);

                // The mutex is released right after decryption on this branch and in the else
                // branch, so each path releases it exactly once before returning.
                VoicesMutex.ReleaseMutex();

                if (strData != "")
                {
                    try
                    {
                        String[] voices = strData.Split(',');
                        if (voices.Count() > 0)
                            return voices;
                    }
                    catch { }
                }
            }
            else
            {
                VoicesMutex.ReleaseMutex();
            }

            // A zero-length array, never null, so callers can iterate without a null check.
            return new String[0];

        }

        /// <summary>
        /// Prefers the server-issued UUID saved by UserStarts, decrypted with the registry machine
        /// id, and otherwise returns the raw machine id.
        /// </summary>
        static String getUUID()
        {
            string machineId = "";

            String savedUUID = Settings.Default.UUID;

            if (savedUUID != "")
            {
                RNCryptor.Decryptor decryptor = new RNCryptor.Decryptor();
                machineId = decryptor.Decrypt(savedUUID, getInitialUUID() + strKS);
            }
            else
            {
                // Reads MachineGuid from the machine's Cryptography key; a missing value yields
                // "".
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    machineId = key.GetValue("MachineGuid", "").ToString();
                }
            }
           
            return machineId;
        }

        /// <summary>
        /// Always returns the raw registry machine id and never the saved UUID, so it can be part
        /// of the key protecting that saved UUID.
        /// </summary>
        static String getInitialUUID()
        {
            string machineId = "";

            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                machineId = key.GetValue("MachineGuid", "").ToString();
            }

            return machineId;
        }


    }
}

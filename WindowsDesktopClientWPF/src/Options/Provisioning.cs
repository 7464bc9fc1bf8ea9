/*
 * Registers this client with the server and keeps the shared settings in step with it. A request
 * is built as XML, URL-encoded into a query string and sent with the stored TLS, certificate and
 * proxy settings. Provision drives the flow: it closes any open OTC window, calls
 * ProcessProvision, stores the username, the returned Id and any seed, then calls
 * ProcessCoreStrings to fetch the security strings and policies for that Id. Requests come from
 * the form or from a named pipe, whose loop reads one XML message per connection, applies its site
 * ID through SSID and then provisions. All state lives in the settings singleton, which Update
 * persists.
 */
using LoggerLibrary;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using WindowsDesktopClientWPF.Properties;
using Utilities;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.IO.Pipes;
using Hardware_Scanner;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using System.Windows;

namespace WindowsDesktopClientWPF.Options
{
    public class Provisioning
    {
        /// <summary>
        /// Opening text of every request; the XML that follows travels in the query string, so each
        /// value appended after it is URL-encoded.
        /// </summary>
        private static readonly string SAS_REQUEST_START = "?xml=<?xml version='1.0'?><SASRequest><Version>3.6</Version>";
        private static readonly string SAS_REQUEST_END = "</SASRequest>";
        /// <summary>
        /// Created by StartPipeListen and reused by the listener loop for every connection.
        /// </summary>
        private NamedPipeServerStream pipeServer;
        private readonly SwivelSettings settings = SwivelSettings.Instance;

        private static Provisioning instance;
        /// <summary>
        /// Created lazily on first access, without locking.
        /// </summary>
        public static Provisioning Instance
        {
            get
            {
                return instance ?? (instance = new Provisioning());
            }
        }

        private static string FromBase64(string input)
        {
            if (String.IsNullOrEmpty(input))
            {
                return "";
            }

            // Maps the URL-safe alphabet back to standard Base64: '_' becomes '/' and '-' becomes
            // '+'.
            string toConvert = input.Replace('_', '/').Replace('-', '+');

            // Restores stripped padding: a length of 6 gives 6 % 4 = 2 and gets "==", 7 gives 3
            // and gets "=". A remainder of 1 is left as is and fails in FromBase64String.
            switch (toConvert.Length % 4)
            {
                case 2: toConvert += "=="; break;
                case 3: toConvert += "="; break;
            }

            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(toConvert));
            }
            catch (FormatException)
            {
                LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Invalid Base64 value: " + input);
                // On bad input the raw text is returned, so the caller goes on with the value as
                // it was received.
                return input;
            }
        }

        /// <summary>
        /// base64 marks the username as URL-safe Base64; it is sent still encoded with a base64
        /// attribute and decoded only for storing once the server has accepted it.
        /// </summary>
        public void Provision(string username, string provisionCode, bool base64 = false)
        {
            if (OTCForm.OtcForm != null)
            {
                // When called from a thread that does not own the OTC window, Close is marshalled
                // to that window's dispatcher.
                if (!OTCForm.OtcForm.Dispatcher.CheckAccess())
                {
                    OTCForm.OtcForm.Dispatcher.Invoke(() =>
                    {
                        OTCForm.OtcForm.Close();
                    });
                }
                else
                {
                    OTCForm.OtcForm.Close();
                }
            }
            //For security reasons, generate a new provision ID and include it in the request
            string provisionId = settings.NewProvisionId;
            string provisionString;

            // On failure the device is marked unprovisioned and saved, so an earlier provisioning
            // no longer counts.
            if (!ProcessProvision(out provisionString, CreateProvisionUrl(username, provisionCode, provisionId, base64)))
            {
                LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Provisioning Failed");
                System.Windows.MessageBox.Show(Taskbar.GetTaskbar(), Resources.Provisioning_Error_ProvisionFailed);
                settings.Provisioned = false;
                settings.Update();
                return;
            }

            // Decoded only after the request, which carries the encoded form; the stored username
            // is plain text.
            if (base64)
            {
                username = FromBase64(username);
            }

            settings.Username = username;
            settings.ProvisionString = provisionString;

            if (settings.UseOath || settings.LocalMode)
            {
                // The seed is derived from the provisioning code itself.
                settings.OathSeed = Oath.GetSeedFromProvisionCode(provisionCode);

                if (settings.LocalMode)
                {
                    settings.CurrentOtc = 0;
                    // 6 digits when Pinless is set, 10 otherwise. Pinless still holds the value
                    // from the last strings fetch, because ProcessCoreStrings runs later.
                    settings.OtpLength = settings.Pinless ? 6 : 10;
                }
            }

            // ProcessCoreStrings builds its request from the ProvisionString stored above, so it
            // must come after that assignment.
            settings.Provisioned = true;
            ProcessCoreStrings();
            settings.Update();

            LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Loaded User " + username);
            LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Provisioning Successful");

            // The push connection is keyed on the username, so it is skipped when none is stored.
            if (settings.PushSupport && !string.IsNullOrEmpty(settings.Username))
            {
                Xmpp.Connect(username);
            }

            // Off the taskbar's thread only the icon is refreshed, through its dispatcher; on that
            // thread the provisioned settings are shown in full.
            if (!Taskbar.GetTaskbar().Dispatcher.CheckAccess())
            {
                Taskbar.GetTaskbar().Dispatcher.Invoke(() =>
                {
                    Taskbar.GetTaskbar().UpdateIcon();
                });
 
            }
            else
            {
                Taskbar.GetTaskbar().DisplayProvisionedSettings();
            }
        }

        /// <summary>
        /// Returns true only when the XML root has a Result child equal to PASS; provisionString
        /// then holds the root's Id child, or null if there is none. Connection and URL errors show
        /// a message and return false. An answer that is not XML, lacks PASS or has no body returns
        /// false without a message.
        /// </summary>
        public bool ProcessProvision(out string provisionString, string provisionRequest)
        {
            LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Processing Provision request");
            WebResponse response;
            Stream responseStream;
            try
            {
                // With AcceptSelfSignedCerts, a certificate whose only problem is its chain is
                // accepted, while a name mismatch or a missing certificate still fails.
                // ServicePointManager settings are process-wide, so they apply to every later
                // request too.
                if (settings.AcceptSelfSignedCerts)
                {
                    ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                        errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateChainErrors;
                }
                else
                {
                    ServicePointManager.ServerCertificateValidationCallback = null;
                }

                ServicePointManager.SecurityProtocol = settings.TlsProtocol;
                WebRequest request = WebRequest.Create(provisionRequest);

                if (!String.IsNullOrEmpty(settings.HttpProxy))
                {
                    request.Proxy = new WebProxy(settings.HttpProxy);
                }
                // GetResponse throws WebException for an HTTP error status as well as for a
                // network failure, so both land in the first catch.
                response = request.GetResponse();
            }
            catch (WebException e)
            {
                LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Failed to connect to the core.\nException : " + e);
                System.Windows.MessageBox.Show(Taskbar.GetTaskbar(), Resources.Provisioning_Error_CoreNotFound);
                provisionString = null;
                return false;
            }
            catch (UriFormatException e)
            {
                LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Could not build request URL.\nException : " + e);
                System.Windows.MessageBox.Show(Taskbar.GetTaskbar(), Resources.Provisioning_Error_InvalidProvisionRequest);
                provisionString = null;
                return false;
            }

            // The response and its stream are disposed on every path out of this block.
            using (response)
            using (responseStream = response.GetResponseStream())
            {
                if (responseStream != null)
                {
                    XElement responseElement;
                    try
                    {
                        responseElement = XDocument.Parse(new StreamReader(responseStream).ReadToEnd()).Root;
                    }
                    catch (XmlException e)
                    {
                        // An answer that is not XML fails the provisioning like a refusal.
                        LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Invalid answer from the core.\nException : " + e);
                        responseElement = null;
                    }

                    XElement resultElement = responseElement?.Element("Result");

                    if (resultElement != null && resultElement.Value == "PASS")
                    {
                        provisionString = responseElement.Element("Id")?.Value;
                        return true;
                    }
                }
            }
            provisionString = null;
            return false;
        }

        /// <summary>
        /// Fetches the security strings and policies for the stored provisioning Id, replaces both
        /// in the settings and resets the OTC position. Errors are caught here, logged and shown,
        /// never passed to the caller. A failure before SetStrings leaves the old strings and
        /// policies in place.
        /// </summary>
        public void ProcessCoreStrings()
        {
            LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Getting strings from the core.");

            List<string> securityStrings = new List<string>();

            if (settings.AcceptSelfSignedCerts)
            {
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                    errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateChainErrors;
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }

            ServicePointManager.SecurityProtocol = settings.TlsProtocol;
            WebRequest request = WebRequest.Create(CreateUpdateStringUrl());
            if (!String.IsNullOrEmpty(settings.HttpProxy))
            {
                request.Proxy = new WebProxy(settings.HttpProxy);
            }

            //Generate a hash value from the hardware scanner, we need the hash only so that the core server understands if the hardware of the device changed
            string hardwareString = HardwareScanner.getHardwareString();

            // A string's GetHashCode is a 32-bit value, written here as signed decimal text, so it
            // can be negative.
            string hardwareHash = hardwareString.GetHashCode().ToString();

            //Process hardware Hash
            request.Headers.Add("hardware-hash", hardwareHash);

            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        XElement responseElement = XDocument.Parse(new StreamReader(responseStream).ReadToEnd()).Root;

                        if (responseElement != null)
                        {
                            XElement securityStringElement = responseElement.Element("SecurityStrings");

                            // Without this element there is nothing to store, so the old strings,
                            // policies and OTC position are kept.
                            if (securityStringElement == null)
                            {
                                LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Gettings security strings failed");
                                System.Windows.MessageBox.Show(Taskbar.GetTaskbar(), Resources.Provisioning_Error_String_Update);
                                return;
                            }

                            string[] strs = securityStringElement.Value.Split(';');

                            // Pinless when the first piece is shorter than 10 characters. An empty
                            // value splits to one empty piece, which counts as pinless and stores
                            // no strings.
                            settings.Pinless = strs[0].Length < 10;

                            // The last piece is never stored. For example "AAA;BBB;" splits into
                            // AAA, BBB and an empty piece, and the loop stores AAA-00 and BBB-01.
                            for (int i = 0; i < strs.Length - 1; i++)
                            {
                                securityStrings.Add(strs[i] + "-" + i.ToString("00"));
                            }

                            Dictionary<string, string> policies = new Dictionary<string, string>();
                            XElement policyElement = responseElement.Element("Policies");

                            if (policyElement != null)
                            {
                                foreach (var element in policyElement.Elements())
                                {
                                    var attr = element.Attribute("id");
                                    // Policies without an id attribute are skipped. A repeated id
                                    // makes Add throw; the outer catch then shows the error before
                                    // SetStrings runs.
                                    if (attr != null)
                                        policies.Add(attr.Value, element.Value);
                                }
                            }

                            // Strings and policies are replaced together, only after the whole
                            // answer has been read.
                            settings.SetStrings(securityStrings);
                            settings.SetPolicies(policies);
                        }

                        //We don't know if the current OTC exists on the new strings. Just set it to unviewed, which reflects the most up to date OTC
                        settings.CurrentOtc = -1;

                        //We reset this value as well since the OTC position used may have changed.
                        settings.MaxOtcReached = -1;
                        settings.Update();
                    }
                }
            }
            catch (Exception e)
            {
                LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Error getting strings from the core.\nException : " + e);
                System.Windows.MessageBox.Show(Taskbar.GetTaskbar(), Resources.Provisioning_Error_CoreNotFound);
            }
        }

        private StringBuilder InitialiseRequest()
        {
            // Starts from the server URL held in settings, then adds the fixed opening of the
            // request.
            StringBuilder request = settings.AgentXmlUrl;
            request.Append(SAS_REQUEST_START);
            return request;
        }

        // The value is escaped for the XML and then for the URL that carries it.
        private void AppendElement(StringBuilder request, string name, string value)
        {
            // For example, the value a&b is escaped to a&amp;b, then encoded to a%26amp%3Bb.
            request.Append("<" + name + ">" + WebUtility.UrlEncode(SecurityElement.Escape(value)) + "</" + name + ">");
        }

        private void AppendElement(StringBuilder request, string name, string value, string attributes)
        {
            // attributes is inserted as written, so callers pass ready-made attribute text such as
            // base64='true'.
            request.Append("<" + name + " " + attributes + ">" + WebUtility.UrlEncode(SecurityElement.Escape(value)) + "</" + name + ">");
        }

        private void AppendAction(StringBuilder request, string action)
        {
            AppendElement(request, "Action", action);
        }

        private void AppendUsername(StringBuilder request, string username, bool base64 = false)
        {
            if (base64)
            {
                AppendElement(request, "Username", username, "base64='true'");
                return;
            }

            AppendElement(request, "Username", username);
        }

        /// <summary>
        /// Elements go in this order: Action, Username, ProvisionCode, the optional PushId and
        /// DeviceOS, then ProvisionId. With push support the username also serves as the push Id.
        /// </summary>
        public string CreateProvisionUrl(string username, string provisionCode, string provisionId, bool base64 = false)
        {
            StringBuilder request = InitialiseRequest();
            AppendAction(request, "Provision");
            AppendUsername(request, username, base64);
            AppendElement(request, "ProvisionCode", provisionCode);

            if (settings.PushSupport)
            {
                AppendElement(request, "PushId", username);
                AppendElement(request, "DeviceOS", "WinDesktopClient");
            }

            AppendElement(request, "ProvisionId", provisionId);
            request.Append(SAS_REQUEST_END);
            return request.ToString();
        }

        private string CreateUpdateStringUrl()
        {
            StringBuilder request = InitialiseRequest();
            AppendAction(request, "SecurityStrings");
            // Uses the Id that Provision stored, so it only works after a successful
            // ProcessProvision.
            AppendElement(request, "Id", settings.ProvisionString);
            request.Append(SAS_REQUEST_END);
            return request.ToString();
        }

        public void StartPipeListen(string pipeName)
        {
            // Inbound only and limited to one instance, so one client connects at a time; message
            // mode lets each connection carry a single XML message.
            pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
            // Not awaited: the call returns at the loop's first await, and the loop keeps running
            // on its own.
            ListenToPipeThreadAsync();
        }

        private async void ListenToPipeThreadAsync()
        {
            while (true)
            {
                string siteID = "";
                string userName = "";
                string provisionCode = "";
                bool base64 = false;
                bool received = false;

                // The blocking wait and read run on a pool thread; the site lookup and
                // provisioning run after the await.
                await Task.Run(() =>
                {
                    pipeServer.WaitForConnection();
                    try
                    {
                        XElement entry = XDocument.Parse(new StreamReader(pipeServer).ReadToEnd()).Root;
                        if (entry != null)
                        {
                            siteID = entry.Element("SiteID")?.Value;
                            // TryParse leaves base64 false when the attribute is missing or is not
                            // a bool text such as "true".
                            Boolean.TryParse(entry.Element("UserName")?.Attribute("base64")?.Value, out base64);
                            userName = entry.Element("UserName")?.Value;
                            provisionCode = entry.Element("ProvisionCode")?.Value;
                        }
                        // Set even when elements are missing; their values are then null and still
                        // go on to SSID and Provision.
                        received = true;
                    }
                    catch (XmlException e)
                    {
                        LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Invalid provisioning message on the pipe.\nException : " + e);
                    }
                    // Disconnect frees the single pipe instance so the next client can connect.
                    pipeServer.Disconnect();
                });

                // A message that could not be read provisions nothing; the pipe waits for the next one.
                if (!received)
                {
                    continue;
                }

                // The site's server details are applied first, so the provisioning request goes to
                // the server that the lookup returned.
                SSID.ProcessSiteID(siteID, this.settings);
                Provision(userName, provisionCode, base64);
            }
        }
    }
}

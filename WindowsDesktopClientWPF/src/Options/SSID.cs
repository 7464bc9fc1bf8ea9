/*
 * Looks up a site ID on a fixed lookup service and copies the returned server details into the
 * given settings, then saves them. The details are host, port, connection type and feature flags.
 * The method returns true only when an SSDetails element comes back; otherwise it logs the
 * failure, shows a message and returns false. Provisioning calls it with the site ID from a pipe
 * message before it provisions.
 */
using LoggerLibrary;
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.Windows;
using WindowsDesktopClientWPF.Properties;
using Utilities;

namespace WindowsDesktopClientWPF.Options
{
    public class SSID
    {

        private const string SERVER_DETAILS_URL = "https://ssd.vendor.example/ssdserver/getServerDetails?id=";

        public static bool ProcessSiteID(string siteID, SwivelSettings swivelSettings)
        {
            LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Processing SSID information");
            // Forces TLS 1.2 process-wide, overriding the TlsProtocol that Provisioning applies,
            // until that code sets it again.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            WebRequest request = WebRequest.Create(SERVER_DETAILS_URL + siteID);
            if (!string.IsNullOrEmpty(swivelSettings.HttpProxy))
            {
                request.Proxy = new WebProxy(swivelSettings.HttpProxy);
            }

            // Set before the request, so the new site ID stays in the settings object even when
            // the lookup fails.
            swivelSettings.SiteId = siteID;

            try
            {
                using (WebResponse response = request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        XElement responseElement = XDocument.Parse(new StreamReader(responseStream).ReadToEnd()).Root;

                        XElement serverDetailsElement = responseElement?.Element("SSDetails");

                        if (serverDetailsElement != null)
                        {
                            // A missing element leaves the matching setting null.
                            swivelSettings.Server = serverDetailsElement.Element("hostname")?.Value;
                            swivelSettings.Port = serverDetailsElement.Element("port")?.Value;
                            swivelSettings.Context = serverDetailsElement.Element("connectionType")?.Value;
                            // Each flag is true only for the exact text YES; a missing element or
                            // a value such as "yes" gives false.
                            swivelSettings.SSL = serverDetailsElement.Element("usingSSL")?.Value == "YES";
                            swivelSettings.PushSupport = serverDetailsElement.Element("pushSupport")?.Value == "YES";
                            swivelSettings.LocalMode = serverDetailsElement.Element("local")?.Value == "YES";
                            swivelSettings.AllowPin = serverDetailsElement.Element("pin")?.Value == "YES";
                            swivelSettings.UseOath = serverDetailsElement.Element("oath")?.Value == "YES";
                            swivelSettings.Update();
                            return true;
                        }
                    }
                }
                // No server details came back, so there are no settings to go on with.
                LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("The SSID server sent no server details.");
                // Reached when the body is missing or has no SSDetails element; settings other
                // than the site ID stay unchanged.
                MessageBox.Show(Taskbar.GetTaskbar(), Resources.SSID_Error_Loading_Settings);
                return false;
            }
            catch (Exception e)
            {
                // This also covers a body that is not XML, because XDocument.Parse throws inside
                // this try.
                LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Unable to process information from the SSID server.\n Exception : " + e);
                MessageBox.Show(Taskbar.GetTaskbar(), Resources.SSID_Error_Loading_Settings);
                return false;
            }
        }       
    }
}

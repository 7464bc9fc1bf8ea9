/*
 * Tests drive the shared SwivelSettings.Instance the way the program does, then check the results.
 * They cover setters persisted by Update into an XML file that is read back here, URLs composed
 * from server, port, context and SSL, policy flags parsed from text, string lookup by OTC index,
 * and OATH seed derivation. Every test object points at the same singleton, so state can carry
 * over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Utilities;
using Xunit;

namespace LibraryTests
{
    /// <summary>
    /// SwivelSettings over Saving's one shared settings file, as the program uses them.
    /// </summary>
    public class SwivelSettingsTests
    {
        /// <summary>
        /// A reference to the singleton, not a per-test copy.
        /// </summary>
        private readonly SwivelSettings settings;

        /// <summary>
        /// A static constructor runs before the instance constructor reads Instance, so the
        /// variable is in place first. The GUID gives each run its own folder.
        /// </summary>
        static SwivelSettingsTests()
        {
            // Before the first use, point the user's settings folder (on Unix it comes from
            // XDG_CONFIG_HOME, and only once it exists) at a temporary one.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder.FullName);
        }

        public SwivelSettingsTests()
        {
            settings = SwivelSettings.Instance;
        }

        /// <summary>
        /// The file Update is expected to write, under ApplicationData.
        /// </summary>
        private static string SettingsFile =>
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CydaLix\\Windows Desktop Client\\config.xml";

        [Fact]
        public void UpdateWritesWhatTheSettersSetIntoTheSettingsFile()
        {
            settings.Username = "alice";
            settings.OtpLength = 8;
            settings.HttpProxy = "http://proxy.test:3128";
            settings.Update();

            // Each setting element's key and value attributes become a dictionary entry.
            // ToDictionary throws if a key appears twice.
            var stored = XDocument.Load(SettingsFile).Root.Elements("setting")
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            Assert.Equal("alice", stored[SwivelSettings.USERNAME]);
            // The integer OtpLength is stored as its text, "8".
            Assert.Equal("8", stored[SwivelSettings.OTP_LENGTH]);
            Assert.Equal("http://proxy.test:3128", stored[SwivelSettings.HTTP_PROXY]);
        }

        [Fact]
        public void UrlsAreBuiltFromServerPortContextAndSsl()
        {
            settings.Server = "core.test";
            settings.Port = "8443";
            settings.Context = "pinsafe";
            settings.SSL = true;
            // SSL true gives the https scheme, with port and context joined into the path.
            Assert.Equal("https://core.test:8443/pinsafe", settings.SwivelUrl.ToString());

            settings.SSL = false;
            // Clearing SSL switches the scheme, and AgentXmlUrl appends /AgentXML to the same
            // base.
            Assert.Equal("http://core.test:8443/pinsafe/AgentXML", settings.AgentXmlUrl.ToString());
        }

        [Fact]
        public void OnlyOnTurnsAPolicyOn()
        {
            // Flags match "ON" case-sensitively, so "on" and "OFF" both leave a flag off. Text
            // policies pass through unchanged.
            settings.SetPolicies(new Dictionary<string, string>
            {
                { "showSettings", "ON" },
                { "syncIndex", "on" },
                { "promptForPinOTCExtraction", "OFF" },
                { "supportPhoneNumber", "0123 456" }
            });

            Assert.True(settings.ShowSettings);
            Assert.False(settings.SyncIndex);
            Assert.False(settings.PromptForPin);
            // Policies missing from the dictionary are expected to read false or empty.
            Assert.False(settings.AllowUsersToBrowseStrings);
            Assert.Equal("0123 456", settings.SupportPhoneNumber);
            Assert.Equal("", settings.SupportEmailAddress);
        }

        [Fact]
        public void CurrentStringFollowsCurrentOtcWithinTheStrings()
        {
            settings.SetStrings(new List<string> { "first-00", "second-01", "third-02" });

            // CurrentOtc is a zero-based index, so 1 selects the second string.
            settings.CurrentOtc = 1;
            Assert.Equal(3, settings.StringCount);
            Assert.Equal("second-01", settings.CurrentString);

            // Index 3 is past the last of three strings, which yields null rather than an
            // exception.
            settings.CurrentOtc = 3;
            Assert.Null(settings.CurrentString);
        }

        [Fact]
        public void TheOathSeedComesFromTheProvisionStringOnlyInLocalOrOathMode()
        {
            settings.UseOath = false;
            settings.LocalMode = false;
            settings.ProvisionString = "0a1b2c";
            settings.OathSeed = "";
            Assert.Equal("", settings.OathSeed);

            // Local mode makes the getter derive the seed from the provision string instead of
            // returning the stored empty value.
            settings.LocalMode = true;
            Assert.Equal(Oath.GetSeedFromProvisionCode("0a1b2c"), settings.OathSeed);
        }
    }
}

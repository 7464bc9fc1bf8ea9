/*
 * Exposes stored configuration as typed properties over one SettingsManager taken from Saving.
 * Getters read the store on every access and setters write through an Edit call keyed by the
 * constants below, so no values are cached in fields. Boolean policies live in a nested string
 * dictionary under the policies key, holding ON or OFF text. The stored strings list and the
 * CurrentOtc index combine into the current string, and SSL, server, port and context combine into
 * the service URLs. Update calls Save on the manager, which none of the setters here do
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SavingLibrary;

namespace Utilities
{
    public class SwivelSettings
    {
        /// <summary>
        /// Key names under which each value is read from and written to the settings store. The
        /// private ones are used only inside this class, mostly as entries of the policies
        /// dictionary.
        /// </summary>
        public const string SWIVEL_SERVER = "CoreIP";
        public const string SWIVEL_PORT = "CorePort";
        public const string SWIVEL_CONTEXT = "Context";
        public const string SWIVEL_SSL = "SSL";
        public const string PUSH_SUPPORT = "PushSupport";
        public const string LOCAL_MODE = "LocalMode";
        public const string ALLOW_PIN = "AllowPIN";
        public const string USE_OATH = "UseOATH";
        public const string USER_ENABLED_PINPAD = "UserEnabledPinPad";
        public const string POLICIES = "policies";
        private const string ALLOW_USER_TO_BROWSE_STRINGS = "allowUserToBrowseStrings";
        private const string ALLOW_PROMPT_FOR_PIN = "allowToSetPromptForPin";
        private const string ON = "ON";
        private const string OFF = "OFF";

        private const string SUPPORT_PHONE_NUMBER = "supportPhoneNumber";
        private const string SUPPORT_EMAIL_ADDRESS = "supportEmailAddress";

        public const string USERNAME = "Username";
        public const string HTTP_PROXY = "HttpProxy";
        public const string SITE_ID = "SiteId";
        public const string PROVISIONED = "Provisioned";
        public const string PROVISION_STRING = "ProvisionString";
        public const string TLS_PROTOCOL = "Protocol";
        public const string STRINGS = "Strings";
        public const string CURRENT_OTC = "CurrentOTC";
        public const string MAX_OTC_REACHED = "MaxOTCReached";
        public const string ACCEPT_SELF_SIGNED_CERTS = "AcceptSelfSignedCerts";
        public const string PINLESS = "Pinless";

        private const string SHOW_SETTINGS = "showSettings";
        private const string PROMPT_FOR_PIN_OTC_EXTRACTION = "promptForPinOTCExtraction";
        private const string PINPAD_FOR_EACH_OTC = "PinPadForEachOTC";
        private const string SYNC_INDEX = "syncIndex";

        public const string XMPP_HOST_NAME = "XMPPHostName";
        public const string OATH_SEED = "OathSeed";
        public const string OTP_LENGTH = "OtpLength";
        public const string OATH_EVENT = "OathEvent";

        /// <summary>
        /// Created on the first read of Instance and then shared by every caller.
        /// </summary>
        private static SwivelSettings instance;
        private readonly SettingsManager settingsManager;

        private SwivelSettings()
        {
            // Every property below goes through this one manager, so all instances of the settings
            // share the same backing store.
            settingsManager = Saving.SettingsManager;
        }

        /// <summary>
        /// Re-read from the store on each access; the policy helpers index into whatever dictionary
        /// this returns.
        /// </summary>
        private Dictionary<string, string> Policies
        {
            get { return settingsManager.Get(POLICIES); }
        }

        #region Policies

        public static SwivelSettings Instance => instance ?? (instance = new SwivelSettings());

        public bool AllowUsersToBrowseStrings
        {
            get { return GetPolicy(ALLOW_USER_TO_BROWSE_STRINGS); }
            set { SetPolicy(ALLOW_USER_TO_BROWSE_STRINGS, value); }
        }

        public bool AllowPromptForPin
        {
            get { return GetPolicy(ALLOW_PROMPT_FOR_PIN); }
            set { SetPolicy(ALLOW_PROMPT_FOR_PIN, value); }
        }

        public bool ShowSettings
        {
            get { return GetPolicy(SHOW_SETTINGS); }
            set { SetPolicy(SHOW_SETTINGS, value); }
        }

        public bool PromptForPin
        {
            get { return GetPolicy(PROMPT_FOR_PIN_OTC_EXTRACTION); }
            set { SetPolicy(PROMPT_FOR_PIN_OTC_EXTRACTION, value); }
        }

        public bool PinpadForEachOtc
        {
            get { return GetPolicy(PINPAD_FOR_EACH_OTC); }
            set { SetPolicy(PINPAD_FOR_EACH_OTC, value); }
        }

        public bool SyncIndex
        {
            get { return GetPolicy(SYNC_INDEX); }
            set { SetPolicy(SYNC_INDEX, value); }
        }

        private bool GetPolicy(string name)
        {
            // True only when the key exists and its value is exactly ON. A missing key, OFF, or
            // any other text such as lowercase on gives false.
            return Policies.ContainsKey(name) && Policies[name] == ON;
        }

        private void SetPolicy(string name, bool value)
        {
            // Booleans are kept as the text ON or OFF so that GetPolicy can read them back.
            SetPolicyString(name, value ? ON : OFF);
        }

        private string GetPolicyString(string name)
        {
            // A missing entry yields an empty string rather than null, so the support contact
            // properties never return null for an absent key.
            if (!Policies.ContainsKey(name))
            {
                return "";
            }

            return Policies[name];
        }

        private void SetPolicyString(string name, string value)
        {
            // Writes into the dictionary returned by Policies. Unlike SetPolicies, this makes no
            // Edit call on the manager.
            Policies[name] = value;
        }

        public void SetPolicies(Dictionary<string, string> policies)
        {
            // Stores the whole dictionary under the policies key through EditDictionary, rather
            // than setting entries one by one.
            settingsManager.EditDictionary(POLICIES, policies);
        }

        private string[] Strings
        {
            get { return settingsManager.Get(STRINGS); }
        }

        public void SetStrings(List<string> strings)
        {
            // The list is copied into an array, because the store holds the strings as a string
            // array.
            settingsManager.EditStringArray(STRINGS, strings.ToArray());
        }

        /// <summary>
        /// Treats a missing array as zero strings.
        /// </summary>
        public int StringCount => Strings == null ? 0 : Strings.Length;
        public string CurrentString
        {
            get
            {
                // Returns null when there are no strings or the index is past the end. For
                // example, with 3 strings a CurrentOtc of 3 gives null and a CurrentOtc of 1 gives
                // the second string. Each use of Strings here reads the store again.
                if (Strings == null || StringCount == 0 || StringCount <= CurrentOtc) return null;

                return Strings[CurrentOtc];
            }
        }

        public int CurrentOtc
        {
            get { return settingsManager.Get(CURRENT_OTC); }
            set { settingsManager.EditInt(CURRENT_OTC, value); }
        }

        /// <summary>
        /// Stored with EditInt next to CurrentOtc. It is not read anywhere else in this class.
        /// </summary>
        public int MaxOtcReached
        {
            get { return settingsManager.Get(MAX_OTC_REACHED); }
            set { settingsManager.EditInt(MAX_OTC_REACHED, value); }
        }

        #endregion

        #region Settings

        public bool PushSupport
        {
            get { return settingsManager.Get(PUSH_SUPPORT); }
            set { settingsManager.EditBool(PUSH_SUPPORT, value); }
        }

        public bool PinPadEnabled
        {
            get { return settingsManager.Get(USER_ENABLED_PINPAD); }
            set { settingsManager.EditBool(USER_ENABLED_PINPAD, value); }
        }

        public bool LocalMode
        {
            get { return settingsManager.Get(LOCAL_MODE); }
            set { settingsManager.EditBool(LOCAL_MODE, value); }
        }

        public bool AllowPin
        {
            get { return settingsManager.Get(ALLOW_PIN); }
            set { settingsManager.EditBool(ALLOW_PIN, value); }
        }

        public bool UseOath
        {
            get { return settingsManager.Get(USE_OATH); }
            set { settingsManager.EditBool(USE_OATH, value); }
        }

        public bool Pinless
        {
            get { return settingsManager.Get(PINLESS); }
            set { settingsManager.EditBool(PINLESS, value); }
        }

        public bool Provisioned
        {
            get { return settingsManager.Get(PROVISIONED); }
            set { settingsManager.EditBool(PROVISIONED, value); }
        }

        public string ProvisionString
        {
            get { return settingsManager.Get(PROVISION_STRING); }
            set { settingsManager.EditString(PROVISION_STRING, value); }
        }

        public string OathSeed
        {
            get
            {
                // With both OATH and local mode off, the result is an empty string and the store
                // is not consulted.
                if (!UseOath && !LocalMode) return "";

                // The first read with no stored seed derives one from ProvisionString and stores
                // it. Later reads return the stored seed, so changing ProvisionString afterwards
                // has no effect until the seed is set back to empty.
                if (string.IsNullOrEmpty(settingsManager.Get(OATH_SEED)))
                {
                    settingsManager.EditString(OATH_SEED, Oath.GetSeedFromProvisionCode(ProvisionString));
                }

                // Read again after the possible write, so the stored value is what gets returned.
                return settingsManager.Get(OATH_SEED);
            }
            set { settingsManager.EditString(OATH_SEED, value); }
        }
        public int OtpLength
        {
            get { return settingsManager.Get(OTP_LENGTH); }
            set { settingsManager.EditInt(OTP_LENGTH, value); }
        }

        public int OathEvent
        {
            // Reads as 0 whenever UseOath is off, although the setter still stores the value.
            get { return UseOath ? settingsManager.Get(OATH_EVENT) : 0; }
            set { settingsManager.EditInt(OATH_EVENT, value); }
        }

        public string Username
        {
            get { return settingsManager.Get(USERNAME); }
            set { settingsManager.EditString(USERNAME, value); }
        }

        public string HttpProxy
        {
            get { return settingsManager.Get(HTTP_PROXY); }
            set { settingsManager.EditString(HTTP_PROXY, value); }
        }

        public string SiteId
        {
            get { return settingsManager.Get(SITE_ID); }
            set { settingsManager.EditString(SITE_ID, value); }
        }

        /// <summary>
        /// A new random id on every read; it is not stored.
        /// </summary>
        public string NewProvisionId => Guid.NewGuid().ToString();

        public string Server
        {
            get { return settingsManager.Get(SWIVEL_SERVER); }
            set { settingsManager.EditString(SWIVEL_SERVER, value); }
        }

        /// <summary>
        /// Kept as text and appended to the URL as it stands.
        /// </summary>
        public string Port
        {
            get { return settingsManager.Get(SWIVEL_PORT); }
            set { settingsManager.EditString(SWIVEL_PORT, value); }
        }

        public string Context
        {
            get { return settingsManager.Get(SWIVEL_CONTEXT); }
            set { settingsManager.EditString(SWIVEL_CONTEXT, value); }
        }

        private string HttpProtocol => SSL ? "https://" : "http://";

        public StringBuilder SwivelUrl => new StringBuilder()
                                            .Append(HttpProtocol)
                                            .Append(Server)
                                            .Append(":")
                                            .Append(Port)
                                            .Append("/")
                                            .Append(Context);

        public StringBuilder AgentXmlUrl => SwivelUrl.Append("/AgentXML");

        public bool SSL
        {
            get { return settingsManager.Get(SWIVEL_SSL); }
            set { settingsManager.EditBool(SWIVEL_SSL, value); }
        }

        public bool AcceptSelfSignedCerts
        {
            get { return settingsManager.Get(ACCEPT_SELF_SIGNED_CERTS); }
            set { settingsManager.EditBool(ACCEPT_SELF_SIGNED_CERTS, value); }
        }

        public SecurityProtocolType TlsProtocol
        {
            // Stored as an int and cast back to the enum. An int that matches no named member
            // still casts without error.
            get { return (SecurityProtocolType) (int) settingsManager.Get(TLS_PROTOCOL); }
            set { settingsManager.EditInt(TLS_PROTOCOL, (int) value); }
        }

        public string SupportPhoneNumber
        {
            // Support contacts are read from and written to the policies dictionary rather than as
            // top-level settings.
            get { return GetPolicyString(SUPPORT_PHONE_NUMBER); }
            set { SetPolicyString(SUPPORT_PHONE_NUMBER, value); }
        }
        public string SupportEmailAddress
        {
            get { return GetPolicyString(SUPPORT_EMAIL_ADDRESS); }
            set { SetPolicyString(SUPPORT_EMAIL_ADDRESS, value); }
        }

        /// <summary>
        /// Read-only here; no setter in this class writes this key.
        /// </summary>
        public string XMPPHost => settingsManager.Get(XMPP_HOST_NAME);

        #endregion

        public void Update()
        {
            // Persists the store through the manager's Save method. The setters above only make
            // Edit calls and never call Save.
            settingsManager.Save();
        }
    }
}

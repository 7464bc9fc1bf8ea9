/*
 * Holds the program's saved settings through one lazily created SettingsManager tied to a config
 * file in the user's roaming application data folder. On first access the manager is built, every
 * key gets its default, and then the saved file is loaded. Later accesses return that same
 * instance.
 */
using System;
using System.Collections.Generic;
using SavingLibrary;

namespace Utilities
{
    class Saving
    {
        private static SettingsManager settingsManager;

            public static SettingsManager SettingsManager
            {
                get
                {
                    if (settingsManager == null)
                    {
                        settingsManager = new SettingsManager(GetSaveFilePath());
                        // SetDefaults works through the static field, so it must run after the
                        // assignment above, and it runs before Load so that each key already
                        // exists with its default when the file is read.
                        SetDefaults();
                        settingsManager.Load();
                    }
                    return settingsManager;
                }
            }

            private static void SetDefaults()
            {
                settingsManager.AddBool("Provisioned", false);
                settingsManager.AddString("ProvisionString", "");

                settingsManager.AddDictionary("policies", new Dictionary<String, String>());

                settingsManager.AddStringArray("Strings", new String[0]);

                settingsManager.AddInt("CurrentOTC", 0);
                settingsManager.AddInt("MaxOTCReached", 0);

                settingsManager.AddString("CoreIP", "127.0.0.1");
                settingsManager.AddString("CorePort", "8080");

                settingsManager.AddString("Context", "pinsafe");
                settingsManager.AddBool("PushSupport", false);
                settingsManager.AddBool("LocalMode", false);
                settingsManager.AddBool("AllowPIN", false);

                settingsManager.AddBool("UseOATH", false);
                settingsManager.AddInt("OathEvent", 0);
                // A length of 6 is within Oath's single-piece limit of 8, so a token built with
                // the default length yields one 6-digit code.
                settingsManager.AddInt("OtpLength", 6);
                settingsManager.AddString("OathSeed", "");

                settingsManager.AddBool("UserEnabledPinPad", true);

                settingsManager.AddString("Username", "");
                settingsManager.AddString("HttpProxy", "");
                settingsManager.AddString("SiteId", "");
                settingsManager.AddString("XMPPHostName", "localhost");

                settingsManager.AddBool("SSL", false);
                settingsManager.AddBool("AcceptSelfSignedCerts", false);
                settingsManager.AddBool("Pinless", false);

                settingsManager.AddInt("Protocol", (int)Protocol.HTTPS);
            }

            public static string GetSaveFilePath()
            {
                // Nothing here creates this folder, unlike the logger location.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\CydaLix\\Windows Desktop Client\\config";
            }
    }
}

namespace WindowsDesktopClientWPF.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int LoggingLevel {
            get {
                return ((int)(this["LoggingLevel"]));
            }
            set {
                this["LoggingLevel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double OTC_Form_Position_Left {
            get {
                return ((double)(this["OTC_Form_Position_Left"]));
            }
            set {
                this["OTC_Form_Position_Left"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double OTC_Form_Position_Top {
            get {
                return ((double)(this["OTC_Form_Position_Top"]));
            }
            set {
                this["OTC_Form_Position_Top"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double PINPad_Form_Position_Left {
            get {
                return ((double)(this["PINPad_Form_Position_Left"]));
            }
            set {
                this["PINPad_Form_Position_Left"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double PINPad_Form_Position_Top {
            get {
                return ((double)(this["PINPad_Form_Position_Top"]));
            }
            set {
                this["PINPad_Form_Position_Top"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double PolicySettings_Form_Position_Left {
            get {
                return ((double)(this["PolicySettings_Form_Position_Left"]));
            }
            set {
                this["PolicySettings_Form_Position_Left"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double PolicySettings_Form_Position_Top {
            get {
                return ((double)(this["PolicySettings_Form_Position_Top"]));
            }
            set {
                this["PolicySettings_Form_Position_Top"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Provision_Form_Position_Left {
            get {
                return ((double)(this["Provision_Form_Position_Left"]));
            }
            set {
                this["Provision_Form_Position_Left"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Provision_Form_Position_Top {
            get {
                return ((double)(this["Provision_Form_Position_Top"]));
            }
            set {
                this["Provision_Form_Position_Top"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Help_Form_Position_Left {
            get {
                return ((double)(this["Help_Form_Position_Left"]));
            }
            set {
                this["Help_Form_Position_Left"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double Help_Form_Position_Top {
            get {
                return ((double)(this["Help_Form_Position_Top"]));
            }
            set {
                this["Help_Form_Position_Top"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double ServerSettings_Form_Position_Left {
            get {
                return ((double)(this["ServerSettings_Form_Position_Left"]));
            }
            set {
                this["ServerSettings_Form_Position_Left"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public double ServerSettings_Form_Position_Top {
            get {
                return ((double)(this["ServerSettings_Form_Position_Top"]));
            }
            set {
                this["ServerSettings_Form_Position_Top"] = value;
            }
        }
    }
}

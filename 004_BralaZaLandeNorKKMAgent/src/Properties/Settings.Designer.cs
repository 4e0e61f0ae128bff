namespace BralaZa.LandeNor.KKMAgent.Properties
{
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsServerAutoStart {
            get {
                return ((bool)(this["IsServerAutoStart"]));
            }
            set {
                this["IsServerAutoStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string KKMType {
            get {
                return ((string)(this["KKMType"]));
            }
            set {
                this["KKMType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string KKMPort {
            get {
                return ((string)(this["KKMPort"]));
            }
            set {
                this["KKMPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsAutoConnectToDevices {
            get {
                return ((bool)(this["IsAutoConnectToDevices"]));
            }
            set {
                this["IsAutoConnectToDevices"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNeedConfirmOperation {
            get {
                return ((bool)(this["IsNeedConfirmOperation"]));
            }
            set {
                this["IsNeedConfirmOperation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8181")]
        public int ServerPort {
            get {
                return ((int)(this["ServerPort"]));
            }
            set {
                this["ServerPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string HTTP {
            get {
                return ((string)(this["HTTP"]));
            }
            set {
                this["HTTP"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CashierName {
            get {
                return ((string)(this["CashierName"]));
            }
            set {
                this["CashierName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CashierPwd {
            get {
                return ((string)(this["CashierPwd"]));
            }
            set {
                this["CashierPwd"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsNeedToSendChequeToCustomer {
            get {
                return ((bool)(this["IsNeedToSendChequeToCustomer"]));
            }
            set {
                this["IsNeedToSendChequeToCustomer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNeedToPrintClientName {
            get {
                return ((bool)(this["IsNeedToPrintClientName"]));
            }
            set {
                this["IsNeedToPrintClientName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNeedToPrintClientPhone {
            get {
                return ((bool)(this["IsNeedToPrintClientPhone"]));
            }
            set {
                this["IsNeedToPrintClientPhone"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNeedToPrintAddInfo {
            get {
                return ((bool)(this["IsNeedToPrintAddInfo"]));
            }
            set {
                this["IsNeedToPrintAddInfo"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNeedToConnectPinpad {
            get {
                return ((bool)(this["IsNeedToConnectPinpad"]));
            }
            set {
                this["IsNeedToConnectPinpad"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsSendCheckViaSMS {
            get {
                return ((bool)(this["IsSendCheckViaSMS"]));
            }
            set {
                this["IsSendCheckViaSMS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNeedAlwaysUseDefaultCashier {
            get {
                return ((bool)(this["IsNeedAlwaysUseDefaultCashier"]));
            }
            set {
                this["IsNeedAlwaysUseDefaultCashier"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ForceOfflineMode {
            get {
                return ((bool)(this["ForceOfflineMode"]));
            }
            set {
                this["ForceOfflineMode"] = value;
            }
        }
    }
}

namespace MetaScope.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string DatabasePath {
            get {
                return ((string)(this["DatabasePath"]));
            }
            set {
                this["DatabasePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ppm")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SelectedMassToleranceType {
            get {
                return ((string)(this["SelectedMassToleranceType"]));
            }
            set {
                this["SelectedMassToleranceType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("minutes")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SelectedTimeToleranceType {
            get {
                return ((string)(this["SelectedTimeToleranceType"]));
            }
            set {
                this["SelectedTimeToleranceType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ApplyTimeTolerance {
            get {
                return ((bool)(this["ApplyTimeTolerance"]));
            }
            set {
                this["ApplyTimeTolerance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool InvariantCulture {
            get {
                return ((bool)(this["InvariantCulture"]));
            }
            set {
                this["InvariantCulture"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double MassTolerance {
            get {
                return ((double)(this["MassTolerance"]));
            }
            set {
                this["MassTolerance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double TimeTolerance {
            get {
                return ((double)(this["TimeTolerance"]));
            }
            set {
                this["TimeTolerance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double MetFragRelativeError {
            get {
                return ((double)(this["MetFragRelativeError"]));
            }
            set {
                this["MetFragRelativeError"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SelectedCcsToleranceType {
            get {
                return ((string)(this["SelectedCcsToleranceType"]));
            }
            set {
                this["SelectedCcsToleranceType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2.5")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double CcsTolerance {
            get {
                return ((double)(this["CcsTolerance"]));
            }
            set {
                this["CcsTolerance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ApplyCcsWindow {
            get {
                return ((bool)(this["ApplyCcsWindow"]));
            }
            set {
                this["ApplyCcsWindow"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double SupplementMassTolerance {
            get {
                return ((double)(this["SupplementMassTolerance"]));
            }
            set {
                this["SupplementMassTolerance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ppm")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string SelectedSupplementMassToleranceType {
            get {
                return ((string)(this["SelectedSupplementMassToleranceType"]));
            }
            set {
                this["SelectedSupplementMassToleranceType"] = value;
            }
        }
    }
}

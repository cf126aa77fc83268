namespace Mivoto.Properties {
    /// <summary>
    /// The program's settings: application-scoped ones are only read, user-scoped ones are also
    /// written and kept by Save().
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        public static Settings Default => defaultInstance;
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("localhost")]
        public string DesignatedHost => (string)this["DesignatedHost"];
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsHostFixed => (bool)this["IsHostFixed"];
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MCSDisableInputTeamAccount => (bool)this["MCSDisableInputTeamAccount"];
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayTrial => (bool)this["DisplayTrial"];
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool enableNetworkDiag => (bool)this["enableNetworkDiag"];
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AlwaysFull => (bool)this["AlwaysFull"];
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Logs")]
        public string LogDirPath => (string)this["LogDirPath"];
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8080/appcast.xml")]
        public string AppcastUrl => (string)this["AppcastUrl"];
        /// <summary>
        /// Where the program serves its local services (search, STORM links, shell verbs), on this
        /// machine.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("net.tcp://127.0.0.1:8549/Mivoto")]
        public string LocalServiceUrl => (string)this["LocalServiceUrl"];
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecordLog { get => (bool)this["RecordLog"]; set => this["RecordLog"] = value; }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecordRestAPIAccess { get => (bool)this["RecordRestAPIAccess"]; set => this["RecordRestAPIAccess"] = value; }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DoNotAskAgainSuggestPlanUpgrade { get => (bool)this["DoNotAskAgainSuggestPlanUpgrade"]; set => this["DoNotAskAgainSuggestPlanUpgrade"] = value; }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseMivotoSync { get => (bool)this["UseMivotoSync"]; set => this["UseMivotoSync"] = value; }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ConfirmToUseMivotoSync { get => (int)this["ConfirmToUseMivotoSync"]; set => this["ConfirmToUseMivotoSync"] = value; }
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSyncUserHash { get => (string)this["LastSyncUserHash"]; set => this["LastSyncUserHash"] = value; }
    }
}

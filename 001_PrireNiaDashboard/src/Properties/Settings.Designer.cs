namespace PrireNia.Dashboard.Properties
{
    /// <summary>
    /// The dashboard's settings, as Settings.settings declares them: the user-scoped ones are
    /// saved per user, the application-scoped ones are read only.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default => defaultInstance;

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsLockScreenEnabled
        {
            get => ((bool)(this["IsLockScreenEnabled"]));
            set => this["IsLockScreenEnabled"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int LockScreenDelay
        {
            get => ((int)(this["LockScreenDelay"]));
            set => this["LockScreenDelay"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Pin
        {
            get => ((string)(this["Pin"]));
            set => this["Pin"] = value;
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserName
        {
            get => ((string)(this["UserName"]));
            set => this["UserName"] = value;
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("mailto:support@faxprovider.example")]
        public string EmailSupportAddress => ((string)(this["EmailSupportAddress"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.faxprovider.example/user-guide")]
        public string UserGuideUrl => ((string)(this["UserGuideUrl"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.faxprovider.example/faq")]
        public string FaqUrl => ((string)(this["FaqUrl"]));
    }
}

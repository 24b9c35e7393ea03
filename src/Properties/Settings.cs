namespace OCRWebService.Properties
{
    /// <summary>
    /// The application-scoped settings, read from the applicationSettings section of Web.config.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.ApplicationScopedSetting]
        public string WebServiceVersion
        {
            get { return (string)this["WebServiceVersion"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        public string AlgoEngineVersion
        {
            get { return (string)this["AlgoEngineVersion"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        public string OcrEngine
        {
            get { return (string)this["OcrEngine"]; }
        }

        [System.Configuration.ApplicationScopedSetting]
        public string OcrEngineVersion
        {
            get { return (string)this["OcrEngineVersion"]; }
        }
    }
}

namespace PlayBoxConfigurationUtility
{
    /// <summary>
    /// A row of the Built-In extensions grid
    /// </summary>
    public class ChromeExtensionsBuiltIn
    {
        public bool InstallExtension { get; set; }
        public string ExtensionID { get; set; }
        public string ExtensionURL { get; set; }
    }
}

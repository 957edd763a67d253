using System.ComponentModel;
using System.Text.RegularExpressions;

namespace PlayBoxConfigurationUtility
{
    /// <summary>
    /// A row of the Custom Defined extensions grid
    /// </summary>
    public class ChromeExtensions : IDataErrorInfo
    {
        public string ChromeExtensionName { get; set; }
        public string ChromeExtensionAppID { get; set; }
        public string ChromeExtensionAppURL { get; set; }

        public string Error
        {
            get { return null; }
        }

        //a Chrome extension ID is 32 letters from a to p
        public string this[string columnName]
        {
            get
            {
                if (columnName == "ChromeExtensionAppID" && !string.IsNullOrEmpty(ChromeExtensionAppID) && !Regex.IsMatch(ChromeExtensionAppID, "^[a-p]{32}$"))
                    return "Invalid extension ID.";
                return null;
            }
        }
    }
}

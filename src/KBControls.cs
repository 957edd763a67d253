using System.ComponentModel;
using Alnenix.SecureLockdown.Utilities;

namespace PlayBoxConfigurationUtility
{
    /// <summary>
    /// The window's data: the main homepage and the rows of the Homepages and White List grids
    /// </summary>
    public class KBControls : IDataErrorInfo
    {
        public string MainHomepageURL { get; set; }
        public string HomePageURL { get; set; }
        public string WhiteListURL { get; set; }

        public string Error
        {
            get { return null; }
        }

        //an empty URL is no error: empty rows are dropped on save
        public string this[string columnName]
        {
            get
            {
                string url = GetType().GetProperty(columnName).GetValue(this, null) as string;
                if (!string.IsNullOrEmpty(url) && !SecureLockdownUtils.ValidateURL(url))
                    return "Invalid URL.";
                return null;
            }
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Alnenix.SecureLockdown.Utilities;

namespace PlayBoxConfigurationUtility
{
    public static class ExtensionsBuiltIn
    {
        private static readonly string[] builtInIDs =
        {
            "aapbdbdomjkkjkaonfhkkikfgjllcleb", //Google Translate
            "cfhdojbkjhnklbpkdaibdccddilifddb", //Adblock Plus
            "cjpalhdlnbpafiamejdnhcphjbkeiagm"  //uBlock Origin
        };

        //the extensions offered built in, those saved as <BUILT-IN> marked to install
        public static ObservableCollection<ChromeExtensionsBuiltIn> GetExtensionsBuiltInList()
        {
            List<ChromeFuncs.PolEntry> saved = ChromeFuncs.GetChromeExtensionsListFromRegistry(true, false, false, false);
            return new ObservableCollection<ChromeExtensionsBuiltIn>(builtInIDs.Select(id => new ChromeExtensionsBuiltIn
            {
                ExtensionID = id,
                ExtensionURL = ChromeFuncs.GoogleUpdateURL,
                InstallExtension = saved.Any(e => e.Extension == id)
            }));
        }
    }
}

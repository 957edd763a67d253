using System.Net;

namespace Alnenix.Utilities
{
    public static class NetworkUtils
    {
        //asks the address Windows itself uses to detect an Internet connection
        public static bool IsConnectedToInternet()
        {
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead("http://www.msftconnecttest.com/connecttest.txt"))
                    return true;
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}

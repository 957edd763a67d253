// Stand-in for the client of the Alnenix licence server, which is not in this repository and cannot be reached here.
// It never answers registered: no product is registered and every activation is refused.
using System;

namespace Alnenix.Licensing
{
    public class RegistrationException : Exception
    {
        public RegistrationException(string message) : base(message)
        {
        }
    }
}

namespace Alnenix.Licensing.Client
{
    public class Registration
    {
        public bool IsRegistered()
        {
            return false;
        }
    }

    public static class RegistrationManager
    {
        public static Registration GetCurrentRegistration(string appName)
        {
            return new Registration();
        }

        public static void Register(string appName, Guid productKey, string productCode)
        {
            throw new Alnenix.Licensing.RegistrationException("Invalid LicenseKey");
        }
    }
}

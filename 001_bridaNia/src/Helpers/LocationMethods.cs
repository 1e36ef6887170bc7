using System.Linq;
using System.Net;

namespace bridaNia.Helpers
{
    // Handles shared location methods eg: to Obtain current users IP Address
    static public class LocationMethods
    {
        //Method obtains current user's IP Address
        public static string GetLocalAddress()
        {
            // Takes the first address for the host name, which may be IPv6 or a loopback address.
            var ip = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault();
            if (ip != null )
            {
                return ip.ToString();
            }
                // On failure this returns a message, not an address, so callers cannot treat the
                // result as always parseable.
                return "Could not locate IP Address";
        }

    }
}

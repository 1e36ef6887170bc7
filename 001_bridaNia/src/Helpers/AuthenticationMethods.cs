using System.Threading.Tasks;
using Xamarin.Essentials;

namespace bridaNia.Helpers
{
    public static class AuthenticationMethods
    {
        /// <summary>
        /// A user is signed in while a CurrentUser is stored, the test App uses at start and
        /// logout clears.
        /// </summary>
        public static Task<bool> CheckLogin()
        {
            return Task.FromResult(Preferences.Get("CurrentUser", "") != "");
        }
    }
}

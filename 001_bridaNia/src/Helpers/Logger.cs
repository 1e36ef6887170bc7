using System.Threading.Tasks;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace bridaNia.Helpers
{
    public static class Logger
    {
        /// <summary>
        ///   Logs string object if debug == true. For debugging purposes.
        /// </summary>
        /// <param name="_debugMsg"> Message to log for debugging. Should be a string based object </param>
        /// <returns> Bool if logging is successful</returns>
        public static async Task<bool> DebugMsg(string _debugMsg)
        {
            // Determine if debugger should be logging.
            if (!Constants.ApiUrl.ToLower().Contains("prod")) { Log.Information(_debugMsg); }

            // Always returns true, whether or not anything was logged.
            return true;
        }

        /// <summary>
        ///   Logs string object for information purposes.
        /// </summary>
        /// <param name="_info"> Message to log. Should be a string based object </param>
        /// <returns> Bool if logging is successful</returns>
        public static async Task<bool> Information(string _info)
        {
            Log.Information(_info);
            return true;
        }

        /// <summary>
        ///   Logs string object for error purposes.
        /// </summary>
        /// <param name="_errorMsg"> Message to log. Should be a string based object </param>
        /// <returns> Bool if logging is successful</returns>
        public static async Task<bool> ErrorMsg(string _errorMsg)
        {
            Log.Information(_errorMsg);
            return true;
        }

        /// <summary>
        ///   Logs errors encountered.
        /// </summary>
        /// <param name="x"> Exception thrown. </param>
        /// <param name="_msg"> Message to log. Should be a string based object </param>
        /// <returns> Bool if logging is successful</returns>
        public static async Task<bool> Exception(System.Exception x, string _msg)
        {
            // A failure inside the logger is swallowed so logging can never throw to the caller.
            try
            {
                Log.Error( x,  _msg);
            }
            catch (System.Exception)
            {

            }

            return true;
        }
    }
}

// Phone stand-in: the console entry. Options, then one command a line from the person (or a piped file), the screen after each.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace PhoneStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return Run(() => new bridaNia.App(), args);
        }

        /// <summary>Options: --platform Android|iOS, --data DIR, --azurite URL, --set Name=Value (bridaNia.Constants), --settle SECONDS;
        /// environment: PHONE_PLATFORM, PHONE_DATA, PHONE_AZURITE, PHONE_SET_Name=Value. Options win.</summary>
        public static PhoneOptions Options(string[] args)
        {
            var options = new PhoneOptions();
            options.Platform = Environment.GetEnvironmentVariable("PHONE_PLATFORM") ?? options.Platform;
            options.DataDirectory = Environment.GetEnvironmentVariable("PHONE_DATA");
            options.Azurite = Environment.GetEnvironmentVariable("PHONE_AZURITE");
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
                if (((string)variable.Key).StartsWith("PHONE_SET_"))
                    options.Settings[((string)variable.Key).Substring("PHONE_SET_".Length)] = (string)variable.Value;
            for (int i = 0; i < args.Length; i++)
            {
                string Value() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value");
                switch (args[i])
                {
                    case "--platform": options.Platform = Value(); break;
                    case "--data": options.DataDirectory = Value(); break;
                    case "--azurite": options.Azurite = Value(); break;
                    case "--settle": options.SettleSeconds = double.Parse(Value(), System.Globalization.CultureInfo.InvariantCulture); break;
                    case "--set":
                        var setting = Value();
                        int eq = setting.IndexOf('=');
                        if (eq < 1) throw new ArgumentException("--set Name=Value");
                        options.Settings[setting.Substring(0, eq)] = setting.Substring(eq + 1);
                        break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            if (options.Platform != "Android" && options.Platform != "iOS")
                throw new ArgumentException("--platform Android|iOS");
            return options;
        }

        /// <summary>Starts the app on the phone and serves the person's commands until quit, the end of input, or a crash.</summary>
        public static int Run(Func<Application> createApp, string[] args)
        {
            Phone phone;
            try
            {
                phone = Phone.Start(createApp, Options(args), Console.WriteLine);
                Console.Write(phone.Screen());
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is PhoneInputException)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            catch (Exception e)
            {
                Console.WriteLine("!! " + e.Message + "\n" + (e.InnerException ?? e));
                return 1;
            }
            string line;
            while (!phone.Ended && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("//")) continue;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                try
                {
                    Console.Write(phone.Do(line));
                }
                catch (PhoneInputException e)
                {
                    Console.WriteLine("?? " + e.Message);
                }
                catch (PhoneCrashException e)
                {
                    Console.WriteLine("!! " + e.Message + "\n" + e.InnerException);
                    return 1;
                }
            }
            if (!phone.Ended) phone.Dispose();
            return 0;
        }
    }
}

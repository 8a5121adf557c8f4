/*
 * Starts the adapter process from six positional command-line arguments. It then builds the shared
 * ObjectManager, the ExcelInterop and ExcelEvents that use it, and a GalnoDexAdapter that connects
 * to the runtime. If the arguments are invalid, it logs a warning and returns after a pause, so no
 * adapter is created.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GalnoDex.Excel
{
    public class Program
    {
        static void Main(string[] args)
        {
            string ownerUuid, licenseKey, channelName;
            int port;
            string securityRealm;

            try
            {
                ProcessArguments(args, out ownerUuid, out licenseKey, out port, out securityRealm, out channelName);
            }
            catch (Exception ex)
            {
                Helper.LogToTrace($"{ex.Message}, exiting", Models.LogLevel.Warn);
                // This matches the five-second pause in QuitAdapter, which allows time for logging
                // before the process ends.
                Task.Delay(TimeSpan.FromSeconds(5)).Wait();
                return;
            }

            var objectManager = new ObjectManager();
            var interop = new ExcelInterop(objectManager);
            var events = new ExcelEvents(interop, objectManager);

            // The constructor blocks for the adapter's connection timeout of 20000 ms and kills
            // the process there if no permitted client has connected.
            var adapter = new GalnoDexAdapter(interop, events, ownerUuid, licenseKey, port, securityRealm, channelName);

            // Nothing here ends Main; the process ends through Process.Kill in QuitAdapter after a
            // client disconnect, a runtime connect timeout or a missed connection.
            Task.Delay(Timeout.InfiniteTimeSpan).Wait(); // wait indefinitely - adapter will exit once the runtime or client connection has terminated
        }

        private static void ProcessArguments(string[] args, out string ownerUuid, out string licenseKey, out int port, out string securityRealm, out string channelName)
        {
            channelName = string.Empty;
            licenseKey = string.Empty;
            ownerUuid = string.Empty;
            securityRealm = string.Empty;

            // The expected order is owner UUID, license key, port, security realm, channel name
            // and logging flag; any arguments beyond six are ignored.
            if (args.Length < 6)
            {
                throw new ArgumentException("Incorrect number of arguments detected");
            }

            ownerUuid = args[0];
            if (string.IsNullOrEmpty(ownerUuid))
            {
                throw new ArgumentException("Owner app UUID argument not provided");
            }

            // An empty license key is accepted; the adapter passes null to the runtime only for
            // the literal "NO_LICENSE_KEY".
            licenseKey = args[1];

            // A non-numeric value such as "abc" also gets this "not provided" message.
            if (!int.TryParse(args[2], out port))
            {
                throw new ArgumentException("Port argument not provided");
            }

            // No realm has to be passed as the literal "undefined", which the adapter then leaves
            // off the runtime options, so an empty value is rejected.
            securityRealm = args[3];
            if (String.IsNullOrEmpty(securityRealm))
            {
                throw new ArgumentException("Security realm argument not provided");
            }

            channelName = args[4];
            if (string.IsNullOrEmpty(channelName))
            {
                throw new ArgumentException("Channel name argument not provided");
            }

            // ensure logging enabled can only be truely set if the argument is a boolean rather than any old string
            bool enableLogging;
            // The parse result is ignored, so anything other than a case-insensitive "true" or
            // "false", such as "yes", leaves logging disabled.
            Boolean.TryParse(args[5], out enableLogging);
            Helper.loggingEnabled = enableLogging;
        }
    }
}

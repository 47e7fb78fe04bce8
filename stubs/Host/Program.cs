// Stands in for the platform head (normally an Android project): starts the app and lets a user
// drive it from the console. Args: [--app-id GUID] [--fingerprint | --face]; the clinic address
// comes from BRIRIVO_API_URL.
using System;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace Bririvo.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Guid? appId = null;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--app-id":
                        appId = Guid.Parse(args[++i]);
                        break;
                    case "--fingerprint":
                    case "--face":
                        // The phone has a sensor that accepts every prompt.
                        CrossFingerprint.Current = new FingerprintStandIn
                        {
                            Type = args[i] == "--face" ? AuthenticationType.Face : AuthenticationType.Fingerprint,
                            Status = FingerprintAuthenticationResultStatus.Succeeded,
                        };
                        break;
                    default:
                        Console.Error.WriteLine("usage: Bririvo.Host [--app-id GUID] [--fingerprint | --face]");
                        return;
                }
            }

            var session = new HostSession(Environment.GetEnvironmentVariable("BRIRIVO_API_URL"), appId);
            Console.WriteLine(HostSession.Help);
            Console.Write(session.Start());
            while (true)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null) break;
                if (Console.IsInputRedirected) Console.WriteLine(line);
                if (line.Trim() == "quit") break;
                Console.Write(session.Execute(line));
            }
        }
    }
}

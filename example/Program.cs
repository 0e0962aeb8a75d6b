using System;
using System.Threading.Tasks;
using BradaTra;
using BradaTra.Diagnostics;

namespace Example
{
    /// <summary>
    /// Reports two events to the metrics service whose host is the first argument.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints the server's timestamp, then the result of each event.
        /// </summary>
        public static async Task Main(string[] args)
        {
            Debug.LogReceived += Console.WriteLine;
            Metrics.Initialize(args[0],
                new Token { Type = "Bearer", Value = "example-token" },
                new App { Id = "Example", Name = "BradaTra Example", Version = "1.0.0" },
                new Device { Ssid = "example-wifi", Sn = "EX-0001" });

            Console.WriteLine("Timestamp: " + await Metrics.Timestamp());
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            Console.WriteLine("Launch: " + await Metrics.TrackAsync("example-user", (int)XwEventType.Launch, "Launch", now, 0));
            Console.WriteLine("Login: " + Metrics.Track("example-user", (int)XwEventType.Login, "Login", now, 1200));
        }
    }
}

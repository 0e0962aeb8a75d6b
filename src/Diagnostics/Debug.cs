/*
 * Prefixes each diagnostic message with a fixed tag and raises it through the LogReceived event,
 * so a host application can capture library logs.
 */
using System;

namespace BradaTra.Diagnostics
{
    public static class Debug
    {
        /// <summary>
        /// Occurs when BradaTra logs information.
        /// </summary>
        public static event Action<string> LogReceived;

        public static void WriteLine(object value)
        {
            WriteLine(value.ToString());
        }

        internal static void WriteLine(string message)
        {
            // With no subscribers the message is dropped.
            LogReceived?.Invoke("[BradaTra] : " + message);
        }
    }
}

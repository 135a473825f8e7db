/*
 * Helpers for tests: Root walks up from the test binaries to the folder holding
 * TheraMon2Client.sln, and Wait subscribes to an event, starts an action, and returns the first
 * matching event within a deadline.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace TheraMon2Client.Tests
{
    internal static class Events
    {
        /// <summary>
        /// The root folder of the checkout, where the solution lies.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// Collects the events a subscription delivers and waits for the first that matches.
        /// </summary>
        public static T Wait<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Func<T, bool> match, Action start, int seconds = 15)
        {
            var received = new BlockingCollection<T>();
            // The handler is attached before start runs, so events raised during start are not
            // lost.
            EventHandler<T> handler = (sender, e) => received.Add(e);
            subscribe(handler);
            try
            {
                start();
                var until = DateTime.UtcNow.AddSeconds(seconds);
                T item;
                // The remaining time is clamped at zero. TryTake then returns false once the
                // deadline has passed, and events that fail match are dropped.
                while (received.TryTake(out item, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
                {
                    if (match(item))
                    {
                        return item;
                    }
                }

                throw new TimeoutException("No matching " + typeof(T).Name);
            }
            finally
            {
                // Runs on success, timeout or exception, so the handler never stays attached.
                unsubscribe(handler);
            }
        }

        private static string FindRoot(string folder)
        {
            // If no ancestor holds the solution, GetDirectoryName eventually gives null and
            // Path.Combine throws ArgumentNullException.
            while (!File.Exists(Path.Combine(folder, "TheraMon2Client.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }

            return folder;
        }
    }
}

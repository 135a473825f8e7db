using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TheraMon2Client.EventAggregator;

namespace TheraMon2Client.Tests
{
    /// <summary>
    /// One thread with a message loop for every window of the tests; dialogs it shows are answered
    /// from the test thread.
    /// </summary>
    internal static class Ui
    {
        private static readonly Control Invoker = Start();

        public static T Run<T>(Func<T> action)
        {
            return (T)Invoker.Invoke(action);
        }

        public static void Run(Action action)
        {
            Invoker.Invoke(action);
        }

        /// <summary>
        /// Runs the action without waiting for it, for actions that show a modal dialog.
        /// </summary>
        public static void Post(Action action)
        {
            Invoker.BeginInvoke(action);
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 15)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!Run(condition))
            {
                if (DateTime.UtcNow > until)
                {
                    throw new TimeoutException("The window did not get there.");
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Waits for an open window with that caption and closes it with the answer.
        /// </summary>
        public static void Answer(string caption, DialogResult answer)
        {
            Form dialog = null;
            WaitUntil(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption)) != null);
            Run(() => dialog.DialogResult = answer);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Windows of earlier tests stay subscribed to the event aggregator; this forgets them.
        /// </summary>
        public static void ForgetSubscriptions()
        {
            ((IDictionary)typeof(EventAggregatorExtensions).GetField("Subscribers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        private static Control Start()
        {
            Control invoker = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                invoker = new Control();
                invoker.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return invoker;
        }
    }
}

// Part of the reader stand-in: Mono never raises SerialPort.DataReceived. This thread watches the
// port the reader service has open and, while bytes wait on it, calls Mono's internal
// SerialPort.OnDataReceived, as the runtime raises the event on Windows.
using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.StateMachine;

namespace TheraMon2Client.StandIn
{
    public static class SerialPump
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        private static readonly MethodInfo OnDataReceived = typeof(SerialPort).GetMethods(Private)
            .First(m => m.Name == "OnDataReceived" && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(SerialDataReceivedEventArgs) }));

        public static void Start(IDataTerminalService service)
        {
            var command = (TheramonReaderCommand)service.GetType().GetField("_command", Private).GetValue(service);
            var portField = typeof(DataTerminal.Reader.Reader).GetField("_comPort", Private);
            var args = new object[] { Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), Private, null, new object[] { SerialData.Chars }, null) };
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        var port = (SerialPort)portField.GetValue(command.Reader);
                        if (port != null && port.IsOpen && port.BytesToRead > 0)
                        {
                            OnDataReceived.Invoke(port, args);
                        }
                    }
                    catch (Exception)
                    {
                        // the port was closed meanwhile
                    }

                    Thread.Sleep(5);
                }
            }) { IsBackground = true, Name = "SerialPump" }.Start();
        }
    }
}

// Part of the reader stand-in: starts the client exactly as Program.Main does and, because Mono
// never raises SerialPort.DataReceived, runs the serial pump on the reader service's port.
using System;
using System.Windows.Forms;
using Ninject;
using TheraMon2Client.DataTerminal.Interfaces;

namespace TheraMon2Client.StandIn
{
    internal static class Launcher
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var kernel = new StandardKernel(new TheraMon2Module());
            SerialPump.Start(kernel.Get<IDataTerminalService>());
            var form = kernel.Get<FrmMain>();
            Application.Run(form);
        }
    }
}

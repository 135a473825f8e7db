/*
 * Starts the Windows Forms application. A Ninject kernel built from TheraMon2Module creates
 * FrmMain, fills in its constructor dependencies, and runs it as the main window.
 */
using System;
using System.Windows.Forms;
using Ninject;
using Ninject.Modules;
using TheraMon2Client.Communication;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.DataTerminal;
using TheraMon2Client.DataTerminal.Interfaces;

namespace TheraMon2Client
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must happen before any window is created, which is why they come before
            // the kernel builds the form.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var kernel = new StandardKernel(new TheraMon2Module());
            var form = kernel.Get<FrmMain>();
            Application.Run(form);
        }
    }

    public class TheraMon2Module : NinjectModule
    {
        public override void Load()
        {
            // With singleton scope, every request to this kernel for either service gets the same
            // instance.
            Bind<IDataTerminalService>().To<DataTerminalService>().InSingletonScope();
            Bind<ICommunicationService>().To<CommunicationService>().InSingletonScope();
        }
    }
}

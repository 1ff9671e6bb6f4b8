/*
 * Sets up logging and the ribbon when the plug-in loads, and shuts the logger down when it
 * unloads. Ribbon setup waits for AutoCAD's Idle event and repeats on each idle until an active
 * document exists. It then detaches itself and runs the startup hook for "faCADes". The assembly
 * resolver here is hooked and unhooked by the command code around each command run.
 */
using Autodesk.AutoCAD.Runtime;
using Brimeto.AuthAPI;
using Brimeto.Ribbon;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;

namespace faCADes.AutoCAD
{
    public class App : IExtensionApplication
    {
        public void Initialize()
        {
            // Logger
            NORRALINLoggerManager.SetupLogger("faCADes");

            // Ribbon
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle += new EventHandler(OnIdle);
        }

        public void Terminate()
        {
            NORRALINLoggerManager.Instance.Shutdown();
        }

        internal static Assembly ResolveAssembly(System.Object sender, ResolveEventArgs args)
        {
            return AssemblyResolver.ResolveBrimetoAssembly(args, loadSatellites: false);
        }

        /// <summary>
        /// Initialisation of elements that require a document to be loaded first
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            BrimetoCADRibbon.Initialise();

            var AboutPanel = BrimetoCADRibbon.GetOrCreatePanel(Brimeto.Ribbon.Resources.LocalisedTexts.AboutPanelTitle);
            var ModifyPanel = BrimetoCADRibbon.GetOrCreatePanel(Brimeto.Ribbon.Resources.LocalisedTexts.ModifyPanelTitle);
            BrimetoCADRibbon.GetOrCreateButton(AboutPanel, new AboutCDCCommandHandler(), null, null, true);
            BrimetoCADRibbon.GetOrCreateButton(ModifyPanel, new faCADesCommandHandler(), null, null, true);

            if (null != Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument)
            {
                // Removing a newly built delegate works because delegates compare equal by target
                // and method, so this detaches the one added in Initialize. Until this point, the
                // ribbon is initialised and the panels and buttons are requested again on every
                // idle event.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.Idle -= new EventHandler(OnIdle);
                BrimetoCADRibbon.StartupIfMatching("faCADes");
            }
        }
    }
}

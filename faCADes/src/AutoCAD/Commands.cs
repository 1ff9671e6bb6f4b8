/*
 * Runs the facades command, which opens the main window as a modal dialog over the active drawing,
 * bound to a data model cached per document. A cache entry and its close handler are created
 * together on first use and removed together when that document begins closing. StartCmd and
 * EndCmd bracket each command run: they attach and later detach the assembly resolver and the
 * exception reporters, and EndCmd restores the culture saved at the start. Exceptions go to the
 * reporter dialog. The ribbon's About button opens a localised documentation link.
 */
using Autodesk.AutoCAD.Runtime;
using Brimeto.AuthAPI.View;
using Brimeto.faCADes_lib;
using Brimeto.faCADes_lib.View;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Exception = System.Exception;

namespace faCADes.AutoCAD
{
    public class Commands
    {
        static readonly CultureInfo _Culture = CultureInfo.GetCultureInfo("es");
        /// <summary>
        /// StartCmd captures these culture values and EndCmd puts them back, so a culture change
        /// made while a command runs does not outlast it.
        /// </summary>
        private static CultureInfo prevCulture;
        private static CultureInfo prevUICulture;
        private static Dictionary<Autodesk.AutoCAD.ApplicationServices.Document, Brimeto.faCADes_lib.DataModel> _dataModels = new Dictionary<Autodesk.AutoCAD.ApplicationServices.Document, Brimeto.faCADes_lib.DataModel>();
        private static Dictionary<Autodesk.AutoCAD.ApplicationServices.Document, EventHandler> _handlers = new Dictionary<Autodesk.AutoCAD.ApplicationServices.Document, EventHandler>();

        /// <summary>
        /// Returns the document's DataModel, creating it with a CAD_GUI for that document on first
        /// request. The close handler is attached only in the creation branch, so repeated calls
        /// for the same document do not stack handlers.
        /// </summary>
        private static Brimeto.faCADes_lib.DataModel CachedDataModel(Autodesk.AutoCAD.ApplicationServices.Document acDoc)
        {
            if (!_dataModels.ContainsKey(acDoc))
            {
                var gui = new CAD_GUI(acDoc);
                _dataModels[acDoc] = new Brimeto.faCADes_lib.DataModel(gui);
                acDoc.CloseWillStart += acDocCloseWillStart(acDoc);
            }
            return _dataModels[acDoc];
        }

        private static EventHandler acDocCloseWillStart(Autodesk.AutoCAD.ApplicationServices.Document acDoc)
        {
            // The handler is stored before it can run so that the lambda can look itself up and
            // unsubscribe, since a lambda cannot name itself directly. Dropping both entries lets
            // a later request for the same document build a fresh model.
            _handlers[acDoc] = (o, e) =>
            {
                if (_handlers.TryGetValue(acDoc, out EventHandler h))
                {
                    try { acDoc.CloseWillStart -= h; }
                    catch { }
                }
                _dataModels.Remove(acDoc);
                _handlers.Remove(acDoc);
            };
            return _handlers[acDoc];
        }

        [CommandMethod("facades", "facades", "facades", CommandFlags.Modal)]
        public static void faCADesCommand()
        {
            StartCmd();
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                // The using block releases the lock when the dialog closes, whether normally or by
                // exception.
                using (acDoc.LockDocument())
                {
                    MainWindow view = new MainWindow();
                    view.DataContext = CachedDataModel(acDoc);
                    view.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex);
            }
            // Runs after both the normal and the caught path, so the hooks from StartCmd are
            // removed either way.
            EndCmd();
        }

        public static void AboutCDCCommand()
        {
            // UseShellExecute makes the system open the link with its default handler instead of
            // starting it as a program.
            var psi = new ProcessStartInfo(Brimeto.Ribbon.Resources.LocalisedTexts.AboutCDCDocsLink) { UseShellExecute = true };
            Process.Start(psi);
        }

        static void StartCmd()
        {
            AppDomain.CurrentDomain.AssemblyResolve += App.ResolveAssembly;
            prevCulture = CultureInfo.CurrentCulture;
            prevUICulture = CultureInfo.CurrentUICulture;
            System.Windows.Forms.Application.ThreadException += UnhandledThreadException;
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
        }

        static void EndCmd()
        {
            AppDomain.CurrentDomain.UnhandledException -= UnhandledException;
            System.Windows.Forms.Application.ThreadException -= UnhandledThreadException;
            AppDomain.CurrentDomain.AssemblyResolve -= App.ResolveAssembly;
            CultureInfo.CurrentCulture = prevCulture;
            CultureInfo.CurrentUICulture = prevUICulture;
        }

        static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ProcessException((Exception)e.ExceptionObject);
            EndCmd();
        }

        static void UnhandledThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            ProcessException(e.Exception);
            EndCmd();
        }

        static void UnhandledThreadException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ProcessException(e.Exception);
            EndCmd();
        }

        static void ProcessException(Exception ex)
        {
            ReporterDialog.ReportException(ex, null);
        }
    }

    /// <summary>The ribbon's About button; it lives here to share Commands.AboutCDCCommand.</summary>
    public class AboutCDCCommandHandler : System.Windows.Input.ICommand
    {
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => Commands.AboutCDCCommand();
    }
}

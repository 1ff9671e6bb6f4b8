/*
 * Copies the plotter configuration and paper description resources embedded in the running
 * assembly into the host's printer configuration and printer description folders, with file names
 * taken from the plot's device. Each resource is found by the first manifest name that contains
 * both "AutoCAD" and a fixed fragment, and is paired with its target path before copying. A target
 * directory is created when missing. If that creation fails, the result is set to false and that
 * file is skipped while the other is still attempted.
 */
using Autodesk.AutoCAD.ApplicationServices;

using System.Linq;
using System.Reflection;

namespace Brimeto.PlotManNG.PlotManNGCore
{
    public class ConfigurationHelper
    {
        /// <summary>
        /// The private constructor means the class is only used through its static method.
        /// </summary>
        private ConfigurationHelper() { }

        public static bool InstallResourceFiles(PlotProperties plot)
        {
            dynamic acPref = Autodesk.AutoCAD.ApplicationServices.Application.Preferences;
            var printerPath = acPref.Files.PrinterConfigPath;
            var printerDescPath = acPref.Files.PrinterDescPath;
            var my = Assembly.GetExecutingAssembly();
            const string hostApp = "AutoCAD";
            var pcLocalName = my.GetManifestResourceNames().FirstOrDefault(r => r.Contains(hostApp) && r.Contains("PlotMan.pc"));
            var pmpLocalName = my.GetManifestResourceNames().FirstOrDefault(r => r.Contains(hostApp) && r.Contains("PlotMan.pmp"));
            var pcFilePath = System.IO.Path.Combine(printerPath, plot.Device);
            // The description file reuses the device name with its extension swapped, so a device
            // of "PlotMan.pc3" yields "PlotMan.pmp" in the description folder.
            var pmpFilePath = System.IO.Path.Combine(printerDescPath, System.IO.Path.ChangeExtension(plot.Device, "pmp"));

            var fullSuccess = true;
            var pathsToResources = new[] {
              new System.Tuple<string, string>(pcFilePath, pcLocalName),
              new System.Tuple<string, string>(pmpFilePath, pmpLocalName)
            };

            foreach (var pathToResource in pathsToResources)
            {
                var filePath = pathToResource.Item1;
                var resourcePath = pathToResource.Item2;

                var dir = System.IO.Path.GetDirectoryName(filePath);

                if (!System.IO.Directory.Exists(dir))
                {
                    // Only a failed directory creation clears the flag; a directory that already
                    // exists goes straight to copying.
                    try { System.IO.Directory.CreateDirectory(dir); }
                    catch { fullSuccess = false; continue; }
                }

                // File.Create truncates any existing file, so an earlier copy is overwritten each
                // time.
                using (var fileStream = System.IO.File.Create(filePath))
                using (var resourceStream = my.GetManifestResourceStream(resourcePath))
                    resourceStream.CopyTo(fileStream);
            }
            return fullSuccess;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Brimeto.AuthAPI
{



    // This allows to resolve: "Brimeto.AuthAPI, Version=21.10.3.0" and satellite assemblies like "Brimeto.AuthAPI.resources, Version=21.10.3.0, Culture=de"
    public class AssemblyResolver
    {


        /// <summary>
        /// Prefixes are placed in front of the requested simple name in this order; the empty one
        /// comes first so an exact file name wins. Example: "AuthAPI" with "Brimeto." gives
        /// "Brimeto.AuthAPI.dll".
        /// </summary>
        static readonly string[] namespaces = { "", "Brimeto.", "RefMan.", "Brimeto.RefMan.", "AppRepo.", "Brimeto.AppRepo.", "BrimetoRibbon.", "MaterialDesignThemes.", "MaterialDesignThemes.Wpf." };

        static public Assembly? ResolveBrimetoAssembly(ResolveEventArgs args, bool loadSatellites = false)
        {
            // For each prefix, the caller of this method is searched first, then this assembly.
            var callingAssembly = Assembly.GetCallingAssembly();
            var executingAssembly = Assembly.GetExecutingAssembly();

            Assembly[] asms = new Assembly[] {
                callingAssembly,
                executingAssembly
            };

            // Only the simple name is used; the requested version and culture do not affect which
            // file is chosen.
            AssemblyName assemblyName = new AssemblyName(args.Name);
            Assembly? assembly = null;



            foreach (var ns in namespaces)
            {
                string filename = ns + assemblyName.Name + ".dll";

                foreach (var curAssemblyOrNull in asms)
                {
                    // Try directories with the current executing assembly first
                    if (curAssemblyOrNull != null)
                    {
                        string curRunningDir = curAssemblyOrNull.Location;
                        string? curDir = string.IsNullOrWhiteSpace(curRunningDir) ? null : Path.GetDirectoryName(curRunningDir);

                        // Try loading from the hard disk first
                        if (!string.IsNullOrWhiteSpace(curDir) && Directory.Exists(curDir))
                        {
                            // A file on disk wins over an embedded copy with the same name.
                            string fullPath = Path.Combine(curDir, filename);
                            if (File.Exists(fullPath))
                                assembly = Assembly.LoadFrom(fullPath);
                        }


                        // Try loading from the assembly internal resources
                        if (assembly == null)
                        {
                            byte[]? data = null;

                            var resourceNames = curAssemblyOrNull.GetManifestResourceNames();
                            // The resource name must equal the file name exactly, with no extra
                            // namespace prefix.
                            if (resourceNames.Contains(filename))
                            {
                                using (Stream stream = curAssemblyOrNull.GetManifestResourceStream(filename))
                                {
                                    data = new byte[stream.Length];
                                    stream.Read(data, 0, data.Length);
                                }
                            }

                            if (data != null)
                                assembly = Assembly.Load(data);
                        }
                    }

                    // Yeah, we found it
                    if (assembly != null)
                    {
                        // Load satellite asssemblies
                        if (loadSatellites)
                            LoadSatelliteAssemblies(assembly);

                        // The first match is returned; later prefixes and assemblies are not
                        // tried.
                        return assembly;
                    }


                }
            }

            // Returning null lets the runtime report the assembly as not found.
            return null;
        }


        /// <summary>
        /// Probes every culture except the invariant one, so a single call makes hundreds of
        /// lookups.
        /// </summary>
        public static IEnumerable<Assembly> LoadSatelliteAssemblies(Assembly assembly)
        {
            var loadedSatellites = new List<Assembly>();

            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures).Except(new[] { CultureInfo.InvariantCulture });
            foreach (var culture in cultures)
            {
                try
                {
                    var satelliteAssembly = assembly.GetSatelliteAssembly(culture);
                    if (satelliteAssembly != null)
                        loadedSatellites.Add(satelliteAssembly);
                }
                catch
                {
                    // Most likely, the assembly does not have a satellite assembly, so just continue
                }
            }
            return loadedSatellites;
        }
    }
}

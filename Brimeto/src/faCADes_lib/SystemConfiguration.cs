using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brimeto.AuthAPI;
using NLog;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Holds configuration for a faCADes client system.
    /// </summary>
    /// <remarks>
    /// SystemConfigurations are stored in configuration directories. 
    /// </remarks>
    public class SystemConfiguration
    {
        /// <summary>
        /// The logger is created on first use, so nothing is resolved while static fields such as
        /// GlobalResDir are being initialized.
        /// </summary>
        private static Lazy<NLog.Logger> _logger = new Lazy<NLog.Logger>(NORRALINLoggerManager.ClassLogger);
        public static NLog.Logger Logger { get => _logger.Value; }

        /// The name of the system subdirectory.
        public string Name { get; private set; }
        /// The AppConfig in which the system is located.
        public string AppConfig => System.IO.Path.GetFileName(AppConfigLocation);
        /// The location of the AppConfig in which the system is located.
        public string AppConfigLocation { get; private set; }
        public string SystemLocation { get; private set; }
        /// Client-specific global resource dir.
        public string ClientResDir => Path.Combine(AppConfigLocation, "res");
        /// Default culture (IETF language code).
        public static System.Globalization.CultureInfo DefaultCulture { get; private set; } = System.Globalization.CultureInfo.GetCultureInfo("en");
        /// Resource dir for global resources.
        public static string GlobalResDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"Brimeto", "Configs", DataModel.ProductUUID, "base", "res");

        /// Audorotation and UI configuration.
        public CADSettings CADSettings { get; set; } = new CADSettings();
        /// AutoCAD and general settings.
        public SystemVariables Variables { get; set; } = new SystemVariables();
        /// Available panel sizes.
        public List<Tuple<int, int>> Dimensions { get; private set; } = new List<Tuple<int, int>>();
        public GenericCompanySettings CompanySettings { get; private set; } = new GenericCompanySettings();
        /// Full name.
        public string FullName { get => string.Format("{0}/{1}", AppConfig, Name); }

        /// <summary>
        /// Reads all required information for a faCADes client system. 
        /// </summary>
        /// <remarks>
        /// It reads yaml directives and the tsv file with the dimensions.
        /// </remarks>
        /// <param name="systemDir">name and path of the system subdirectory. a valid system directory consists of one or mroe system yaml configuration files (company specific structures) and some other configuration files</param>
        /// <returns>instance of SystemConfiguration</returns>
        public static SystemConfiguration ReadSystemDirectory(string systemDir)
        {
            // The client name is taken two directory levels above the system directory, so the
            // expected layout is <AppConfig>/<folder>/<system>.
            Logger.Info("Reading System {ClientName}/{SystemName}", System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(systemDir))), System.IO.Path.GetFileName(systemDir));
            // The dimensions file is read before anything else, so a missing dimensions.tsv throws
            // here and no configuration is returned.
            var s = new SystemConfiguration() { Name = Path.GetFileName(systemDir), AppConfigLocation = Path.GetDirectoryName(Path.GetDirectoryName(systemDir)), SystemLocation = systemDir, Dimensions = ReadDimensionsFromTSVFile(Path.Combine(systemDir, "dimensions.tsv")) };
            // Variables are looked up only in the system directory; if none is found, the default
            // SystemVariables are kept.
            var p = s.GetResource("variables.yaml", true);
            if (!string.IsNullOrWhiteSpace(p))
            {
                Logger.Trace("Variables: Reading yaml for {System}", s?.FullName);
                s.Variables = SystemVariables.FromYAMLFile(p);
                Logger.Debug("Variables: Read yaml for {System}. {@Variables}", s?.FullName, s?.Variables);
            }
            // Without variables or without an AutoCAD section in them, the settings come from
            // cad_settings.yaml in any resource directory, and then from built-in defaults.
            if (s.Variables.AutoCAD == null)
            {
                var p2 = s.GetResource("cad_settings.yaml");
                if (string.IsNullOrWhiteSpace(p2))
                {
                    s.Variables.AutoCAD = new CADSettings();
                    Logger.Debug("CADSettings: Using default for {System}.  {@VariablesAutoCAD}", s?.FullName, s?.Variables?.AutoCAD);
                }
                else
                {
                    s.Variables.AutoCAD = CADSettings.FromYAMLFile(p2);
                    Logger.Debug("CADSettings: Read from yaml for {System}. {@VariablesAutoCAD}", s?.FullName, s?.Variables?.AutoCAD);
                }
            }
            // After this, CADSettings and Variables.AutoCAD point to the same object, so a
            // change made through either one is seen by both.
            s.CADSettings = s.Variables.AutoCAD;
            // Company settings are resolved after the variables, because the candidate class names
            // include General.FacadeStrategy.
            var t = GetCompanySettings(s);
            Logger.Debug("Got CompanySettings {CompanySettings} for {System}", t?.FullName, s?.FullName);
            // The resolved type needs a public parameterless constructor; otherwise Activator
            // throws.
            s.CompanySettings = (GenericCompanySettings)Activator.CreateInstance(t);
            return s;
        }

        /// <summary>
        /// Reads available panel dimensions from tsv file.
        /// </summary>
        /// <param name="tsvPath">path (and filename) of dimensions file (usually system/dimensions.tsv)</param>
        /// <returns>Returns tuples of  available panel dimensions from tsv file (x and y).</returns>
        internal static List<Tuple<int, int>> ReadDimensionsFromTSVFile(string tsvPath) { using var reader = File.OpenText(tsvPath); return ReadDimensionsFromTSV(reader); }

        /// <summary>
        /// Reads available panel dimensions from tsv file/stream.
        /// </summary>
        /// <param name="sr">filestream instance with an open dimensions file (usually system/dimensions.tsv)</param>
        /// <returns>Returns tuples of  available panel dimensions from stream (x and y).</returns>
        internal static List<Tuple<int, int>> ReadDimensionsFromTSV(TextReader sr)
        {
            // Each pair is kept once, in order of first appearance; for example "600\t300"
            // appearing twice yields one entry (600, 300).
            var l = new List<Tuple<int, int>>();
            string t;
            do
            {
                t = sr.ReadLine();
                // The null that marks end of stream also passes this check, so continue jumps to
                // the loop condition and ends the loop.
                if (string.IsNullOrWhiteSpace(t) || t.StartsWith(";") || t.StartsWith("#")) continue;
                // RemoveEmptyEntries lets repeated tabs count as one separator; a line must give
                // exactly two fields.
                var p = t.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (p.Count() != 2) continue;
                int x, y;
                // Non-numeric values and zero or negative values are skipped without an error.
                if (int.TryParse(p[0], out x) && int.TryParse(p[1], out y) && x > 0 && y > 0)
                {
                    var d = new Tuple<int, int>(x, y);
                    if (!l.Contains(d)) l.Add(d);
                }
            } while (t != null);
            return l;
        }

        /// <summary>
        /// Creates facade instances for the polygons read by DataModel.
        /// </summary>
        /// <param name="polygons">Polygons around building contours, includes (read from CAD drawing)</param>
        /// <returns>List of facades</returns>
        public List<AbstractFacade> GetFacades(IList<Polygon> polygons)
        {
            // create facades for polygons of resp. layer
            var facades = new List<AbstractFacade>();
            // Only polygons on the configured facade layer become facades, and the match on the
            // layer name is exact and case-sensitive.
            foreach (var polygon in polygons.Where(poly => poly.LayerName == Variables.AutoCAD.Facade.Name))
            {
                AbstractFacade facade = null;
                // The facade type is resolved again for each polygon, so every facade in one call
                // gets the same type.
                var facadeT = GetCompanyFacade(this)
                ;
                // Every facade instance gets its own copy of the shared contour reference; only
                // Contour and Holes are set here.
                facade = (AbstractFacade)Activator.CreateInstance(facadeT);
                facade.Contour = polygon;
                facades.Add(facade);
            }

            // Put holes in their facades
            foreach (var holePolygon in polygons.Where(poly => poly.LayerName == Variables.AutoCAD.FacadeHoles.Name))
            {
                // A hole polygon is added to every facade it intersects, so one hole can belong to
                // several facades, and a hole that touches none is dropped.
                foreach (var facade in facades)
                {
                    if (facade.Contour.IntersectsWith(holePolygon))
                    {
                        facade.Holes.Add(holePolygon);
                    }
                }
            }
            return facades;
        }

        /// <summary>
        /// Gets requested resource from any of the faCADes system directories.
        /// </summary>
        /// <param name="resName">Name of the resource.</param>
        /// <param name="systemSpecific">if set, restricts search to directory for this specific system</param>
        /// <param name="culture">culture preference to associated culture concept.</param>
        /// <returns>Returns string containing resource (e.g. full filname). Null if it cannot be found. </returns>
        public string GetResource(string resName, bool systemSpecific = false, System.Globalization.CultureInfo culture = null)
        {
            return GetResource(resName, systemSpecific, culture, this);
        }

        /// <summary>
        /// Gets requested resource from any of the faCADes system directories.
        /// </summary>
        /// <param name="resName">Name of the resource.</param>
        /// <param name="systemSpecific">if set, restricts search to directory for this specific system</param>
        /// <param name="culture">culture preference to associated culture concept.</param>
        /// <param name="systemConfiguration">SystemConfiguration to search. null to only search for globalished resources</param>
        /// <returns>Returns string containing resource (e.g. full filname). Null if it cannot be found. </returns>
        public static string GetResource(string resName, bool systemSpecific, System.Globalization.CultureInfo culture, SystemConfiguration systemConfiguration)
        {
            // A null culture means the default culture (en); the default-language file is always
            // tried as the second candidate.
            if (culture == null) culture = SystemConfiguration.DefaultCulture;
            var resNameWithoutExt = Path.GetFileNameWithoutExtension(resName);
            var resExt = Path.GetExtension(resName);
            // File names are tried in this order: requested culture, default culture, then the
            // bare name. For example, for "variables.yaml" with culture de: variables.de.yaml,
            // variables.en.yaml, variables.yaml.
            var fileNameCandidates = new List<string>()
            {
                string.Format("{0}.{1}{2}", resNameWithoutExt, culture.TwoLetterISOLanguageName, resExt),
                string.Format("{0}.{1}{2}", resNameWithoutExt, SystemConfiguration.DefaultCulture.TwoLetterISOLanguageName, resExt),
                resName
            };
            var candidateDirs = new List<string>();
            // A system-specific search with no configuration has no directories to search and
            // always returns null.
            if (systemSpecific)
            {
                if (systemConfiguration != null) candidateDirs.Add(systemConfiguration.SystemLocation);
            }
            else
            {
                if (systemConfiguration != null)
                {
                    candidateDirs.Add(systemConfiguration.SystemLocation);
                    candidateDirs.Add(systemConfiguration.ClientResDir);
                }
                candidateDirs.Add(SystemConfiguration.GlobalResDir);
            }

            // Directory order wins over culture: a bare-name file in the system directory is
            // chosen before a localized file in the client or global directory.
            foreach (var dir in candidateDirs)
            {
                foreach (var fName in fileNameCandidates)
                {
                    var cand = Path.Combine(dir, fName);
                    if (File.Exists(cand))
                    {
                        // Only the log text is shortened relative to the parent of the AppConfig
                        // directory; the returned path stays absolute.
                        var debugCand = systemConfiguration == null ? cand : cand.Replace(Path.GetDirectoryName(systemConfiguration.AppConfigLocation), "");
                        Logger.Trace("Found res {ResName} for {SystemConfiguration} ({SystemSpecific}, {Culture}): {FoundPath}", resName, systemConfiguration?.FullName, systemSpecific, culture.TwoLetterISOLanguageName, debugCand);
                        return cand;
                    }
                }
            }
            Logger.Trace("Could not find res {ResName} for {SystemConfiguration} ({SystemSpecific}, {Culture})", resName, systemConfiguration?.FullName, systemSpecific, culture.TwoLetterISOLanguageName);
            return null;
        }

        /// <summary>
        /// Returns the type of CompanySettings to use.
        /// </summary>
        /// <returns>Returns the type of CompanySettings to use.</returns>
        internal static Type GetCompanySettings(SystemConfiguration systemConfiguration)
        {
            return GetCompanyClass(systemConfiguration, typeof(GenericCompanySettings), "CompanySettings");
        }

        /// <summary>
        /// Returns the type of Facade to use.
        /// </summary>
        /// <returns>Returns the type of Facade to use.</returns>
        internal static Type GetCompanyFacade(SystemConfiguration systemConfiguration)
        {
            return GetCompanyClass(systemConfiguration, typeof(AbstractFacade), "Facade", typeof(GenericStandardFacade));
        }

        /// <summary>
        /// Returns the client-specific type derived from parentType.
        /// </summary>
        /// <param name="parentType">Parent class of the requested type. this is necessary to find matching callables</param>
        /// <param name="classSuffix">CompanySettings or Facade (see ICompanySettings and IFacade). Naming conventions of child classes prior to version 25 usually ended with "CompanySettings" and "Facade", so these where used as defaults</param>
        /// <param name="systemConfiguration">For finding client specific classes.</param>
        /// <param name="defaultType">The class to use when no callable can be found for the client. If null, parentType will be used.</param>
        /// <returns>Returns the matching type.</returns>
        internal static Type GetCompanyClass(SystemConfiguration systemConfiguration, Type parentType, string classSuffix, Type defaultType = null)
        {
            // Only concrete types from this assembly that can be assigned to parentType are
            // considered.
            var cachedTypes = GetAllTypeCandidates(parentType).ToArray();
            Type companyType = null;
            var candidateNames = new List<string>();
            // Candidates go from most to least specific: AppConfig+strategy+system,
            // AppConfig+system, AppConfig+strategy, AppConfig, then the Generic forms.
            if (systemConfiguration.AppConfig != null)
            {
                candidateNames.AddRange(new[] {
                $"{systemConfiguration.AppConfig}{systemConfiguration.Variables.General.FacadeStrategy}{systemConfiguration.Name}{classSuffix}",
                $"{systemConfiguration.AppConfig}{systemConfiguration.Name}{classSuffix}",
                $"{systemConfiguration.AppConfig}{systemConfiguration.Variables.General.FacadeStrategy}{classSuffix}",
                $"{systemConfiguration.AppConfig}{classSuffix}",
                });
            }
            candidateNames.AddRange(new[]{
                $"Generic{systemConfiguration.Variables.General.FacadeStrategy}{classSuffix}",
                $"Generic{classSuffix}",
            });
            // Dashes and spaces in folder or strategy names become underscores so that the names
            // can match C# identifiers.
            foreach (var candidateName in candidateNames.Select((string cn) => cn.Replace("-", "_").Replace(" ", "_")))
            {
                // The match is on the end of the full type name after a dot, so namespaces are
                // ignored; if two namespaces hold the same name, the first one in assembly order
                // wins.
                companyType = cachedTypes.Where(t => t.FullName.EndsWith("." + candidateName)).FirstOrDefault();
                if (companyType != null)
                {
                    break;
                }
            }
            if (companyType == null)
            {
                // When no candidate matches, defaultType is used, or parentType if no default was
                // given. That fallback can be abstract, and Activator would then throw.
                if (defaultType == null) defaultType = parentType;
                companyType = defaultType;
            }

            return companyType;
        }

        /// <summary>
        /// Returns all types in the faCADes assembly that directly or indirectly inherit from the specified interface or baseclass.
        /// </summary>
        /// <returns>List of Types</returns>
        internal static IEnumerable<Type> GetAllTypeCandidates(Type parentType)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            return GetTypes(executingAssembly).Where(t => t != null && !t.IsAbstract && parentType.IsAssignableFrom(t));
        }

        internal static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            Type[] t;
            try
            {
                t = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // On a partial load failure, the types that did load are still used; the null
                // entries for failed types are filtered out by the caller.
                t = ex.Types;
            }

            return t;
        }
    }
}

/*
 * Wires the façade model to its GUI, its licence lease and the available system configurations,
 * and hosts the command handlers. The constructor creates one relay command per user action and a
 * lease manager. It loads the local configurations through UpdateSystems, which rebuilds the
 * shared AvailableConfigurations list and picks the current system. A lease-state change triggers
 * SyncConfigs, which downloads configurations under a process-wide semaphore and a named system
 * mutex and feeds them back through UpdateSystems. The handlers read Facades, Calculation and
 * SystemConfiguration, drive the GUI to draw or export, and report issues through
 * NotificationQueue. ClosingOperation fires once an action completes or its final notification is
 * dismissed.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using Brimeto.AuthAPI.View;
using System.Reflection;
using NLog.LayoutRenderers;
using Brimeto.AuthAPI;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.faCADes_lib.View;
using System.Threading.Tasks;
using Brimeto.faCADes_lib;
using System.Globalization;
using MaterialDesignThemes.Wpf;
using System.Diagnostics;
using System.IO;
using static Brimeto.faCADes_lib.DummyGUI;

namespace Brimeto.faCADes_lib
{
    public partial class DataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when an operation has finished or when the user dismisses its closing
        /// notification.
        /// </summary>
        public delegate void ClosingOperationEventHandler(object sender, EventArgs e);
        public event ClosingOperationEventHandler ClosingOperation;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Central notification helper; the setters in both partial files call it with nameof so
        /// bindings get matching names.
        /// </summary>
        protected void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public static NLog.Logger Logger => _logger.Value;
        private static Lazy<NLog.Logger> _logger = new Lazy<NLog.Logger>(NORRALINLoggerManager.ClassLogger);
        /// <summary>
        /// Named system-wide mutex built from ProductUUID, so every process using the same name
        /// takes turns at config syncing.
        /// </summary>
        private static readonly System.Threading.Mutex ConfigsLock = new System.Threading.Mutex(false, "NORRALINApp_" + ProductUUID);
        /// <summary>
        /// Static gate that admits one SyncConfigs at a time across all DataModel instances in this
        /// process.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim ConfigsSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Outcome of the last successful sync: true plus the client it was done for; null before
        /// any sync and after a failure, so the next lease change retries.
        /// </summary>
        private static System.Tuple<bool, string> ConfigsSynchronised = null;

        /// <summary>
        /// Both shorter constructors start without a configuration; the default one uses a
        /// DummyGUI.
        /// </summary>
        public DataModel() : this(null, new DummyGUI()) { }

        public DataModel(DummyGUI gui) : this(null, gui) { }

        public DataModel(SystemConfiguration systemConfiguration, DummyGUI gui)
        {
            // Adopts the culture of the current input language, which also sets the thread's UI
            // culture through the Culture setter.
            Culture = InputLanguageManager.Current.CurrentInputLanguage;
            Logger.Debug("Created DataModel [{Culture}] [{GUI}] [{SystemConfiguration}]",
                Culture.TwoLetterISOLanguageName,
                gui.GetType().FullName,
                systemConfiguration?.FullName);
            // GUI is assigned before SystemConfiguration, because the configuration setter reads
            // from the GUI when a configuration is given.
            GUI = gui;
            // May be null; UpdateSystems at the end of the constructor can replace it with an
            // available system.
            SystemConfiguration = systemConfiguration;
            ListingReport = new ListingReport(this);
            OpenConfiguration = new SimpleRelayCommand(DoOpenConfiguration);
            CreateLayers = new SimpleRelayCommand(DoCreateLayers);
            ImportPieces = new SimpleRelayCommand(DoImportPieces);
            SelectFacades = new SimpleRelayCommand(DoSelectFacades);
            ExportFacades = new SimpleRelayCommand(o => ListingReport.GenerateFacadeListing());
            DrawDefinitionLines = new SimpleRelayCommand(DoDefinitionLines);
            PerformCalculation = new SimpleRelayCommand(DoPerformCalculation);
            DrawPieces = new SimpleRelayCommand(DoDrawPieces);
            DrawStructure = new SimpleRelayCommand(DoDrawStructure);
            GenerateCeramicDrafts = new SimpleRelayCommand(o => DoGenerateDrafts(o, false));
            GenerateStructureDrafts = new SimpleRelayCommand(o => DoGenerateDrafts(o, true));
            GenerateCeramicListing = new SimpleRelayCommand(o =>
            {
                Calculation.SetPieces(Facades.SelectMany(facade => facade.Pieces));
                ListingReport.GenerateCeramicListing();
            });
            GenerateStructureListing = new SimpleRelayCommand(o => ListingReport.GenerateSubstructureListing());
            GenerateProfileDetails = new SimpleRelayCommand(o => DoGenerateProfileDetails());
            GenerateReport = new SimpleRelayCommand(o => DoGenerateReport(o));
            PreviewFacade = new SimpleRelayCommand(DoPreviewFacade);
            AddWindZone = new SimpleRelayCommand(DoAddWindZone);
            RemoveWindZone = new SimpleRelayCommand(DoRemoveWindZone);
            // The calling assembly's version is reported to the lease manager as
            // major.minor.build.
            Version version = Assembly.GetCallingAssembly().GetName().Version;
            AppInfo = Brimeto.AuthAPI.UserStatus.Status.LeaseManagerFromData("faCADes", ProductUUID,
                    $"{version.Major}.{version.Minor}.{version.Build}",
                    @"{""e"":""AQAB"", ""kid"":""product_00000000-0000-0000-0000-000000000000"", ""kty"":""RSA"", ""n"":""PUBLIC_KEY_MODULUS_PLACEHOLDER""}",
                    true);
            Logger.Debug("Setting AvailableSystems to LocalConfigs");
            // Locally stored configurations are loaded without forcing a reread; downloaded ones
            // arrive later through SyncConfigs after the lease state changes.
            UpdateSystems(AppInfo.Application.ReadLocalConfigs(), false);
            AppInfo.PropertyChanged += AppInfo_PropertyChanged;
        }

        internal static string ProductUUID => "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// Reads the thread's current culture; setting it changes both CurrentCulture and
        /// CurrentUICulture.
        /// </summary>
        public CultureInfo Culture { get => CultureInfo.CurrentCulture; set {
                if (Equals(Culture, value)) return; CultureInfo.CurrentCulture = value; CultureInfo.CurrentUICulture = value; NotifyOfPropertyChange(nameof (Culture));
            } }

        public bool CanProcess
        {
            get => _canProcess;
            private set
            {
                if (_canProcess == value) return;
                _canProcess = value;
                NotifyOfPropertyChange(nameof(CanProcess));
            }
        }

        private bool _canProcess = false;

        private void AppInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AppInfo.LeaseState))
            {
                // CanProcess mirrors whether the lease may be used, and each lease-state change
                // also attempts a config sync.
                CanProcess = AppInfo.LeaseState.MayUse;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanProcess)));
                // Not awaited, so the sync continues in the background after this handler returns.
                SyncConfigs();
            }
        }

        /// <summary>
        /// Runs at most once at a time within the process (semaphore) and across processes (named
        /// mutex). Each path out of the first try must release the semaphore (and, once taken, the
        /// mutex) by hand, because the finally block only covers the sync itself.
        /// </summary>
        private async Task SyncConfigs()
        {
            await ConfigsSemaphore.WaitAsync();
            try
            {
                Logger.Debug("Getting Lock for Config Syncing");
                // Waits up to one second for the cross-process mutex and gives up the sync if
                // another process still holds it.
                if (!ConfigsLock.WaitOne(1000))
                {
                    Logger.Debug("Could not get Lock. Abandoning Config Syncing");
                    ConfigsSemaphore.Release();
                    return;
                }
            }
            catch (System.Threading.AbandonedMutexException) { }
            // A sync that already succeeded for the same client is skipped.
            if (ConfigsSynchronised != null && ConfigsSynchronised.Item1 && ConfigsSynchronised.Item2 == AppInfo.Client)
            {
                ConfigsLock.ReleaseMutex();
                ConfigsSemaphore.Release();
                return;
            }
            try
            {
                // Downloaded configurations replace the cached ones, because force_update is true
                // here.
                Dictionary<string, string> configs = await AppInfo.Application.SyncConfigs();
                UpdateSystems(configs, true);
                ConfigsSynchronised = new System.Tuple<bool, string>(true, AppInfo.Client);
            }
            catch (Exception ex)
            {
                // Clearing the result lets the next lease change try again.
                ConfigsSynchronised = null;
                Logger.Error(ex, "Issue with Config Syncing");
            }
            finally
            {
                ConfigsLock.ReleaseMutex();
                ConfigsSemaphore.Release();
            }
        }

        // Make sure an actual systemconfiguration instance will always be available
        private void UpdateSystems(Dictionary<string, string> configs, bool force_update = false)
        {
            // Locks the shared collection so two models cannot interleave their rebuilds.
            lock (AvailableConfigurations)
            {
                SystemConfiguration oldconfig = SystemConfiguration;
                // Custom configuration folders come before downloaded ones, so a custom system
                // claims its name first and the remote copy with the same name is skipped below.
                Dictionary<string, string> customdirs = AppDataLocation(AppInfo.Application.ReadLocalCustomConfigs().Select(configName => AppInfo.Application.SpecificAppCustomConfigFolder(configName)));
                Dictionary<string, string> downloaddirs = AppDataLocation(configs.Keys.Select(configName => AppInfo.Application.SpecificAppConfigFolder(configName)));
                List<SystemConfiguration> sl = new List<SystemConfiguration>();
                HashSet<string> systemNames = new HashSet<string>();
                foreach (KeyValuePair<string, string> item in customdirs.Concat(downloaddirs))
                {
                    string systemDir = item.Value;
                    string systemName = item.Key;
                    if (!Directory.Exists(systemDir)) continue;
                    try
                    {
                        if (systemNames.Contains(systemName))
                        {
                            Logger.Debug("Custom system for {SystemConfiguration} detected. Skipping remote configuration.", systemName);
                            continue;
                        }
                        // Systems are read from disk once per directory and then served from the
                        // static cache unless an update is forced.
                        if (force_update || !CachedConfigurations.ContainsKey(systemDir))
                        {
                            CachedConfigurations[systemDir] = SystemConfiguration.ReadSystemDirectory(systemDir);
                            // Keeps the selection pointing at the freshly read instance of the
                            // same system, so the later Contains check still finds it.
                            if (oldconfig?.FullName == systemName) oldconfig = CachedConfigurations[systemDir];
                        }
                        systemNames.Add(systemName);
                        sl.Add(CachedConfigurations[systemDir]);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Could not read system: " + systemDir);
                        continue;
                    }
                }
                // Systems whose AppConfig is "base" sort first and the rest sort by FullName, as
                // do two "base" entries among themselves.
                sl.Sort((l, r) =>
                {
                    if (l.AppConfig == "base" && r.AppConfig != "base") return -1;
                    if (r.AppConfig == "base" && l.AppConfig != "base") return 1;
                    return l.FullName.CompareTo(r.FullName);
                });
                // New entries are appended before the old ones are removed from the front, so the
                // list never becomes empty in between. With 3 old and 4 new entries it holds 7
                // items, then the first 3 are removed.
                int existingCount = AvailableConfigurations.Count();
                foreach (SystemConfiguration sc in sl)
                    AvailableConfigurations.Add(sc);
                for (int i = 0; i < existingCount; i++)
                    AvailableConfigurations.RemoveAt(0);
                // If the previous system is gone, the first non-base system is chosen, or the
                // first system when all are base.
                if (AvailableConfigurations.Count > 0 && (oldconfig == null || !AvailableConfigurations.Contains(oldconfig)))
                {
                    List<SystemConfiguration> props = AvailableConfigurations.Where(s => s.AppConfig != "base").ToList();
                    oldconfig = props.Count > 0 ? props.First() : AvailableConfigurations.First();
                }
                // Assigning an equal configuration is a no-op in the setter, so an unchanged
                // selection triggers no reload.
                SystemConfiguration = oldconfig;
            }
        }

        public LeaseManager AppInfo
        {
            get => _appInfo;
            private set
            {
                if (Equals(_appInfo, value)) return;
                _appInfo = value;
                NotifyOfPropertyChange(nameof(AppInfo));
            }
        }

        private LeaseManager _appInfo;

        private ListingReport ListingReport
        {
            get => _listingReport;
            set
            {
                if (Equals(_listingReport, value)) return;
                _listingReport = value;
                NotifyOfPropertyChange(nameof(ListingReport));
            }
        }

        private ListingReport _listingReport;

        /// <summary>
        /// Maps each immediate subfolder of &lt;configDir&gt;/Systems to a key made of the
        /// configDir's folder name and the subfolder name. For example ...\ConfigA\Systems\SystemB
        /// gets the key "ConfigA/SystemB". ToDictionary throws if two folders produce the same key.
        /// </summary>
        internal static Dictionary<string, string> AppDataLocation(IEnumerable<string> configDirs) => configDirs.Where(configDir => Directory.Exists(Path.Combine(configDir, "Systems"))).SelectMany(configDir => Directory.GetDirectories(Path.Combine(configDir, "Systems"), "*", SearchOption.TopDirectoryOnly)).ToDictionary(d => Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(d))) + "/" + Path.GetFileName(d));

        public DummyGUI GUI
        {
            get => _gui;
            private set
            {
                if (Equals(_gui, value)) return;
                _gui = value;
                NotifyOfPropertyChange(nameof(GUI));
            }
        }

        private DummyGUI _gui;

        /// <summary>
        /// Static, so every DataModel shares one list of systems.
        /// </summary>
        public static ObservableCollection<SystemConfiguration> AvailableConfigurations { get; private set; } = new ObservableCollection<SystemConfiguration>();

        /// <summary>
        /// Keyed by system directory path rather than system name.
        /// </summary>
        private static Dictionary<string, SystemConfiguration> CachedConfigurations { get; set; } = new Dictionary<string, SystemConfiguration>();

        public DraftingSettings DraftingSettings
        {
            get => _draftingSettings;
            private set
            {
                if (Equals(_draftingSettings, value)) return;
                _draftingSettings = value;
                NotifyOfPropertyChange(nameof(DraftingSettings));
            }
        }

        /// <summary>
        /// Project, client, drafter, location and date values used by DoGenerateReport.
        /// </summary>
        private DraftingSettings _draftingSettings = new DraftingSettings();

        public ICommand OpenConfiguration
        {
            get => _openConfiguration;
            private set
            {
                if (Equals(_openConfiguration, value)) return;
                _openConfiguration = value;
                NotifyOfPropertyChange(nameof(OpenConfiguration));
            }
        }

        private ICommand _openConfiguration;

        public ICommand CreateLayers
        {
            get => _createLayers;
            private set
            {
                if (Equals(_createLayers, value)) return;
                _createLayers = value;
                NotifyOfPropertyChange(nameof(CreateLayers));
            }
        }

        private ICommand _createLayers;

        public ICommand ImportPieces
        {
            get => _importPieces;
            private set
            {
                if (Equals(_importPieces, value)) return;
                _importPieces = value;
                NotifyOfPropertyChange(nameof(ImportPieces));
            }
        }

        private ICommand _importPieces;

        public ICommand SelectFacades
        {
            get => _selectFacades;
            private set
            {
                if (Equals(_selectFacades, value)) return;
                _selectFacades = value;
                NotifyOfPropertyChange(nameof(SelectFacades));
            }
        }

        private ICommand _selectFacades;

        public ICommand ExportFacades
        {
            get => _exportFacades;
            private set
            {
                if (Equals(_exportFacades, value)) return;
                _exportFacades = value;
                NotifyOfPropertyChange(nameof(ExportFacades));
            }
        }

        private ICommand _exportFacades;

        public ICommand DrawDefinitionLines
        {
            get => _drawDefinitionLines;
            private set
            {
                if (Equals(_drawDefinitionLines, value)) return;
                _drawDefinitionLines = value;
                NotifyOfPropertyChange(nameof(DrawDefinitionLines));
            }
        }

        private ICommand _drawDefinitionLines;

        public ICommand PerformCalculation
        {
            get => _performCalculation;
            private set
            {
                if (Equals(_performCalculation, value)) return;
                _performCalculation = value;
                NotifyOfPropertyChange(nameof(PerformCalculation));
            }
        }

        private ICommand _performCalculation;

        public ICommand DrawPieces
        {
            get => _drawPieces;
            private set
            {
                if (Equals(_drawPieces, value)) return;
                _drawPieces = value;
                NotifyOfPropertyChange(nameof(DrawPieces));
            }
        }

        private ICommand _drawPieces;

        public ICommand DrawStructure
        {
            get => _drawStructure;
            private set
            {
                if (Equals(_drawStructure, value)) return;
                _drawStructure = value;
                NotifyOfPropertyChange(nameof(DrawStructure));
            }
        }

        private ICommand _drawStructure;

        public ICommand PreviewFacade
        {
            get => _previewFacade;
            private set
            {
                if (Equals(_previewFacade, value)) return;
                _previewFacade = value;
                NotifyOfPropertyChange(nameof(PreviewFacade));
            }
        }

        private ICommand _previewFacade;

        public ICommand GenerateCeramicDrafts
        {
            get => _generateCeramicDrafts;
            private set
            {
                if (Equals(_generateCeramicDrafts, value)) return;
                _generateCeramicDrafts = value;
                NotifyOfPropertyChange(nameof(GenerateCeramicDrafts));
            }
        }

        private ICommand _generateCeramicDrafts;

        public ICommand GenerateStructureDrafts
        {
            get => _generateStructureDrafts;
            private set
            {
                if (Equals(_generateStructureDrafts, value)) return;
                _generateStructureDrafts = value;
                NotifyOfPropertyChange(nameof(GenerateStructureDrafts));
            }
        }

        private ICommand _generateStructureDrafts;

        public ICommand GenerateCeramicListing
        {
            get => _generateCeramicListing;
            private set
            {
                if (Equals(_generateCeramicListing, value)) return;
                _generateCeramicListing = value;
                NotifyOfPropertyChange(nameof(GenerateCeramicListing));
            }
        }

        private ICommand _generateCeramicListing;

        public ICommand GenerateStructureListing
        {
            get => _generateStructureListing;
            private set
            {
                if (Equals(_generateStructureListing, value)) return;
                _generateStructureListing = value;
                NotifyOfPropertyChange(nameof(GenerateStructureListing));
            }
        }

        private ICommand _generateStructureListing;

        public ICommand GenerateProfileDetails
        {
            get => _generateProfileDetails;
            private set
            {
                if (Equals(_generateProfileDetails, value)) return;
                _generateProfileDetails = value;
                NotifyOfPropertyChange(nameof(GenerateProfileDetails));
            }
        }

        private ICommand _generateProfileDetails;

        public ICommand GenerateReport
        {
            get => _generateReport;
            private set
            {
                if (Equals(_generateReport, value)) return;
                _generateReport = value;
                NotifyOfPropertyChange(nameof(GenerateReport));
            }
        }

        private ICommand _generateReport;

        public ICommand AddWindZone
        {
            get => _addWindZone;
            private set
            {
                if (Equals(_addWindZone, value)) return;
                _addWindZone = value;
                NotifyOfPropertyChange(nameof(AddWindZone));
            }
        }

        private ICommand _addWindZone;

        public ICommand RemoveWindZone
        {
            get => _removeWindZone;
            private set
            {
                if (Equals(_removeWindZone, value)) return;
                _removeWindZone = value;
                NotifyOfPropertyChange(nameof(RemoveWindZone));
            }
        }

        private ICommand _removeWindZone;

        private void DoCreateLayers(object o)
        {
            // Like most handlers, it does nothing without a configuration.
            if (SystemConfiguration != null)
            {
                GUI.InitialSetup(this);
                NotificationQueue.Enqueue(Texts.CreatedLayers, Texts.Close, () => ClosingOperation?.Invoke(this, new EventArgs()));
            }
        }

        private void DoImportPieces(object o)
        {
            if (SystemConfiguration != null)
            {
                // The nominal-size flag of StandardPiece decides whether the selected polygons are
                // treated as pieces drawn with their joints.
                bool drawnJoints = Calculation.StandardPiece.NominalSize;
                List<Polygon> polygons = GUI.SelectPieces(SystemConfiguration).ToList();
                GUI.PrepareData(this);
                Facades.Clear();
                Colours.Clear();
                // With joints, each polygon is grown by half the horizontal and half the vertical
                // joint before the union, so neighbours one joint apart merge. With a 10 mm
                // horizontal joint, two pieces 10 mm apart each grow 5 mm and touch.
                ClipperLib.Clipper clipper = new ClipperLib.Clipper();
                clipper.AddPaths(polygons.SelectMany(p =>
                {
                    if (drawnJoints)
                        return Polygon.OffsetClipper(p.ToScaledClipper(),
                            Calculation.StandardPiece.JointHorizontal / 2.0 * Polygon.ClipperScalingFactor,
                            Calculation.StandardPiece.JointVertical / 2.0 * Polygon.ClipperScalingFactor);
                    else return new List<List<ClipperLib.IntPoint>>() { p.ToScaledClipper() };
                }).ToList(), ClipperLib.PolyType.ptSubject, true);
                List<List<ClipperLib.IntPoint>> solution = new List<List<ClipperLib.IntPoint>>();
                clipper.Execute(ClipperLib.ClipType.ctUnion, solution);
                // Clipper's orientation separates the union result into outer contours (true) and
                // holes (false).
                var partSolutions = solution.Select(p => new Tuple<bool, Polygon>(ClipperLib.Clipper.Orientation(p), new Polygon(p)));

                var outerFacades = partSolutions.Where(i => i.Item1).Select(i => i.Item2).ToList();
                var holeFacades = partSolutions.Where(i => !i.Item1).Select(i => i.Item2).ToList();

                GUI.DrawFacades(this, outerFacades, holeFacades);

                // Pieces copy StandardPiece; with joints the polygon is stored as PieceClipShape,
                // otherwise as ClipShape.
                List<Piece> pieces = polygons.Select(p =>
                {
                    Piece piece = new Piece(Calculation.StandardPiece);
                    if (drawnJoints)
                    {
                        piece.PieceClipShape = p;
                    }
                    else
                    {
                        piece.ClipShape = p;
                    }
                    return piece;
                }
                ).ToList();
                Calculation.SetPieces(pieces);

                GUI.DrawPieces(this, pieces);

                ClosingOperation?.Invoke(this, new EventArgs());
            }
        }

        private void DoOpenConfiguration(object o)
        {
            if (SystemConfiguration != null)
            {
                // Opens the configuration's folder or file with the shell's default handler.
                var pi = new ProcessStartInfo(SystemConfiguration.SystemLocation)
                {
                    UseShellExecute = true,
                };
                Process.Start(pi);
            }
        }

        private void DoAddWindZone(object o)
        {
            // New wind floors are inserted at the front of the list.
            SystemConfiguration.Variables.General.WindStressFloors.Insert(0, new SystemVariables.WindStressFloor());
        }

        private void DoRemoveWindZone(object o)
        {
            // The first floor is removed only while more than one remains, so the list is never
            // emptied.
            if (SystemConfiguration.Variables.General.WindStressFloors.Count > 1)
                SystemConfiguration.Variables.General.WindStressFloors.RemoveAt(0);
        }

        private void DoGenerateReport(object o)
        {
            string templatePath = GetResource("report.dotx");
            string docxPath = GUI.GetReportFilePath("docx");
            // The template is copied into a memory stream, so the package can be edited and
            // retyped without writing to the template file.
            byte[] templateBytes = File.ReadAllBytes(templatePath);
            using (var stream = new MemoryStream())
            {
                stream.Write(templateBytes, 0, templateBytes.Length);
                using (var doc = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(stream, true))
                {
                    // Converts the template package into a regular document before saving.
                    doc.ChangeDocumentType(DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
                    Dictionary<string, string> replacements = new Dictionary<string, string>()
                    {
                        { "__HEADLINE__", DraftingSettings.Project },
                        { "__SUBHEADLINE1__", $"CLIENT: " + DraftingSettings.Client },
                        { "__SUBHEADLINE2__", $"DRAFTER: " + DraftingSettings.Drafter },
                        { "__LOCATION_TITLE__", "LOCATION" },
                        { "__LOCATION1__", DraftingSettings.Location1 },
                        { "__LOCATION2__", DraftingSettings.Location2 },
                        { "__LIST_TITLE__", "Drafts" },
                        { "__REVISION__", string.Format("00/{0}_00", DraftingSettings.Date.ToString("MM.yy")) },
                    };
                    // Header and footer parts are added to the package-level parts; Union keeps
                    // each part once.
                    foreach (var part in doc.Parts.Select(p => p.OpenXmlPart).Union(doc.MainDocumentPart.FooterParts).Union(doc.MainDocumentPart.HeaderParts))
                    {
                        string data = null;
                        using (var sr = new StreamReader(part.GetStream()))
                        {
                            data = sr.ReadToEnd();
                        }
                        foreach (var kv in replacements)
                        {
                            // Plain text replacement on the raw part XML. A placeholder that Word
                            // split across runs is not matched; values are XML-escaped.
                            data = data.Replace(kv.Key, System.Security.SecurityElement.Escape(kv.Value));
                        }
                        using (var sw = new StreamWriter(part.GetStream(FileMode.Create)))
                        {
                            sw.Write(data);
                        }
                    }
                    doc.Save();
                }
                // The edited package is written only after doc.Save, once the using block has
                // flushed it.
                File.WriteAllBytes(docxPath, stream.ToArray());
            }

            // PDFs are produced by the GUI after the DOCX exists; the DOCX is always opened and
            // the PDF output only when a path comes back.
            string outPath = GUI.ProducePDFs(this);

            // Open the document
            var pi = new ProcessStartInfo(docxPath)
            {
                UseShellExecute = true
            };
            Process.Start(pi);
            if (!String.IsNullOrWhiteSpace(outPath))
            {
                // Open the PDF files
                var pp = new ProcessStartInfo(outPath)
                {
                    UseShellExecute = true
                };
                Process.Start(pp);
            }
        }

        private void DoSelectFacades(object o)
        {
            // Unlike the SystemConfiguration setter, this passes no second argument to
            // GetDataFromSelection.
            GUIData guiData = GUI.GetDataFromSelection(SystemConfiguration);
            LoadGUIData(guiData);
        }

        private void DoDefinitionLines(object o)
        {
            foreach (var facade in Facades)
            {
                // Every facade replaces its definition lines with its own candidates before they
                // are drawn.
                facade.SetDefinitionLines(facade.CandidateDefinitionLines());
            }
            GUI.DrawDefinitionLines(this);
            NotificationQueue.Enqueue(Texts.CreatedDefinitionLines, Texts.Close, () => ClosingOperation?.Invoke(this, new EventArgs()));
        }

        private void DoPerformCalculation(object o)
        {
            if (SystemConfiguration == null) return;
            // StandardPiece2 and StandardPiece3 take StandardPiece's size flag, minimal cuts and
            // joints, so edits to the first piece reach all three.
            foreach (Piece piece in new Piece[] { Calculation.StandardPiece2, Calculation.StandardPiece3 })
            {
                piece.NominalSize = Calculation.StandardPiece.NominalSize;
                piece.MinNominalHeight = Calculation.StandardPiece.MinNominalHeight;
                piece.MinNominalWidth = Calculation.StandardPiece.MinNominalWidth;
                piece.JointHorizontal = Calculation.StandardPiece.JointHorizontal;
                piece.JointVertical = Calculation.StandardPiece.JointVertical;
            }

            List<AbstractCalculation> acl = new List<AbstractCalculation>();
            // VentecR systems always run one dedicated calculation; otherwise the calculation type
            // chooses between trying dimension subsets and a single standard run.
            if (SystemConfiguration.Variables.General.FacadeStrategy == FacadeStrategyType.VentecR)
            {
                acl.Add(new STOVentecRCalculation(Calculation));
            }
            else if (Calculation.CalculationType == CalculationType.Automatic)
            {
                Calculations.Clear();
                var ds = SystemConfiguration.Dimensions.ToList();
                // Each bitmask from 1 to 2^n−1 picks a subset of the dimensions, and only subsets
                // with CalculationMeasures entries are kept. With 3 dimensions and 2 measures,
                // masks 3, 5 and 6 give {d0,d1}, {d0,d2} and {d1,d2}. PLINQ without AsOrdered does
                // not keep mask order.
                var pcs = Enumerable.Range(1, (1 << ds.Count) - 1).AsParallel().Select(index => ds.Where((item, idx) => ((1 << idx) & index) != 0).ToList()).Where(it => it.Count == (int)Calculation.CalculationMeasures).ToList();
                foreach (var measures in pcs)
                {
                    int index = 0;
                    // Piece positions beyond the subset's size get a nominal size of 0, so a
                    // two-measure run sets StandardPiece3 to 0×0.
                    void ApplyMeasure(Piece standardPiece, int ind)
                    {
                        if (ind < measures.Count())
                        {
                            standardPiece.NominalHeight = measures[ind].Item1;
                            standardPiece.NominalWidth = measures[ind].Item2;
                        }
                        else
                        {
                            standardPiece.NominalHeight = 0.0;
                            standardPiece.NominalWidth = 0.0;
                        }
                    }
                    ApplyMeasure(Calculation.StandardPiece, index++);
                    ApplyMeasure(Calculation.StandardPiece2, index++);
                    ApplyMeasure(Calculation.StandardPiece3, index++);
                    acl.Add(new StandardCalculation(Calculation));
                }
            }
            else
            {
                acl.Add(new StandardCalculation(Calculation));
            }

            // Runs are calculated in parallel and added to the observable history afterwards on
            // the calling thread.
            Parallel.ForEach(acl, c => c.Calculate(Facades));
            foreach (AbstractCalculation c in acl) Calculations.Add(c);
        }

        private void DoDrawPieces(object o)
        {
            // Without an explicit selection, the most recent run is drawn.
            if (SelectedCalculation == null && Calculations.Count > 0) SelectedCalculation = Calculations.Last();
            if (SelectedCalculation != null)
            {
                GUI.DrawPieces(this, SelectedCalculation);
                // When pieces determine the structure, the structure is redrawn as well and that
                // handler raises ClosingOperation.
                if (SystemConfiguration.Variables.General.PiecesDetermineStructure)
                {
                    DoDrawStructure(o);
                }
                else
                {
                    GUI.RegenAll();
                    ClosingOperation?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Two runs overlap when their positions intersect along the stripe and their centres are
        /// closer than half their summed widths. Centres at X 100 and 130 with widths 40 and 40
        /// give 30×2=60&lt;80, an overlap. A run is returned with every later run it overlaps, so
        /// runs can appear more than once.
        /// </summary>
        private IEnumerable<VerticalStructureDefinition> getOverlappingProfiles(IEnumerable<VerticalStructureDefinition> structure) =>
            structure.Select((s, i) => new Tuple<VerticalStructureDefinition, int, BoundingBox>(s, i, s.StructureRun.GetBoundingBox(this))).SelectMany(kv => {
                var subsequentStructure = structure.Skip(kv.Item2 + 1).Where(s => kv.Item1.StructureRun.PositionsIntersectAlongStripe(s.StructureRun) && Utils.IsLT(Math.Abs(s.StructureRun.X - kv.Item1.StructureRun.X) * 2.0, s.StructureRun.GetWidth(this) + kv.Item1.StructureRun.GetWidth(this)));
                if (subsequentStructure.Any())
                    return new[] { kv.Item1 }.Concat(subsequentStructure);
                return new VerticalStructureDefinition[] { };
            });

        private void DoDrawStructure(object o)
        {
            if (Facades.Count == 0) return;
            foreach (AbstractFacade facade in Facades)
            {
                // Each facade designs its structure first; jambs and lintels are only set up when
                // the user and the system both allow them.
                facade.DesignStructure(this);
                facade.UseJambs = WillUseJambs;
                if (facade.UseJambs) {
                    facade.InitialJambWidth = InitialJambWidth;
                    facade.ExtraJambWidth = ExtraJambWidth;
                    facade.SetJambs(this);
                }
            }
            long maxProfileL = SystemConfiguration.Variables.General.MaxProfileLength_mm;
            long maxVerticalFlight = SystemConfiguration.Variables.General.MaxVerticalProfileFlight_mm;
            // Three checks flag runs: overlaps, runs longer than the maximum profile length, and
            // runs whose vertical flight exceeds the system maximum.
            List<VerticalStructureDefinition> originalOverlaps = getOverlappingProfiles(Facades.SelectMany(f => f.VerticalStructure)).ToList();
            List<VerticalStructureDefinition> maxProfileHighlight = Facades.SelectMany(f => f.VerticalStructure).Where(r => Utils.IsGT(r.StructureRun.Length, maxProfileL)).ToList();
            List<VerticalStructureDefinition> maxVerticalFlightHighlight = Facades.SelectMany(f => f.VerticalStructure).Where(r => Utils.IsGT(r.MaxVerticalFlight, maxVerticalFlight)).ToList();

            // Flagged runs are marked before drawing, so the GUI can show them as errors.
            foreach (var run in originalOverlaps.Union(maxProfileHighlight).Union(maxVerticalFlightHighlight)) run.HasErrors = true;
            GUI.DrawStructure(this);

            Dictionary<string, List<string>> issuesToNotify = new Dictionary<string, List<string>>();
            if (maxProfileHighlight.Any())
            {
                if (!issuesToNotify.ContainsKey(Texts.ProfileLength_H))
                    issuesToNotify[Texts.ProfileLength_H] = new List<string>();
                issuesToNotify[Texts.ProfileLength_H].Add(String.Format(Texts.ProfileLength_T, maxProfileL, SystemConfiguration.Variables.AutoCAD.StructureIssues.Name));
            }
            if (Facades.SelectMany(f => f.VerticalStructure).Any(r => r.StructureRun.CornerSolution == CornerSolutionType.Error))
            {
                // The distance reported for corner errors is the standard corner maximum plus the
                // extension, so 300 and 50 report 350.
                int maxDist = SystemConfiguration.Variables.General.MaxDistanceStandardCornerSolution_mm + SystemConfiguration.Variables.General.CornerExtensionDistance_mm;
                if (!issuesToNotify.ContainsKey(Texts.PieceFlight_H))
                    issuesToNotify[Texts.PieceFlight_H] = new List<string>();
                issuesToNotify[Texts.PieceFlight_H].Add(String.Format(Texts.PieceFlight_T, maxDist, SystemConfiguration.Variables.AutoCAD.StructureIssues.Name));
            }
            if (maxVerticalFlightHighlight.Any())
            {
                if (!issuesToNotify.ContainsKey(Texts.ProfileVerticalFlight_H))
                    issuesToNotify[Texts.ProfileVerticalFlight_H] = new List<string>();
                issuesToNotify[Texts.ProfileVerticalFlight_H].Add(String.Format(Texts.ProfileVerticalFlight_T, maxVerticalFlight, SystemConfiguration.Variables.AutoCAD.StructureIssues.Name));
            }
            if (originalOverlaps.Any())
            {
                if (!issuesToNotify.ContainsKey(Texts.OverlappingProfiles_H))
                    issuesToNotify[Texts.OverlappingProfiles_H] = new List<string>();
                issuesToNotify[Texts.OverlappingProfiles_H].Add(String.Format(Texts.OverlappingProfiles_T, SystemConfiguration.Variables.AutoCAD.StructureIssues.Name));
            }
            GUI.RegenAll();
            // Without issues the operation closes at once; otherwise one message per heading is
            // queued, and the closing notification raises ClosingOperation when dismissed.
            if (!issuesToNotify.Any()) ClosingOperation?.Invoke(this, new EventArgs());
            else
            {
                foreach (var kv in issuesToNotify) {
                    var notification = string.Join("\n", kv.Value);
                    NotificationQueue.Enqueue($"{kv.Key}. {notification}", Texts.OK, null);
                }
                NotificationQueue.Enqueue(Texts.DrawnWithIssues, Texts.Close, () => ClosingOperation?.Invoke(this, new EventArgs()));
            }
        }

        private void DoPreviewFacade(object o)
        {
            if (o is AbstractFacade facade)
            {
                GUI.PreviewFacade(facade);
            }
        }

        private void DoGenerateDrafts(object o, bool isStructure, bool multiDrawingOK = false)
        {
            // Drafts are generated directly when every facade fits on one drawing or the user has
            // already confirmed.
            if (multiDrawingOK || Facades.All(x => x.DraftCount == 1))
            {
                GUI.GenerateDrafts(this, isStructure);
                GUI.RegenAll();
                ClosingOperation?.Invoke(this, new EventArgs());
            }
            else
            {
                // Otherwise a 30-second notification asks first, and its OK action calls this
                // method again with multiDrawingOK set.
                NotificationQueue.Enqueue($"{Texts.MultipleDrawingsFacade_T}. {Texts.MultipleDrawingsFacade_H}", Texts.OK, _ => DoGenerateDrafts(o, isStructure, true), null, false, false, TimeSpan.FromSeconds(30));
            }
        }

        private void DoGenerateProfileDetails()
        {
            List<ProfileRecountItem> profileRecount = AllFacades.SelectMany(f => f.StructureProfiles).ToList();
            IOrderedEnumerable<ProfileCutType> sortedProfilesTypes = SystemConfiguration.CompanySettings.ProfileNames.Keys.OrderBy(bc => bc);
            // Profile types are sorted and paired with the letters A to Z (codes 65 to 90); Zip
            // stops at the shorter sequence, so at most 26 types get a code.
            IEnumerable<int> beamCodes = Enumerable.Range(65, 'Z' - 'A' + 1);
            Dictionary<ListingAccessory, IEnumerable<FactoryProfile>> factoryProfiles = new Dictionary<ListingAccessory, IEnumerable<FactoryProfile>>();
            bool lengthError = false;
            foreach (var it in sortedProfilesTypes.Zip(beamCodes, (beam_type, beam_code) => new { beam_type, beam_code }))
            {
                string beamCodeStr = ((char)it.beam_code).ToString();
                long counter = 0;
                ListingAccessory profile = ListingSettingsContainer.MainVariant.GetProfileByCut(it.beam_type).Selected;
                long profileLength;
                try
                {
                    // The length comes from the custom value, the dimension token containing "ml",
                    // or the default. A token such as "6,5ml" becomes 6.5 and then 6500. A type
                    // whose profile or dimension cannot be read is logged and skipped.
                    string dim = profile.Dimension.Split(' ').FirstOrDefault(s => s.Contains("ml"));
                    if (SystemConfiguration.CompanySettings.SupportsProfileLengthCustomisation)
                    {
                        profileLength = CustomProfileLength;
                    }
                    else
                    {
                        if (String.IsNullOrWhiteSpace(dim))
                        {
                            profileLength = SystemConfiguration.Variables.General.DefaultFactoryProfileLength_mm;
                        }
                        else
                        {
                            profileLength = Convert.ToInt64(1000.0 * Convert.ToDouble(dim.Replace("ml", "").Trim().Replace(",", "."), CultureInfo.InvariantCulture));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "No factory profile length for {ProfileType}", it.beam_type);
                    continue;
                }
                List<FactoryProfile> assignedFactoryProfiles = new List<FactoryProfile>();
                // Cut pieces are placed longest first. A piece longer than a factory profile only
                // sets lengthError and is left out.
                foreach (ProfileRecountItem pri in profileRecount.Where(p => p.ProfileType == it.beam_type).OrderByDescending(p => p.Length))
                {
                    if (Utils.IsGT(pri.Length, profileLength))
                    {
                        lengthError = true;
                    }
                    else
                    {
                        // Among the started factory profiles that can take the piece, the one with
                        // the most length left is used; a new profile with the next code is
                        // started only when none fits.
                        FactoryProfile targetProfile = assignedFactoryProfiles.Where(fp => fp.CanFitLength(pri.Length)).OrderByDescending(fp => fp.AvailableLength).FirstOrDefault();
                        if (targetProfile == null)
                        {
                            targetProfile = new FactoryProfile()
                            {
                                TypeCode = beamCodeStr,
                                Code = ++counter,
                                FullLength = profileLength,
                                LossOnCut = SystemConfiguration.CompanySettings.ProfileLossOnCut
                            };
                            assignedFactoryProfiles.Add(targetProfile);
                        }
                        targetProfile.SubProfiles.Add(pri);
                    }
                }

                // Each selected listing accessory maps to its filled factory profiles; this
                // dictionary feeds both the drawing and the profile listing.
                factoryProfiles.Add(profile, assignedFactoryProfiles);
            }

            GUI.DrawProfileDetails(this, factoryProfiles);
            GUI.RegenAll();
            ListingReport.GenerateProfileListing(factoryProfiles);

            // A length error queues a warning and a closing notification; otherwise the operation
            // closes at once.
            if (lengthError)
            {
                NotificationQueue.Enqueue($"{Texts.FactoryProfileLengthError}. {Texts.FactoryProfileLengthError_H}", Texts.OK, null);
                NotificationQueue.Enqueue(Texts.DrawnWithIssues, Texts.Close, () => ClosingOperation?.Invoke(this, new EventArgs()));
            }
            else
            {
                ClosingOperation?.Invoke(this, new EventArgs());
            }
        }
    }
}

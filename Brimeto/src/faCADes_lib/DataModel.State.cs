/*
 * Holds the editing state of the façade model and propagates configuration changes. Assigning
 * SystemConfiguration pushes its general variables into the calculation's three standard pieces
 * and into the shared MinLongValue and MaxLongValue limits. For a new instance it also rebuilds
 * the listing settings and help entries, clears the calculation history, and then reloads the
 * facades from the GUI selection. LoadGUIData is the single place where Facades and Colours are
 * repopulated from GUI polygons. It also applies stored colour renames, names unnamed facades and
 * queues geometry warnings. Derived properties such as the support-distance limits and
 * WillUseJambs read the current configuration and SupportStyle, so their setters raise change
 * notifications for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.AuthAPI;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ComponentModel;
using Brimeto.faCADes_lib.View;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using static Brimeto.faCADes_lib.DummyGUI;

namespace Brimeto.faCADes_lib
{
    public partial class DataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for SystemConfiguration; the setter both stores it and copies its values
        /// into pieces, limits and listing settings.
        /// </summary>
        private SystemConfiguration _systemConfiguration;

        public SystemConfiguration SystemConfiguration
        {
            get
            {
                return _systemConfiguration;
            }
            set
            {
                // An equal value returns at once, so none of the side effects below run again for
                // it.
                if (Equals(_systemConfiguration, value)) return;
                SystemConfiguration oldConfiguration = _systemConfiguration;
                _systemConfiguration = value;
                // These derived properties read the configuration, so bindings are told about them
                // before the rest of the setter runs.
                NotifyOfPropertyChange(nameof(MaxBottomDistanceSupportProfileExtreme_mm));
                NotifyOfPropertyChange(nameof(MaxTopDistanceSupportProfileExtreme_mm));
                NotifyOfPropertyChange(nameof(MinBottomDistanceSupportProfileExtreme_mm));
                NotifyOfPropertyChange(nameof(MinTopDistanceSupportProfileExtreme_mm));
                NotifyOfPropertyChange(nameof(WillUseJambs));
                NotifyOfPropertyChange(nameof(SystemConfigurationName));
                NotifyOfPropertyChange(nameof(SystemConfiguration));
                Logger.Debug("Setting Current System to {SystemConfiguration} (was: {OldSystemConfiguration})",
                    _systemConfiguration?.FullName,
                    oldConfiguration?.FullName);
                if (_systemConfiguration != null)
                {
                    // CutTolerance is assigned through the Piece type rather than an instance, so
                    // it applies to every piece from this point on.
                    Piece.CutTolerance = _systemConfiguration.Variables.General.PieceCutTolerance_mm;
                    // The three standard pieces of the current Calculation take cut minima, joints
                    // and the nominal-size flag from the configuration; their sizes are assigned
                    // further down from the dimension list.
                    foreach (Piece piece in new Piece[] { Calculation.StandardPiece, Calculation.StandardPiece2, Calculation.StandardPiece3 })
                    {
                        piece.MinNominalWidth = _systemConfiguration.Variables.General.MinCutHorizontal_mm;
                        piece.MinNominalHeight = _systemConfiguration.Variables.General.MinCutVertical_mm;
                        piece.JointHorizontal = _systemConfiguration.Variables.General.JointHorizontal_mm;
                        piece.JointVertical = _systemConfiguration.Variables.General.JointVertical_mm;
                        piece.NominalSize = _systemConfiguration.Variables.General.NominalSizes;
                    }
                    // Lengthen and cut switches go to the calculation itself rather than to the
                    // pieces.
                    Calculation.LengthenPiecesHorizontally = _systemConfiguration.Variables.General.LengthenPiecesHorizontally;
                    Calculation.LengthenPiecesVertically = _systemConfiguration.Variables.General.LengthenPiecesVertically;
                    Calculation.CutPiecesHorizontally = _systemConfiguration.Variables.General.CutPiecesHorizontally;
                    Calculation.CutPiecesVertically = _systemConfiguration.Variables.General.CutPiecesVertically;
                    // Compute available measures from configuration
                    List<Tuple<int, int>> measures = _systemConfiguration.Dimensions.OrderByDescending(it => it.Item1 * 87178291199 + 2 * it.Item2).ToList();
                    // avoid exceptions when there are not enough measures as expected; with none
                    // the pieces keep their sizes
                    int i1 = Math.Min(0, measures.Count() - 1);
                    // With fewer than three measures the later pieces reuse the last one. For two
                    // measures i1=0, i2=1 and i3=1, so StandardPiece3 gets StandardPiece2's size;
                    // with one measure all three share it.
                    int i2 = Math.Min(1, measures.Count() - 1);
                    int i3 = Math.Min(2, measures.Count() - 1);
                    // With no measures every index is -1, so this guard is what leaves the pieces
                    // at their previous sizes.
                    if (measures.Count > 0)
                    {
                        Calculation.StandardPiece.NominalHeight = measures[i1].Item1;
                        Calculation.StandardPiece.NominalWidth = measures[i1].Item2;
                        Calculation.StandardPiece2.NominalHeight = measures[i2].Item1;
                        Calculation.StandardPiece2.NominalWidth = measures[i2].Item2;
                        Calculation.StandardPiece3.NominalHeight = measures[i3].Item1;                    
                        Calculation.StandardPiece3.NominalWidth = measures[i3].Item2;
                    }

                    // Lower bounds are keyed by property name, so input limits on joints and
                    // minimal cuts follow the configuration's minima.
                    MinLongValue.MinValues[nameof(Piece.JointHorizontal)] = _systemConfiguration.Variables.General.MinJointHorizontal_mm;
                    MinLongValue.MinValues[nameof(Piece.JointVertical)] = _systemConfiguration.Variables.General.MinJointVertical_mm;
                    MinLongValue.MinValues[nameof(Piece.MinNominalWidth)] = _systemConfiguration.Variables.General.MinCutHorizontal_mm;
                    MinLongValue.MinValues[nameof(Piece.MinNominalHeight)] = _systemConfiguration.Variables.General.MinCutVertical_mm;
                    // A configuration without wind-zone support forces the option off; one that
                    // supports it leaves the user's choice as it is.
                    if (!_systemConfiguration.Variables.General.SupportsWindZones)
                        UseWindZones = false;
                }
                // These limits are fixed and are set even when the configuration is null.
                // MinExtraJambWidth takes whatever the static MinJambGap holds at this moment.
                MinLongValue.MinValues["MinSupportMaxDistance"] = 1;
                MinLongValue.MinValues["MinMaxDistanceBetweenProfiles"] = 0;
                MinLongValue.MinValues["MinMaxProfileJoinLength"] = 200;
                MinLongValue.MinValues["MinWindFloorHeight"] = 0;
                MinLongValue.MinValues["MinWindCasePercentage"] = 0;
                MaxLongValue.MaxValues["MaxWindCasePercentage"] = 100;
                MinLongValue.MinValues["MinInitialJambWidth"] = 0;
                MinLongValue.MinValues["MinExtraJambWidth"] = MinJambGap;
                // Only a non-null configuration that is a different instance from the previous one
                // gets here. Its listing settings are rebuilt from listing_data.tsv, the help menu
                // is reset with or without a documentation entry, and the calculation history is
                // emptied.
                if (_systemConfiguration != null && !ReferenceEquals(_systemConfiguration, oldConfiguration))
                {
                    ListingSettingsContainer = new ListingSettingsContainer(_systemConfiguration, GetResource("listing_data.tsv"));
                    string systemDocs = GetResource("system_docs.pdf", systemSpecific: true);
                    if (String.IsNullOrWhiteSpace(systemDocs))
                    {
                        // No system documentation resource: help entries are reset without a
                        // system-specific entry.
                        AppInfo.ResetAppHelpEntries(null, null);
                    }
                    else
                    {
                        var systemDocsHelpEntry = new AppHelpEntry()
                        {
                            Title = String.Format(Texts.SystemDocs, _systemConfiguration.Name),
                            ToolTip = Texts.SystemDocsToolTip,
                            Action = () =>
                            {
                                try
                                {
                                    // The help action opens the documentation path with the
                                    // shell's default handler; any failure to start it is
                                    // swallowed by the empty catch.
                                    var pi = new ProcessStartInfo(systemDocs)
                                    {
                                        UseShellExecute = true
                                    };
                                    Process.Start(pi);
                                }
                                catch { }
                            },
                        };
                        AppInfo.ResetAppHelpEntries(null, systemDocsHelpEntry);
                    }
                    Calculations.Clear();
                }
                // Set Support style to the default of the selected configuration
                SupportStyle = (SupportStyleType)(_systemConfiguration?.Variables.General.DefaultSupportStyleType ?? 0);
                // Raised unconditionally because the SupportStyle setter stays silent when the
                // value did not change.
                NotifyOfPropertyChange(nameof(SupportStyle));
                NotifyOfPropertyChange(nameof(SystemConfiguration));
                // Facades are reloaded from the current GUI selection under the new configuration.
                // This call passes true as the second argument, unlike DoSelectFacades.
                if (_systemConfiguration != null)
                    LoadGUIData(GUI.GetDataFromSelection(_systemConfiguration, true));
            }
        }

        /// <summary>
        /// Looks a resource up through SystemConfiguration.GetResource with the current Culture,
        /// passing systemSpecific on unchanged. Callers treat a blank result as "not available", as
        /// the documentation check above does.
        /// </summary>
        public string GetResource(string resName, bool systemSpecific = false)
        {
            return SystemConfiguration.GetResource(resName, systemSpecific, Culture);
        }

        public string SystemConfigurationName { get { return SystemConfiguration?.Name; } }

        /// <summary>
        /// Snackbar queue for user messages, assigned from inside the assembly. LoadGUIData skips
        /// its warnings while this is null, but the command handlers enqueue directly, so it must
        /// be set before they run.
        /// </summary>
        public MaterialDesignThemes.Wpf.SnackbarMessageQueue NotificationQueue
        {
            get => _notificationQueue;
            internal set
            {
                if (Equals(_notificationQueue, value)) return;
                _notificationQueue = value;
                NotifyOfPropertyChange(nameof(NotificationQueue));
            }
        }

        private MaterialDesignThemes.Wpf.SnackbarMessageQueue _notificationQueue;

        /// <summary>
        /// Replaced by the SystemConfiguration setter for each new configuration; LoadGUIData
        /// registers structure variants in it.
        /// </summary>
        public ListingSettingsContainer ListingSettingsContainer
        {
            get => _listingSettingsContainer;
            private set
            {
                if (Equals(_listingSettingsContainer, value)) return;
                _listingSettingsContainer = value;
                NotifyOfPropertyChange(nameof(ListingSettingsContainer));
            }
        }

        private ListingSettingsContainer _listingSettingsContainer;

        // Custom Profile Length
        public long CustomProfileLength
        {
            get => _customProfileLength;
            set
            {
                if (_customProfileLength == value) return;
                _customProfileLength = value;
                NotifyOfPropertyChange(nameof(CustomProfileLength));
            }
        }

        /// <summary>
        /// Defaults to 6000. DoGenerateProfileDetails uses it as the factory profile length when
        /// the company settings allow customisation.
        /// </summary>
        private long _customProfileLength = 6000;

        // Jambs support
        public static long MinJambGap = 50;
        /// <summary>
        /// Copied onto each facade by DoDrawStructure only when jambs are in effect.
        /// </summary>
        public long ExtraJambWidth
        {
            get => _extraJambWidth;
            set
            {
                if (_extraJambWidth == value) return;
                _extraJambWidth = value;
                NotifyOfPropertyChange(nameof(ExtraJambWidth));
            }
        }

        /// <summary>
        /// Initialised from MinJambGap at construction, so a later change to the static field does
        /// not alter instances already created.
        /// </summary>
        private long _extraJambWidth = MinJambGap;
        public long InitialJambWidth
        {
            get => _initialJambWidth;
            set
            {
                if (_initialJambWidth == value) return;
                _initialJambWidth = value;
                NotifyOfPropertyChange(nameof(InitialJambWidth));
            }
        }

        private long _initialJambWidth = MinJambGap;

        // ========
        // Support style is referred to 
        // - Determine whether the support profile profile is decided to be BOTTOM or TOP
        // -- Determined by SupportStyle field in datamodel
        // - Routines to draft outer support profiles at minimum/maximum distances
        // -- Suffix _mm for self documentation reason
        // -- Variables and routines are determined by CURRENT_SYSTEM's min/max distance for bottom top supports.
        // The field Support style exists of reasons:
        // - User opt to switch between bottom and top style.
        // ========
        public SupportStyleType SupportStyle
        {
            get => _supportStyle;
            set
            {
                if (_supportStyle == value) return;
                _supportStyle = value;
                NotifyOfPropertyChange(nameof(MaxBottomDistanceSupportProfileExtreme_mm));
                NotifyOfPropertyChange(nameof(MaxTopDistanceSupportProfileExtreme_mm));
                NotifyOfPropertyChange(nameof(MinBottomDistanceSupportProfileExtreme_mm));
                NotifyOfPropertyChange(nameof(MinTopDistanceSupportProfileExtreme_mm));
                NotifyOfPropertyChange(nameof(SupportStyle));
            }
        }

        /// <summary>
        /// Default until a configuration is applied; the SystemConfiguration setter then overwrites
        /// it with that configuration's default.
        /// </summary>
        private SupportStyleType _supportStyle = SupportStyleType.Traction;

        /// <summary>
        /// For Traction the bottom and top limits are returned as named; any other style swaps
        /// them, so this property then returns the configuration's top limit. All four read
        /// SystemConfiguration directly and need it non-null when read.
        /// </summary>
        public long MaxBottomDistanceSupportProfileExtreme_mm => (SupportStyle == SupportStyleType.Traction)
                    ? SystemConfiguration.Variables.General.MaxBottomDistanceSupportProfileExtreme_mm
                    : SystemConfiguration.Variables.General.MaxTopDistanceSupportProfileExtreme_mm;

        public long MaxTopDistanceSupportProfileExtreme_mm => (SupportStyle == SupportStyleType.Traction)
                    ? SystemConfiguration.Variables.General.MaxTopDistanceSupportProfileExtreme_mm
                    : SystemConfiguration.Variables.General.MaxBottomDistanceSupportProfileExtreme_mm;

        public long MinBottomDistanceSupportProfileExtreme_mm => (SupportStyle == SupportStyleType.Traction)
                    ? SystemConfiguration.Variables.General.MinBottomDistanceSupportProfileExtreme_mm
                    : SystemConfiguration.Variables.General.MinTopDistanceSupportProfileExtreme_mm;

        public long MinTopDistanceSupportProfileExtreme_mm => (SupportStyle == SupportStyleType.Traction)
                    ? SystemConfiguration.Variables.General.MinTopDistanceSupportProfileExtreme_mm
                    : SystemConfiguration.Variables.General.MinBottomDistanceSupportProfileExtreme_mm;

        // =================================
        // Calculation History
        // =================================
        public ObservableCollection<AbstractCalculation> Calculations
        {
            get => _calculations;
            set
            {
                if (_calculations == value) return;
                _calculations = value;
                NotifyOfPropertyChange(nameof(Calculations));
            }
        }

        /// <summary>
        /// History of calculation runs. DoPerformCalculation appends to it, automatic runs and new
        /// configurations clear it, and DoDrawPieces falls back to its last entry.
        /// </summary>
        private ObservableCollection<AbstractCalculation> _calculations = new ObservableCollection<AbstractCalculation>();

        public AbstractCalculation Calculation
        {
            get => _calculation;
            private set
            {
                if (_calculation == value) return;
                _calculation = value;
                NotifyOfPropertyChange(nameof(Calculation));
            }
        }

        /// <summary>
        /// Working calculation whose three standard pieces carry the configuration's sizes and
        /// settings; the runs added to the history are constructed from it.
        /// </summary>
        private AbstractCalculation _calculation = new StandardCalculation();

        public AbstractCalculation SelectedCalculation
        {
            get => _selectedCalculation;
            set
            {
                if (_selectedCalculation == value) return;
                _selectedCalculation = value;
                NotifyOfPropertyChange(nameof(SelectedCalculation));
            }
        }

        /// <summary>
        /// Stays null until a run is picked; DoDrawPieces then selects the last history entry
        /// itself.
        /// </summary>
        private AbstractCalculation _selectedCalculation = null;

        public bool UseWindZones
        {
            get => _useWindZones;
            set
            {
                if (_useWindZones == value) return;
                _useWindZones = value;
                // DontUseWindZones is derived from this value, so it is notified together with it.
                NotifyOfPropertyChange(nameof(DontUseWindZones));
                NotifyOfPropertyChange(nameof(UseWindZones));
            }
        }

        private bool _useWindZones = false;

        public bool DontUseWindZones => !UseWindZones;

        public bool UseJambs
        {
            get => _useJambs;
            set
            {
                if (_useJambs == value) return;
                _useJambs = value;
                NotifyOfPropertyChange(nameof(WillUseJambs));
                NotifyOfPropertyChange(nameof(UseJambs));
            }
        }

        /// <summary>
        /// This is the user's jamb choice. WillUseJambs also requires the configuration to support
        /// jambs. LoadGUIData passes UseJambs to new facades, while DoDrawStructure passes
        /// WillUseJambs.
        /// </summary>
        private bool _useJambs = false;

        // =========================
        // These components may be hidden for some configurations
        // =========================
        public bool WillUseJambs => UseJambs && SystemConfiguration.Variables.General.SupportsJambs;

        // =================================
        // Modelled data. Set by calling LoadGUIData
        // =================================
        public ObservableCollection<AbstractFacade> Facades
        {
            get => _facades;
            private set
            {
                if (_facades == value) return;
                _facades = value;
                // AllFacades is computed from Facades, so replacing the collection notifies both.
                NotifyOfPropertyChange(nameof(AllFacades));
                NotifyOfPropertyChange(nameof(Facades));
            }
        }

        private ObservableCollection<AbstractFacade> _facades = new ObservableCollection<AbstractFacade>();

        public IEnumerable<SimpleFacade> AllFacades
        {
            get
            {
                // Rebuilt on every read: each facade, then its jambs and lintels when that facade
                // uses jambs. Every entry of Facades must be a SimpleFacade, since the cast throws
                // otherwise.
                List<SimpleFacade> allFacades = new List<SimpleFacade>();
                foreach (AbstractFacade facade in Facades)
                {
                    allFacades.Add((SimpleFacade)facade);
                    if (facade.UseJambs)
                    {
                        allFacades.AddRange(facade.Jambs);
                        allFacades.AddRange(facade.Lintels);
                    }
                }
                return allFacades;
            }
        }

        public ObservableCollection<Colour> Colours
        {
            get => _colours;
            private set
            {
                if (_colours == value) return;
                _colours = value;
                NotifyOfPropertyChange(nameof(Colours));
            }
        }

        private ObservableCollection<Colour> _colours = new ObservableCollection<Colour>();
        /// <summary>
        /// Colour renames loaded from JSON, keyed by colour Name; LoadGUIData copies the values
        /// into SystemName of matching colours.
        /// </summary>
        private Dictionary<string, string> readColours = new Dictionary<string, string>();

        public void UpdateColoursFromString(string json)
        {
            // Blank input leaves the stored renames untouched. Pairs that map a name to itself are
            // dropped, later values overwrite earlier ones, and malformed JSON is swallowed by the
            // empty catch. Example: {"A":"A","B":"C"} only records B→C.
            if (String.IsNullOrWhiteSpace(json)) return;
            try
            {
                var renames = JsonConvert.DeserializeObject<Dictionary<string, string>>(json).Where(p => p.Key != p.Value);
                foreach (var rename in renames)
                {
                    if (readColours.ContainsKey(rename.Key))
                        readColours[rename.Key] = rename.Value;
                    else
                        readColours.Add(rename.Key, rename.Value);
                }
            }
            catch { }
        }

        public string SerialiseColours()
        {
            // Only renamed colours (Name differs from ShowName) are written, and an empty string
            // is returned when there are none, which UpdateColoursFromString ignores. Names must
            // be unique, because Dictionary.Add throws on a repeat.
            Dictionary<string, string> ret = new Dictionary<string, string>();
            foreach (var it in Colours.Where(it => it.Name != it.ShowName))
                ret.Add(it.Name, it.ShowName);
            return ret.Count() > 0 ? JsonConvert.SerializeObject(ret) : "";
        }

        public void LoadGUIData(GUIData guiData)
        {
            // PrepareData and ReleaseData bracket all GUI access in this method.
            GUI.PrepareData(this);
            // Facades and colours are rebuilt from scratch, so earlier entries are discarded
            // before the polygons are read.
            Facades.Clear();
            Colours.Clear();
            foreach (AbstractFacade newFacade in SystemConfiguration.GetFacades(guiData.Polygons))
            {
                Facades.Add(newFacade);
                // Jamb choice, definition lines and geometric defaults are set before
                // GUI.GetFacadeData, so per-facade GUI data is applied on top of the defaults.
                newFacade.UseJambs = UseJambs;
                newFacade.SetDefinitionLines(newFacade.CleanupDefinitionLines(guiData.DefinitionLines, true));
                newFacade.ResetGeometricDefaults();
                GUI.GetFacadeData(this, newFacade);
                // Each distinct accessory key across the facade's recount registers a variant in
                // the listing settings.
                foreach (string st in newFacade.StructureAccessoryRecount.SelectMany(at => at.Value.Keys).Distinct())
                {
                    ListingSettingsContainer.AddVariant(SystemConfiguration, st);
                }
                // Colours are collected across all facades without duplicates.
                foreach (Colour c in newFacade.Pieces.Select(p => p.Colour).Distinct().Where(c => !Colours.Contains(c)))
                {
                    Colours.Add(c);
                }
                // Saved renames are applied to every colour with a matching Name. This runs after
                // each facade, so colours added by later facades are renamed too.
                foreach (var it in readColours)
                {
                    var elms = Colours.Where(c => c.Name == it.Key);
                    if (elms.Count() > 0)
                    {
                        foreach (var elm in elms) elm.SystemName = it.Value;
                    }
                }
            }
            // Unnamed facades get the lowest free "Façade N". id is not reset between facades:
            // with "Façade 1" taken, two unnamed facades become "Façade 2" and "Façade 3".
            int id = 1;
            string newname() => $"Façade {id}";
            foreach (AbstractFacade l in Facades.Where(f => String.IsNullOrWhiteSpace(f.Name)))
            {
                while (Facades.Select(f => f.Name).Contains(newname())) id++;
                l.Name = newname();
            }

            AbstractFacade zeroAreaFacade = null;
            Polygon offFacadeHole = null;
            Polygon overlappingHole = null;
            Polygon overlappingFacade = null;
            VerticalStructureDefinition overlappingProfile = null;
            // Geometry checks keep only the first offending object of each kind: a contour without
            // positive area, a hole, an overlapping pair of holes within one facade, and an
            // overlapping pair of facade contours.
            zeroAreaFacade = Facades.FirstOrDefault(f => !Utils.IsGT(f.Contour.GetArea(), 0));
            offFacadeHole = null;
            overlappingHole = null;
            foreach (var facade in Facades)
            {
                // A hole counts as off the facade when the part of it outside the contour still
                // has positive area.
                if (offFacadeHole == null) offFacadeHole = facade.Holes.FirstOrDefault(h => Utils.IsGT(h.Subtract(facade.Contour).GetArea(), 0));
                if (overlappingHole == null) overlappingHole = Polygon.FirstPairwiseIntersection(facade.Holes);
            }
            overlappingProfile = null;
            overlappingFacade = Polygon.FirstPairwiseIntersection(Facades.Select(f => f.Contour));

            // Warnings appear only when a queue is set; each offers a zoom action that shows the
            // object's bounding box and then raises ClosingOperation.
            if (NotificationQueue != null)
            {
                if (zeroAreaFacade != null) {
                    NotificationQueue.Enqueue(Texts.ZeroAreaFacades, Texts.ZoomIn, () => { var bbox = zeroAreaFacade.Contour.BoundingBox; GUI.ShowObject(bbox); ClosingOperation?.Invoke(this, new EventArgs()); });
                }
                if (offFacadeHole != null)
                {
                    NotificationQueue.Enqueue(Texts.OffFacadeHoles, Texts.ZoomIn, () => { var bbox = offFacadeHole.BoundingBox; GUI.ShowObject(bbox); ClosingOperation?.Invoke(this, new EventArgs()); });
                }
                if (overlappingHole != null)
                {
                    NotificationQueue.Enqueue(Texts.OverlappingHoles, Texts.ZoomIn, () => { var bbox = overlappingHole.BoundingBox; GUI.ShowObject(bbox); ClosingOperation?.Invoke(this, new EventArgs()); });
                }
                if (overlappingFacade != null)
                {
                    NotificationQueue.Enqueue(Texts.OverlappingFacades, Texts.ZoomIn, () => { var bbox = overlappingFacade.BoundingBox; GUI.ShowObject(bbox); ClosingOperation?.Invoke(this, new EventArgs()); });
                }
                if (overlappingProfile != null)
                {
                    NotificationQueue.Enqueue(Texts.OverlappingProfiles, Texts.ZoomIn, () => { var bbox = overlappingProfile.StructureRun.GetBoundingBox(this); GUI.ShowObject(bbox); ClosingOperation?.Invoke(this, new EventArgs()); });
                }
            }
            // Paired with PrepareData at the start; reached after the warnings are queued.
            GUI.ReleaseData(this);
        }
    }
}

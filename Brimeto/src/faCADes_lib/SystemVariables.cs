/*
 * Loads program settings from YAML with YamlDotNet into a SystemVariables object. FromYAMLFile
 * opens a text file and passes the reader to FromYAML, which builds a deserializer using the
 * underscored naming convention. Properties whose attributes disable naming conventions are
 * matched by their alias exactly; the rest get snake_case keys from the convention. Values missing
 * from the YAML keep their property initializers, because the object is constructed first and only
 * keys found in the document are assigned. GeneralClass also exposes getter-only values computed
 * from FacadeStrategy and the wind percentages, and GetBeamWidth_mm resolves a beam width through
 * a chain of fallbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using YamlDotNet.Serialization.TypeInspectors;
using YamlDotNet.Serialization.ObjectFactories;
using YamlDotNet.Serialization.Utilities;
using System.IO;
using System.Collections.ObjectModel;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// Root of the YAML document: two client fields, a branding string, the general settings block
    /// and an optional CAD block.
    /// </summary>
    public class SystemVariables
    {
        [YamlMember(Alias = "client_name", ApplyNamingConventions = false)]
        public string ClientName { get; set; } 
        [YamlMember(Alias = "brand_prefix", ApplyNamingConventions = false)]
        public string BrandPrefix { get; set; }
        /// <summary>
        /// Has no alias, so the underscored convention maps it to the key "branding".
        /// </summary>
        public string Branding { get; set; }

        /// <summary>
        /// Deserializes a YAML stream with System variables into a SystemVariables object.
        /// </summary>
        public static SystemVariables FromYAML(TextReader yamlStream)
        {
            // A new deserializer is built on every call, so calls share no state. It is not set to
            // ignore unmatched properties, so an unknown key in the YAML makes deserialization
            // throw.
            var deserializer = new DeserializerBuilder()
                .WithNamingConvention(UnderscoredNamingConvention.Instance)
                .Build();
            return deserializer.Deserialize<SystemVariables>(yamlStream);
        }

        /// <summary>
        /// Deserializes a YAML file located in yamlPath into a SystemVariables object.
        /// </summary>
        public static SystemVariables FromYAMLFile(String yamlPath)
        {
            // The using declaration disposes the reader only after FromYAML has consumed it.
            // File.OpenText throws if the path does not exist and reads the file as UTF-8 text.
            using var reader = File.OpenText(yamlPath);
            return SystemVariables.FromYAML(reader);
        }


        /// <summary>
        /// Starts as a fresh GeneralClass, so callers get defaults when the YAML has no "general"
        /// key. AutoCAD, by contrast, starts as null and must be checked before use.
        /// </summary>
        public GeneralClass General { get; set; } = new GeneralClass();

        [YamlMember(Alias = "autocad")]
        public CADSettings AutoCAD { get; set; } = null;

        /// <summary>
        /// Layout, cutting, profile, support, corner and wind settings. Every stored value has a
        /// default initializer, so a partial YAML section still yields a complete configuration.
        /// </summary>
        public class GeneralClass : INotifyPropertyChanged
        {
            /// <summary>
            /// Declared for change notification. Every settable property in this class is an
            /// auto-property.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            [YamlMember(Alias = "default_support_style_type", ApplyNamingConventions = false)]
            public SupportStyleType DefaultSupportStyleType { get; set; } = SupportStyleType.Traction;

            [YamlMember(Alias = "disable_support_style_type", ApplyNamingConventions = false)]
            public bool DisableSupportStyleType { get; set; } = false;
            /// <summary>
            /// Has no alias, so the convention maps it to the key "color".
            /// </summary>
            public int Color { get; set; } = 254;

            /// <summary>
            /// Starts empty rather than null, so callers can enumerate it without a null check when
            /// the YAML omits "color_names".
            /// </summary>
            [YamlMember(Alias = "color_names", ApplyNamingConventions = false)]
            public List<String> ColorNames { get; set; } = new List<String>();

            [YamlMember(Alias = "piece_cut_tolerance_mm", ApplyNamingConventions = false)]
            public int PieceCutTolerance_mm { get; set; } = 5;

            [YamlMember(Alias = "min_cut_horizontal_mm", ApplyNamingConventions = false)]
            public int MinCutHorizontal_mm { get; set; } = 150;

            [YamlMember(Alias = "min_cut_vertical_mm", ApplyNamingConventions = false)]
            public int MinCutVertical_mm { get; set; } = 150;

            [YamlMember(Alias = "min_joint_horizontal_mm", ApplyNamingConventions = false)]
            public int MinJointHorizontal_mm { get; set; } = 4;

            [YamlMember(Alias = "min_joint_vertical_mm", ApplyNamingConventions = false)]
            public int MinJointVertical_mm { get; set; } = 6;

            [YamlMember(Alias = "joint_horizontal_mm", ApplyNamingConventions = false)]
            public int JointHorizontal_mm { get; set; } = 8;

            [YamlMember(Alias = "joint_vertical_mm", ApplyNamingConventions = false)]
            public int JointVertical_mm { get; set; } = 8;
            [YamlMember(Alias = "draw_joints", ApplyNamingConventions = false)]
            public bool DrawJoints { get; set; } = true;

            [YamlMember(Alias = "draw_piece_hatches", ApplyNamingConventions = false)]
            public bool DrawPieceHatches { get; set; } = true;

            [YamlMember(Alias = "nominal_sizes", ApplyNamingConventions = false)]
            public bool NominalSizes { get; set; } = true;

            /// <summary>
            /// The YAML key is "lengthen_pieces", not a horizontal-specific name, so older files
            /// with that key still set this flag.
            /// </summary>
            [YamlMember(Alias = "lengthen_pieces", ApplyNamingConventions = false)]
            public bool LengthenPiecesHorizontally { get; set; } = false;

            [YamlMember(Alias = "lengthen_pieces_vertically", ApplyNamingConventions = false)]
            public bool LengthenPiecesVertically { get; set; } = false;

            [YamlMember(Alias = "cut_pieces_horizontally", ApplyNamingConventions = false)]
            public bool CutPiecesHorizontally { get; set; } = true;

            [YamlMember(Alias = "cut_pieces_vertically", ApplyNamingConventions = false)]
            public bool CutPiecesVertically { get; set; } = true;

            [YamlMember(Alias = "debug_profiles", ApplyNamingConventions = false)]
            public bool DebugProfiles { get; set; } = false;

            [YamlMember(Alias = "min_distance_profile_end_of_building_mm", ApplyNamingConventions = false)]
            public int MinDistanceProfileEndOfBuilding_mm { get; set; } = 100;

            /// <summary>
            /// Kept so the legacy single key still loads: a YAML value here is written into both
            /// maxima. Keys are assigned as they are read, so a later max_top or max_bottom key in
            /// the same document overrides this one for that side.
            /// </summary>
            [YamlMember(Alias = "distance_support_profile_extreme_mm", ApplyNamingConventions = false), Obsolete("Use {Min,Max}{Bottom,Top}DistanceSupportProfileExtreme_mm instead")]
            public int DistanceSupportProfileExtreme_mm
            {
                // Integer division truncates, so maxima of 100 and 101 read back as 100.
                get { return (this.MaxBottomDistanceSupportProfileExtreme_mm + this.MaxTopDistanceSupportProfileExtreme_mm) / 2; }
                // Writing sets both maxima to the same value, so a value read back after a write
                // equals it; the guard skips only a write that would change neither maximum.
                set { if(MaxBottomDistanceSupportProfileExtreme_mm != value || MaxTopDistanceSupportProfileExtreme_mm != value) { this.MaxBottomDistanceSupportProfileExtreme_mm = value;     this.MaxTopDistanceSupportProfileExtreme_mm = value;} }
            }
            /// <summary>
            /// Top and bottom extremes each have a separate minimum and maximum. Nothing here
            /// checks that a minimum stays at or below its maximum.
            /// </summary>
            [YamlMember(Alias = "min_top_distance_support_profile_extreme_mm", ApplyNamingConventions = false)]
            public int MinTopDistanceSupportProfileExtreme_mm { get; set; } = 50;

            [YamlMember(Alias = "min_bottom_distance_support_profile_extreme_mm", ApplyNamingConventions = false)]
            public int MinBottomDistanceSupportProfileExtreme_mm { get; set; } = 50;

            [YamlMember(Alias = "max_top_distance_support_profile_extreme_mm", ApplyNamingConventions = false)]
            public int MaxTopDistanceSupportProfileExtreme_mm { get; set; } = 100;

            [YamlMember(Alias = "max_bottom_distance_support_profile_extreme_mm", ApplyNamingConventions = false)]
            public int MaxBottomDistanceSupportProfileExtreme_mm { get; set; } = 100;

            [YamlMember(Alias = "min_horizontal_distance_support_profile_extreme_mm", ApplyNamingConventions = false)]
            public int MinHorizontalDistanceSupportProfileExtreme_mm { get; set; } = 100;

            [YamlMember(Alias = "max_horizontal_distance_support_profile_extreme_mm", ApplyNamingConventions = false)]
            public int MaxHorizontalDistanceSupportProfileExtreme_mm { get; set; } = 300;

            /// <summary>
            /// Unlike most distances here, the support distance bounds are long. The default
            /// minimum of 0 puts no lower limit on the distance.
            /// </summary>
            [YamlMember(Alias = "max_support_distance_mm", ApplyNamingConventions = false)]
            public long MaxSupportDistance_mm { get; set; } = 300;

            [YamlMember(Alias = "min_support_distance_mm", ApplyNamingConventions = false)]
            public long MinSupportDistance_mm { get; set; } = 0;

            [YamlMember(Alias = "staggered_supports", ApplyNamingConventions = false)]
            public bool StaggeredSupports { get; set; } = false;

            [YamlMember(Alias = "share_profile_fixation_on_extremes", ApplyNamingConventions = false)]
            public bool ShareProfileFixationOnExtremes { get; set; } = true;

            [YamlMember(Alias = "gap_between_consecutive_profiles_mm", ApplyNamingConventions = false)]
            public int GapBetweenConsecutiveProfiles_mm { get; set; } = 0;

            [YamlMember(Alias = "max_profile_length_mm", ApplyNamingConventions = false)]
            public int MaxProfileLength_mm { get; set; } = 4500;

            /// <summary>
            /// Stored as a separate limit from MaxProfileLength_mm and defaults much lower, 2000
            /// versus 4500.
            /// </summary>
            [YamlMember(Alias = "max_profile_length_without_slab_mm", ApplyNamingConventions = false)]
            public int MaxProfileLengthWithoutSlab_mm { get; set; } = 2000;
            [YamlMember(Alias = "max_vertical_profile_flight_mm", ApplyNamingConventions = false)]
            public int MaxVerticalProfileFlight_mm { get; set; } = 300;

            [YamlMember(Alias = "standard_profile_length_mm", ApplyNamingConventions = false)]
            public int StandardProfileLength_mm { get; set; } = 6000;

            /// <summary>
            /// Computed rather than stored: 3000 for VentecR and 6000 otherwise. It does not read
            /// StandardProfileLength_mm, so changing that setting leaves this value unchanged.
            /// </summary>
            public long DefaultFactoryProfileLength_mm
            {
                get { return this.FacadeStrategy == FacadeStrategyType.VentecR ? 3000 : 6000; }
            }
                
            /// <summary>
            /// Keyed by cut type with one default width per type. GetBeamWidth_mm reads these
            /// entries with fallbacks instead of indexing the dictionary directly.
            /// </summary>
            [YamlMember(Alias = "beam_widths_mm", ApplyNamingConventions = false)]
            public Dictionary<ProfileCutType, long> BeamWidths_mm { get; set; } =
            new Dictionary<ProfileCutType, long>()
            {
                { ProfileCutType.L,      50 },
                { ProfileCutType.T,      100 },
                { ProfileCutType.J,      45 },
                { ProfileCutType.Square, 100 }
            };

            /// <summary>
            /// Never throws for a missing key. It tries the requested type, then the L entry, then
            /// whatever value the dictionary enumerates first, and finally 50. For example, with
            /// only {T: 100} configured, a request for J finds neither J nor L and returns 100;
            /// with an empty dictionary it returns 50.
            /// </summary>
            public long GetBeamWidth_mm(ProfileCutType beam_code)
            {
                long beam_width;
                if (!this.BeamWidths_mm.TryGetValue(beam_code, out beam_width))
                {
                    if (!this.BeamWidths_mm.TryGetValue(ProfileCutType.L, out beam_width))
                    {
                        if (this.BeamWidths_mm.Count > 0)
                            beam_width = this.BeamWidths_mm.Values.First();
                        else
                            beam_width = 50;
                    }
                }

                return beam_width;
            }

            [YamlMember(Alias = "can_share_clamps_horizontally", ApplyNamingConventions = false)]
            public bool CanShareClampsHorizontally { get; set; } = true;

            [YamlMember(Alias = "has_middle_clamps", ApplyNamingConventions = false)]
            public bool HasMiddleClamps { get; set; } = false;
            [YamlMember(Alias = "use_horizontal_profiles", ApplyNamingConventions = false)]
            public bool UseHorizontalProfiles { get; set; } = false;

            /// <summary>
            /// Begins with three default floors, each 2500 mm high with 300 mm support limits. The
            /// convention maps this to the key "wind_stress_floors".
            /// </summary>
            public ObservableCollection<WindStressFloor> WindStressFloors { get; set; } = new ObservableCollection<WindStressFloor>()
            {
                new WindStressFloor(), new WindStressFloor(), new WindStressFloor()
            };

            /// <summary>
            /// The left and right shares are stored. The middle share is always derived from them,
            /// so it cannot be set or loaded.
            /// </summary>
            public int WindLeftCasePercentageX { get; set; } = 15;

            public int WindRightCasePercentageX { get; set; } = 15;

            /// <summary>
            /// Whatever left and right leave of 100, clamped to the range 0 to 100. With the
            /// defaults of 15 and 15 the middle is 70; with 60 and 50 the raw result is -10, which
            /// clamps to 0.
            /// </summary>
            public int WindMiddleCasePercentageX {
                get => Math.Min(100, Math.Max(0, 100 - this.WindLeftCasePercentageX - this.WindRightCasePercentageX));
            }

            [YamlMember(Alias = "max_distance_standard_corner_solution_mm", ApplyNamingConventions = false)]
            public int MaxDistanceStandardCornerSolution_mm { get; set; } = 300;

            [YamlMember(Alias = "corner_extension_distance_mm", ApplyNamingConventions = false)]
            public int CornerExtensionDistance_mm { get; set; } = 100;

            [YamlMember(Alias = "default_corner_solution_style", ApplyNamingConventions = false)]
            public CornerSolutionType DefaultCornerSolutionStyle { get; set; } = CornerSolutionType.Normal;

            [YamlMember(Alias = "min_reinforced_corner_distance_mm", ApplyNamingConventions = false)]
            public int MinReinforcedCornerDistance_mm { get; set; } = 300;

            [YamlMember(Alias = "max_distance_between_profiles_mm", ApplyNamingConventions = false)]
            public int MaxDistanceBetweenProfiles_mm { get; set; } = 1000;

            /// <summary>
            /// Drives the derived flags below and DefaultFactoryProfileLength_mm, so changing it
            /// changes all of them at once.
            /// </summary>
            [YamlMember(Alias = "facade_strategy_type", ApplyNamingConventions = false)]
            public FacadeStrategyType FacadeStrategy { get; set; } = FacadeStrategyType.Standard;

            /// <summary>
            /// SupportsJambs, SupportsWindZones and UsesClamps are true for every strategy except
            /// VentecR.
            /// </summary>
            public bool SupportsJambs
            {
                get => this.FacadeStrategy != FacadeStrategyType.VentecR;
            }

            public bool SupportsWindZones
            {
                get => this.FacadeStrategy != FacadeStrategyType.VentecR;
            }

            public bool UsesClamps
            {
                get => this.FacadeStrategy != FacadeStrategyType.VentecR;
            }

            /// <summary>
            /// The inverse of the flags above: true only for VentecR.
            /// </summary>
            public bool PiecesDetermineStructure
            {
                get => this.FacadeStrategy == FacadeStrategyType.VentecR;
            }

        }

        /// <summary>
        /// One floor band: its height plus a maximum support distance for each of the left, middle
        /// and right cases, all defaulting to 300 mm. Every key is an explicit alias.
        /// </summary>
        public class WindStressFloor
        {
            [YamlMember(Alias = "height_mm", ApplyNamingConventions = false)]
            public int Height_mm { get; set; } = 2500;

            [YamlMember(Alias = "left_case_max_distance_support_mm", ApplyNamingConventions = false)]
            public int LeftCaseMaxDistanceSupport_mm { get; set; } = 300;

            [YamlMember(Alias = "middle_case_max_distance_support_mm", ApplyNamingConventions = false)]
            public int MiddleCaseMaxDistanceSupport_mm { get; set; } = 300;

            [YamlMember(Alias = "right_case_max_distance_support_mm", ApplyNamingConventions = false)]
            public int RightCaseMaxDistanceSupport_mm { get; set; } = 300;
        }


    }
}

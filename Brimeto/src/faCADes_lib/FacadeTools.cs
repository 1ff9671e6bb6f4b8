/*
 * Models facade data for change-notifying bindings: ProfileRecountItem holds one profile segment
 * between two points with its cut type, and SimpleFacade holds lists of such segments, pieces and
 * nested tallies of profiles and accessories. Every settable property returns early on an equal
 * value and otherwise raises PropertyChanged with its own name, so bound views refresh only on
 * real changes. Accessory tallies grow through CountAccessory, which edits the existing dictionary
 * in place rather than replacing it. Two static classes keep prebuilt change arguments so
 * notifications reuse one instance per property name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Brimeto.faCADes_lib;

/// <summary>
/// A profile segment whose derived Middle and Length are not stored but recomputed from Start and
/// End on each read.
/// </summary>
public class ProfileRecountItem : INotifyPropertyChanged
{
    private ProfileCutType profileType;
    private Point start;
    private Point end;
    private bool inModel = true;

    public event PropertyChangedEventHandler? PropertyChanged;
    public ProfileCutType ProfileType { get => profileType; set { if (profileType == value) return; profileType = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProfileType))); } }
    /// <summary>
    /// Middle and Length both derive from Start, so their changes are announced together with
    /// Start's own; the End setter below follows the same order for End.
    /// </summary>
    public Point Start { get => start; set { if (Equals(start, value)) return; start = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Middle))); OnPropertyChanged(new PropertyChangedEventArgs(nameof(Length))); OnPropertyChanged(new PropertyChangedEventArgs(nameof(Start))); } }
    public Point End { get => end; set { if (Equals(end, value)) return; end = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Middle))); OnPropertyChanged(new PropertyChangedEventArgs(nameof(Length))); OnPropertyChanged(new PropertyChangedEventArgs(nameof(End))); } }
    public bool InModel { get => inModel; set { if (inModel == value) return; inModel = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(InModel))); } }
    /// <summary>
    /// Averages each axis separately, e.g. Start (0,0,0) and End (4,2,0) give (2,1,0).
    /// </summary>
    public Point Middle => new((Start.X + End.X) / 2, (Start.Y + End.Y) / 2, (Start.Z + End.Z) / 2);
    /// <summary>
    /// Returns 0 while either end is unset; otherwise takes the square root of the squared
    /// distance, e.g. (0,0,0) to (3,4,0) gives 25, then 5.
    /// </summary>
    public double Length => Start != null && End != null ? Math.Sqrt(Start.SquareDistanceTo(End)) : 0;

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);
}

public class SimpleFacade : INotifyPropertyChanged
{
    private List<ProfileRecountItem> structureProfiles = [];
    private Dictionary<ProfileCutType, Dictionary<double, long>> structureProfileRecount = [];
    /// <summary>
    /// Running counts keyed first by accessory, then by variant, filled by CountAccessory.
    /// </summary>
    private Dictionary<string, Dictionary<string, long>> structureAccessoryRecount = [];
    private System.Collections.ObjectModel.ObservableCollection<Piece> pieces = [];
    private string name;
    private long extraJambWidth = 50;
    private long initialJambWidth = 50;
    private bool useJambs = true;

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Static Equals compares these collections by reference, so only assigning a different
    /// instance raises a notification; adding or removing items inside a collection raises nothing
    /// from this class.
    /// </summary>
    public List<ProfileRecountItem> StructureProfiles { get => structureProfiles; private set { if (Equals(structureProfiles, value)) return; structureProfiles = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(StructureProfiles))); } }
    public Dictionary<ProfileCutType, Dictionary<double, long>> StructureProfileRecount { get => structureProfileRecount; private set { if (Equals(structureProfileRecount, value)) return; structureProfileRecount = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(StructureProfileRecount))); } }
    public Dictionary<string, Dictionary<string, long>> StructureAccessoryRecount { get => structureAccessoryRecount; private set { if (Equals(structureAccessoryRecount, value)) return; structureAccessoryRecount = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(StructureAccessoryRecount))); } }
    public System.Collections.ObjectModel.ObservableCollection<Piece> Pieces { get => pieces; private set { if (Equals(pieces, value)) return; pieces = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Pieces))); } }
    public string Name { get => name; set { if (string.Equals(name, value)) return; name = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name))); } }
    public long ExtraJambWidth { get => extraJambWidth; set { if (extraJambWidth == value) return; extraJambWidth = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExtraJambWidth))); } }
    public long InitialJambWidth { get => initialJambWidth; set { if (initialJambWidth == value) return; initialJambWidth = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(InitialJambWidth))); } }
    public bool UseJambs { get => useJambs; set { if (useJambs == value) return; useJambs = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(UseJambs))); } }
    /// <summary>
    /// Creates a missing accessory entry and a missing variant entry starting at 0, then adds count
    /// and returns the new total: ("bolt","M8") first returns 1, and a later call with count 3
    /// returns 4. Because the existing dictionary is edited, StructureAccessoryRecount raises no
    /// PropertyChanged here.
    /// </summary>
    public long CountAccessory(string accessory, string variant, long count = 1) { if (!StructureAccessoryRecount.ContainsKey(accessory)) StructureAccessoryRecount.Add(accessory, []); if (!StructureAccessoryRecount[accessory].ContainsKey(variant)) StructureAccessoryRecount[accessory].Add(variant, 0); return StructureAccessoryRecount[accessory][variant] += count; }

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);
}

/// <summary>Cached change arguments, one per property name, for AbstractFacade.</summary>
internal static class Property
{
    /// <summary>
    /// Each nameof refers to the field being declared, so every argument carries its own field
    /// name; these names must stay equal to the property names that listeners compare against.
    /// </summary>
    internal static readonly PropertyChangedEventArgs Contour = new(nameof(Contour)), DefinitionLines = new(nameof(DefinitionLines)), DraftCount = new(nameof(DraftCount)),
        Holes = new(nameof(Holes)), HorizontalStructure = new(nameof(HorizontalStructure)), JambSettings = new(nameof(JambSettings)), Jambs = new(nameof(Jambs)),
        Lintels = new(nameof(Lintels)), PaperOrientation = new(nameof(PaperOrientation)), PaperSize = new(nameof(PaperSize)), ProfileCuttingLines = new(nameof(ProfileCuttingLines)),
        Scale = new(nameof(Scale)), SlabLines = new(nameof(SlabLines)), StructureContourLines = new(nameof(StructureContourLines)), VerticalStructure = new(nameof(VerticalStructure));
}

/// <summary>Cached change arguments, one per property name, for HoleCovering.</summary>
internal static class HoleCoveringProperty
{
    /// <summary>
    /// Same pattern as Property; sharing these instances avoids allocating a new argument object on
    /// every change.
    /// </summary>
    internal static readonly PropertyChangedEventArgs AnchoredLProfiles = new(nameof(AnchoredLProfiles)), Hole = new(nameof(Hole)), Length = new(nameof(Length)),
        Position = new(nameof(Position)), SupportLProfiles = new(nameof(SupportLProfiles)), SupportLProfilesLength = new(nameof(SupportLProfilesLength));
}

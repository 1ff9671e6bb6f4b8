/*
 * Keeps the full candidate list alongside an observable, filtered subset for display, plus a
 * selection that tries to survive refiltering. The constructor loads all candidates, shows them
 * unfiltered and selects the first. UpdateFilter replaces the visible subset and keeps the
 * previous selection only if it is still present or was null.
 */
using PropertyChanged;

using System.Collections.ObjectModel;

namespace Brimeto.faCADes_lib;

[AddINotifyPropertyChangedInterface]
public class ListingAccessoryCandidates
{
    public ListingAccessoryCandidates(IEnumerable<ListingAccessory> candidates)
    {
        AllCandidates.AddRange(candidates);
        UpdateFilter(AllCandidates);
        // This is needed because UpdateFilter keeps a null selection as null, so the constructor
        // must pick the first item itself.
        Selected = FilteredCandidates.FirstOrDefault();
    }

    internal List<ListingAccessory> AllCandidates { get; private set; } = [];

    public ObservableCollection<ListingAccessory> FilteredCandidates { get; private set; } = [];

    public void UpdateFilter(IEnumerable<ListingAccessory> elements)
    {
        var previousSelection = Selected;
        FilteredCandidates.Clear();
        foreach (var element in elements)
            FilteredCandidates.Add(element);

        // For example, with B selected and a filter yielding [A, C], the selection becomes A. An
        // empty result gives null.
        Selected = previousSelection == null || FilteredCandidates.Contains(previousSelection)
            ? previousSelection
            : FilteredCandidates.FirstOrDefault();
    }

    public ListingAccessory? Selected { get; set; }

    public override string ToString()
    {
        // Gives an empty string when nothing is selected; otherwise it gives the selected
        // accessory's Description.
        return Selected == null ? "" : Selected.ToString();
    }
}

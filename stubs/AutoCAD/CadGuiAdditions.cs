// Stands in for AutoCAD's Autodesk.AutoCAD.EditorInput: the members only faCADes' CAD_GUI calls.
namespace Autodesk.AutoCAD.EditorInput
{
    public partial class Editor
    {
        public PromptSelectionResult GetSelection() => GetSelection(null);
    }
}

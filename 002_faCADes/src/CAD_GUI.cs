using Autodesk.AutoCAD.ApplicationServices;
using Brimeto.faCADes_lib;

namespace faCADes
{
    /// <summary>
    /// The AutoCAD front end of the model: draws into and reads back from one document.
    /// </summary>
    internal class CAD_GUI : DummyGUI
    {
        internal const string layerZeroName = "0";
        internal const string ProfileDetailsBlockName = "PROFILE_DETAILS";

        private readonly Document acDoc;

        public CAD_GUI(Document acDoc)
        {
            this.acDoc = acDoc;
        }
    }
}

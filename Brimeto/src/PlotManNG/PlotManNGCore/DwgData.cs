/*
 * Gathers a summary of a drawing's layouts and of the block references placed directly in each
 * layout. The data comes either from a file read into a side database or from an already open
 * Database. Initialize clears both lists and walks the layout dictionary inside one read
 * transaction. It records a LayoutData per usable layout and a BlockData per live block reference
 * found in that layout's block table record, and sets Initialized only after the walk completes.
 */
namespace Brimeto.PlotManNG.PlotManNGCore
{
    using System.Collections.Generic;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;

    public class DwgData
    {
        public List<DwgData.LayoutData> Layouts = new List<DwgData.LayoutData>();

        public List<BlockData> Blocks { get; private set; } = new List<BlockData>();

        /// <summary>
        /// Only the path is stored; nothing is read until Initialize is called.
        /// </summary>
        public DwgData(string FileName)
        {
            this.FileName = FileName;
            Initialized = false;
        }

        public string FileName { get; private set; }
        public bool Initialized { get; private set; }

        public void Initialize()
        {
            // The database is built empty and without a document, then disposed once the summary
            // has been taken.
            using (var acDb = new Database(false, true))
            {
                acDb.ReadDwgFile(FileName,
                                          FileOpenMode.OpenForReadAndReadShare, 
                                          true,
                                          null);
                // CloseInput(true) loads the whole drawing into memory and releases the file
                // before the walk begins.
                acDb.CloseInput(true);
                Initialize(acDb);
            }
        }

        public void Initialize(Database acDb)
        {
            // Initialized is reset first so it stays false if the walk throws. The lists are
            // cleared so that calling Initialize again does not duplicate entries.
            Initialized = false;
            Layouts.Clear();
            Blocks.Clear();

            using (var tr = acDb.TransactionManager.StartTransaction())
            {
                DBDictionary layoutTable;
                layoutTable = (DBDictionary)tr.GetObject(acDb.LayoutDictionaryId,
                                                               OpenMode.ForRead);
                foreach (DBDictionaryEntry layoutKVItem in layoutTable)
                {
                    // Null, erased or invalid entries are skipped, so Layouts can hold fewer items
                    // than the dictionary.
                    if (layoutKVItem.Value.IsNull || layoutKVItem.Value.IsErased || layoutKVItem.Value.IsEffectivelyErased || !layoutKVItem.Value.IsValid)
                        continue;
                    Layout oLayout;

                    oLayout = (Layout)tr.GetObject(layoutKVItem.Value,
                                                         OpenMode.ForRead);
                    Layouts.Add(new LayoutData(oLayout));
                    BlockTableRecord oBTR = (BlockTableRecord)tr.GetObject(oLayout.BlockTableRecordId, OpenMode.ForRead);
                    // Only entities owned directly by the layout's block are visited, and the cast
                    // filters out everything that is not a block reference; blocks nested inside
                    // other blocks are not collected.
                    foreach (ObjectId id in oBTR)
                    {
                        BlockReference blockRef = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (blockRef != null && !blockRef.IsErased && !blockRef.IsDisposed)
                        {
                            Blocks.Add(new BlockData(oLayout, blockRef));
                        }
                    }
                }
                tr.Commit();
            }
            Initialized = true;
        }

        public class LayoutData
        {
            public string LayoutName;
            public Point2d Dimensions;

            public LayoutData(Layout Layout)
            {
                LayoutName = Layout.LayoutName;
                // Dimensions is always (2.0, 1.0); no value from the layout feeds it.
                Dimensions = new Point2d(2.0, 1.0);
            }
        }

        public class BlockData
        {
            public string LayoutName;
            public string BlockName;
            public Point2d Dimensions;
            public Handle Handle;

            public BlockData(Layout Layout, BlockReference BlockReference)
            {
                LayoutName = Layout.LayoutName;
                BlockName = BlockReference.Name;
                Dimensions = new Point2d(2.0, 1.0);
                // The handle is kept so the same reference can be looked up again later in another
                // opened copy of the drawing.
                Handle = BlockReference.Handle;
            }
        }
    }
}

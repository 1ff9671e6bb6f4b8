using System.Collections.Generic;
using System.Linq;

namespace Brimeto.faCADes_lib
{
	/// <summary>
	/// Base class with no behaviour. Its virtual members return empty results or do nothing, so the
	/// library runs without a CAD front end, and a front end overrides what it supports.
	/// </summary>
	public class DummyGUI
	{
		// DFP
		public const string dfpBlockNameLegacy = "dfp";
		public const string dfpAccessoryNameSingleLegacy = "dfp_single";
		/// <summary>
		/// Holds the same value as dfpBlockNameLegacy.
		/// </summary>
		public const string dfpAccessoryNameUnionLegacy = "dfp";

		// FP
		public const string fpBlockNameLegacy = "fp";

		// GP
		public const string gpBlockNameLegacy = "gp";

		public const string frameA3BlockName = "FRAME_A3";
		public const string frameA2BlockName = "FRAME_A2";
		public const string frameA1BlockName = "FRAME_A1";
		public const string frameBlockNamePrefix = "FRAME_";
		public const string frameTXTBlockName = "FRAME_TXT";
		public const string frameTXTVerticalBlockName = "FRAME_TXT_VERTICAL";

		/// <summary>
		/// Tries to get available data from the current GUI selection.
		/// </summary>
		public virtual GUIData GetDataFromSelection(SystemConfiguration systemConfiguration, bool selectAll = false)
		{
			// Returns empty collections rather than null, so callers can iterate without checking.
			return new GUIData();
		}

		/// <summary>
		/// Tries to select pieces from the selected area.
		/// </summary>
		public virtual IEnumerable<Polygon> SelectPieces(SystemConfiguration systemConfiguration)
		{
			return new Polygon[0];
		}

		/// <summary>
		/// Draw construction page artwork.
		/// </summary>
		public virtual void DrawDefinitionLines(DataModel dataModel, AbstractFacade facade)
		{ }

		/// <summary>
		/// Calls the per-facade overload for each facade, so an override of that one is enough to
		/// draw every facade.
		/// </summary>
		public virtual void DrawDefinitionLines(DataModel dataModel)
		{
			foreach (var facade in dataModel.Facades)
			{
				DrawDefinitionLines(dataModel, facade);
			}
		}

		/// <summary>
		/// Draws the provided facades, holes and generic structure.
		/// </summary>
		public virtual void DrawFacades(DataModel dataModel, IEnumerable<Polygon> facades, IEnumerable<Polygon> holes)
		{ }

		/// <summary>
		/// Draws the pieces from the supplied calculation instance.
		/// </summary>
		public virtual void DrawPieces(DataModel dataModel, AbstractCalculation calculation)
		{ }

		/// <summary>
		/// Draws the supplied pieces.
		/// </summary>
		public virtual void DrawPieces(DataModel dataModel, IEnumerable<Piece> pieces)
		{ }

		/// <summary>
		/// Generates and draws the hardware topography and wiring scheme listings.
		/// </summary>
		public virtual void DrawProfileDetails(DataModel dataModel, Dictionary<ListingAccessory, IEnumerable<FactoryProfile>> factoryProfiles)
		{ }

		/// <summary>
		/// Regen the CAD drawing.
		/// </summary>
		public virtual void RegenAll() { }

		/// <summary>
		/// Forwards the previewed facade to the GUI thread.
		/// </summary>
		public virtual void PreviewFacade(AbstractFacade facade) { }

		/// <summary>
		/// Inform the GUI about a last drawn facade bounds.
		/// </summary>
		public virtual void ShowObject(BoundingBox bbox) { }

		/// <summary>
		/// Generate the drafts based on the current dataModel and send the information to after generate.
		/// </summary>
		public virtual void GenerateDrafts(DataModel dataModel, bool isStructure) { }

		/// <summary>
		/// Gets the requested temp file path, with the desired file extension.
		/// </summary>
		public virtual string GetReportFilePath(string extension)
		{
			// GetTempFileName creates a zero-byte file. Moving it to the new extension keeps the
			// path in use, and the file stays on disk for the caller.
			string tempFile = System.IO.Path.GetTempFileName();
			string fileNameReport = System.IO.Path.ChangeExtension(tempFile, extension);
			System.IO.File.Move(tempFile, fileNameReport);
			return fileNameReport;
		}

		/// <summary>
		/// Executed before the actual script starts, to get the required user input and selection.
		/// </summary>
		public virtual void GetFacadeData(DataModel dataModel, AbstractFacade facade)
		{ }

		/// <summary>
		/// Executed when the script is initially executed, load the basic configuration and ask for required data.
		/// </summary>
		public virtual void PrepareData(DataModel dataModel)
		{ }

		/// <summary>
		/// Assign final and valid values after the script has finished they execution.
		/// This method is leveraged to open generated documents.
		/// </summary>
		public virtual void ReleaseData(DataModel dataModel)
		{ }

		/// <summary>
		/// Final setup and adjustments on the created model.
		/// </summary>
		public virtual void InitialSetup(DataModel dataModel)
		{ }

		public virtual void DrawStructure(DataModel dataModel)
		{ }

		/// <summary>
		/// Create the pdf output.
		/// </summary>
		public virtual string ProducePDFs(DataModel dataModel)
		{
			// Null means no PDF was produced.
			return null;
		}

		#region Data object.
		public class GUIData
		{
			public IList<Polygon> Polygons { get; set; } = new List<Polygon>();
			/// <summary>
			/// Duplicates are found with DefinitionLine equality, so cut lines at the same position
			/// collapse into one.
			/// </summary>
			public HashSet<DefinitionLine> DefinitionLines { get; set; } = new HashSet<DefinitionLine>();
		}
		#endregion
	}
}

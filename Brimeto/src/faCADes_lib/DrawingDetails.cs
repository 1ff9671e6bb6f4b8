/*
 * Data objects for drafting output: a scale ratio, a draft sheet that maps its size to the nearest
 * standard paper, and title-block settings. The PropertyChanged attribute has change notifications
 * woven into the properties, so the user interface can bind to them.
 */
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brimeto.faCADes_lib
{
	[AddINotifyPropertyChangedInterface]
	public class DraftScale
	{
		public int Top { get; set; } = 1;

		public int Bottom { get; set; } = 1;

		/// <summary>
		/// A zero denominator falls back to 1 instead of dividing. For example, 1/50 gives 0.02 and
		/// its InverseValue gives 50.
		/// </summary>
		public double Value { get { return (!Utils.AreEqual(Bottom, 0, 0)) ? 1.0 * Top / Bottom : 1; } }

		public double InverseValue { get { return (!Utils.AreEqual(Top, 0, 0)) ? 1.0 * Bottom / Top : 1; } }

		public override string ToString()
		{
			return String.Format("{0}/{1}", Top, Bottom);
		}
	}

	[AddINotifyPropertyChangedInterface]
	public class Draft
	{
		public string Path { get; set; }

		public PaperSize PaperSize
		{
			get
			{
				// Recomputed on each read from the current Width and Height, through
				// PaperSize.FromSize.
				return PaperSize.FromSize(Width, Height);
			}
		}

		/// <summary>
		/// The defaults 420 x 297 match the A3 entry in PaperSize.StandardPapers.
		/// </summary>
		public double Width { get; set; } = 420;

		public double Height { get; set; } = 297;

		public double Depth { get; set; } = 0;

		public string Name { get { return SanitizeName(Path); } }

		/// <summary>
		/// Null or whitespace paths give an empty name. Otherwise the file name is taken without
		/// directory and extension.
		/// </summary>
		private static string SanitizeName(string path)
		{
			if (String.IsNullOrWhiteSpace(path))
				return "";
			else
				return System.IO.Path.GetFileNameWithoutExtension(path);
		}

		public static List<DraftScale> StandardScales { get; private set; } = new List<DraftScale>
		{
			new DraftScale { Top = 1, Bottom = 20 },
			new DraftScale { Top = 1, Bottom = 25 },
			new DraftScale { Top = 1, Bottom = 50 },
			new DraftScale { Top = 1, Bottom = 100 },
			new DraftScale { Top = 1, Bottom = 150 },
			new DraftScale { Top = 1, Bottom = 200 },
			new DraftScale { Top = 1, Bottom = 250 },
		};
	}

	[AddINotifyPropertyChangedInterface]
	public class DraftingSettings
	{
		public string Project { get; set; }

		/// <summary>
		/// A template with brace-delimited placeholders, not final text.
		/// </summary>
		public string Title { get; set; } = "{name} - {type}";

		public string Client { get; set; }

		public string Location1 { get; set; }

		public string Location2 { get; set; }

		/// <summary>
		/// Defaults to the moment the settings object is created.
		/// </summary>
		public DateTime Date { get; set; } = System.DateTime.Now;

		public string Drafter { get; set; }
	}
}

/*
 * Holds the listing settings of a system as a collection of named variants that share one
 * accessory list read from a text file. The public constructor reads that file, copies the
 * system's company settings into a static field, and creates a variant with an empty name, which
 * MainVariant returns as the first entry. AddVariant returns an existing variant of the same name
 * instead of adding a duplicate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Linq;
using PropertyChanged;


namespace Brimeto.faCADes_lib {
	public class ListingSettingsContainer : INotifyPropertyChanged {
		/// <summary>
		/// Static, so each newly constructed container overwrites the value seen by all instances.
		/// </summary>
		internal static GenericCompanySettings CompanySettings;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		ObservableCollection<ListingVariantSettings>
		_listingVariants = new ObservableCollection<ListingVariantSettings>();
		public ObservableCollection<ListingVariantSettings> ListingVariants {
			get => _listingVariants;
			private set {
				if(Equals(_listingVariants, value)) return;
				_listingVariants = value;
				RaisePropertyChanged(nameof(MainVariant));
				RaisePropertyChanged(nameof(ListingVariants));
			}
		}
		List<ListingAccessory> accessories;
		public ListingVariantSettings MainVariant {
			// First() throws on an empty collection; the public constructor adds the empty-named
			// variant, but the parameterless one does not.
			get => ListingVariants.First();
		}
		public ListingVariantSettings GetVariant(string variant) {
			return ListingVariants.FirstOrDefault(v => v.Variant == variant);
		}
		public ListingVariantSettings AddVariant(SystemConfiguration system, string variant) {
			ListingVariantSettings lv = ListingVariants.FirstOrDefault(v => v.Variant == variant);
			if(lv == null) {
				// Each new variant is passed the container's accessory list.
				lv = new ListingVariantSettings(system, variant, accessories);
				ListingVariants.Add(lv);
			}
			return lv;
		}

		ListingSettingsContainer() { }
		public ListingSettingsContainer(SystemConfiguration system, string listing_file) {
			accessories = ReadAccessories(listing_file);
			CompanySettings = system.CompanySettings;
			AddVariant(system, "");
		}

		static List<ListingAccessory> ReadAccessories(string filePath) {
			var accessories = new List<ListingAccessory>();
			using(var reader = File.OpenText(filePath)) {
				String line;
				line = reader.ReadLine();	// Skip headline
				// Every following line, blank ones included, becomes one accessory; a file with
				// only a headline gives an empty list.
				line = reader.ReadLine();
				while(line != null) {
					accessories.Add(new ListingAccessory(line));
					line = reader.ReadLine();
				}
			}
			return accessories;
		}
	}
}

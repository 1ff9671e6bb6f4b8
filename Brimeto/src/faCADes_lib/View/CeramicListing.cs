/*
 * Code-behind for a profile listing control. It registers a centred column-header style and sends
 * a variant tab control back to its first tab whenever a bound value updates. Each time the data
 * context changes, it rebuilds a two-column grid with one row per company profile name. Each row
 * holds a label and a combo box bound to the main variant's profile entry for the same cut key.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Brimeto.AuthAPI.View;

namespace Brimeto.faCADes_lib.View {
    /// <summary>
    /// Interaction logic for CeramicListing.xaml
    /// </summary>
    public partial class CeramicListing : UserControl {
        public CeramicListing() {
            NORRALINResources.InitialiseResources(Resources);
            // The style is added before InitializeComponent so that a markup reference to the key
            // "CenterGridHeaderStyle" can resolve. Resources.Add throws if that key is already
            // present.
            var dgStyle = new Style(typeof(DataGridColumnHeader));
            dgStyle.Setters.Add(new Setter(HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            Resources.Add("CenterGridHeaderStyle", dgStyle);
            InitializeComponent();
        }
        
        /// <summary>
        /// Every source-to-target update on the tab control resets the selection to the first tab.
        /// </summary>
        private void VariantTabControl_TargetUpdated(object sender, DataTransferEventArgs e) {
            VariantTab.SelectedIndex = 0;
        }

        public void ProfileListingGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Clearing first stops repeated context changes from stacking duplicate rows. A null
            // or non-DataModel context leaves the grid empty.
            ProfileListingGrid.RowDefinitions.Clear();
            ProfileListingGrid.Children.Clear();
            if (!(DataContext is DataModel dataModel)) return;
            
            foreach (var entry in dataModel.SystemConfiguration.CompanySettings.ProfileNames) {
                var label = new Border();
                // The current row count is the index of the row added further down. For example,
                // the third entry puts both of its borders in row 2.
                label.SetValue(Grid.RowProperty, ProfileListingGrid.RowDefinitions.Count);
                label.Child = new TextBlock {
                  Text = entry.Value
                };
            
                var selector = new Border();
                var combobox = new ComboBox {
                    DisplayMemberPath = "ProfileString"
                };
                // Both bindings use the same GetProfileByCut result as their source.
                // FilteredCandidates fills the list, and Selected holds the chosen item.
                combobox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding {
                    Path = new PropertyPath("FilteredCandidates"),
                    Source = dataModel.ListingSettingsContainer.MainVariant.GetProfileByCut(entry.Key)
                });
                combobox.SetBinding(Selector.SelectedItemProperty, new Binding {
                    Path = new PropertyPath("Selected"),
                    Source = dataModel.ListingSettingsContainer.MainVariant.GetProfileByCut(entry.Key)
                });
                selector.Child = combobox;
                selector.SetValue(Grid.RowProperty, ProfileListingGrid.RowDefinitions.Count);
                selector.SetValue(Grid.ColumnProperty, 1);
                ProfileListingGrid.RowDefinitions.Add(new RowDefinition());
                
                ProfileListingGrid.Children.Add(label);
                ProfileListingGrid.Children.Add(selector);
            }
        }
    }
}

/*
 * Code-behind for a user control that passes its resource dictionary to NORRALINResources before
 * InitializeComponent, so markup lookups find them.
 */
using System.Windows.Controls;
using Brimeto.AuthAPI.View;

namespace Brimeto.faCADes_lib.View {
    /// <summary>
    /// Interaction logic for FacadeDrafting.xaml
    /// </summary>
    public partial class FacadeDrafting : UserControl {
        public FacadeDrafting() {
            NORRALINResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}

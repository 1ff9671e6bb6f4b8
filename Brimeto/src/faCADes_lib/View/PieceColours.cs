/*
 * Code-behind for a user control that gives its resource dictionary to NORRALINResources before
 * InitializeComponent builds the markup.
 */
using System.Windows.Controls;
using Brimeto.AuthAPI.View;

namespace Brimeto.faCADes_lib.View {
    /// <summary>
    /// Interaction logic for PieceColours.xaml
    /// </summary>
    public partial class PieceColours : UserControl {
        public PieceColours() {
            NORRALINResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}

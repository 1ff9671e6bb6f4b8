/*
 * Code-behind for a user control that hands its resource dictionary to
 * NORRALINResources.InitialiseResources before building its markup.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.AuthAPI.View;

namespace Brimeto.faCADes_lib.View {
    /// <summary>
    /// Interaction logic for Calculation.xaml
    /// </summary>
    public partial class Calculation : UserControl {
        public Calculation() {
            // This runs before InitializeComponent so that anything placed in Resources exists
            // when StaticResource lookups in the markup resolve.
            NORRALINResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}

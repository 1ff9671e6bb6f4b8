/*
 * Code-behind for a user control that gives its resource dictionary to NORRALINResources before
 * InitializeComponent builds the markup.
 */
using System.Windows.Controls;
using Brimeto.AuthAPI.View;

namespace Brimeto.faCADes_lib.View {
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : UserControl {
        public Configuration() {
            NORRALINResources.InitialiseResources(Resources);
            InitializeComponent();
        }
    }
}

/*
 * A WPF user control exposing a bindable ShowStructureData flag, false by default, which its XAML
 * can use.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.AuthAPI.View;

namespace Brimeto.faCADes_lib.View
{
    /// <summary>
    /// Lógica de interacción para SystemInformation.xaml
    /// </summary>
    public partial class SystemInformation : UserControl
    {
        public static readonly DependencyProperty ShowStructureDataProperty = DependencyProperty.Register("ShowStructureData", typeof(bool), typeof(SystemInformation), new PropertyMetadata(false));

        public SystemInformation()
        {
            // Shared resources are loaded into this control's dictionary before
            // InitializeComponent parses the XAML, so that resource lookups in the markup can
            // resolve.
            NORRALINResources.InitialiseResources(this.Resources);

            InitializeComponent();
        }

        public bool ShowStructureData
        {
            get { return (bool)GetValue(ShowStructureDataProperty); }
            set { SetValue(ShowStructureDataProperty, value); }
        }
    }
}

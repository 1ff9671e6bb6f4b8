/*
 * User control code-behind that prepares its own resources, then loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaktionslogik für AppIsOutdatedDialog.xaml
    /// </summary>
    public partial class AppIsOutdatedDialog : UserControl
    {
        public AppIsOutdatedDialog()
        {
            // Runs first so these resources already exist when the markup loads.
            NORRALINResources.InitialiseResources(base.Resources);
            InitializeComponent();
        }
    }
}

/*
 * Code-behind of a user control that fills its resource dictionary and then loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaktionslogik für FlowProcessing.xaml
    /// </summary>
    public partial class FlowProcessing : UserControl
    {
        public FlowProcessing()
        {
            NORRALINResources.InitialiseResources(base.Resources);
            InitializeComponent();
        }
    }
}

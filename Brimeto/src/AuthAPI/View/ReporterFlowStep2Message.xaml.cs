/*
 * Code-behind of a user control that prepares its resource dictionary and then loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaktionslogik für ReporterFlowStep2Message.xaml
    /// </summary>
    public partial class ReporterFlowStep2Message : UserControl
    {
        public ReporterFlowStep2Message()
        {
            // Comes first so these resources exist when the markup loads.
            NORRALINResources.InitialiseResources(base.Resources);
            InitializeComponent();
        }
    }
}

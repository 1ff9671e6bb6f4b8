/*
 * Code-behind of a user control that prepares its resource dictionary and then loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaktionslogik für ReporterFlowStep1Email.xaml
    /// </summary>
    public partial class ReporterFlowStep1Email : UserControl
    {
        public ReporterFlowStep1Email()
        {
            // Comes first so these resources exist when the markup loads.
            NORRALINResources.InitialiseResources(base.Resources);
            InitializeComponent();
        }
    }
}

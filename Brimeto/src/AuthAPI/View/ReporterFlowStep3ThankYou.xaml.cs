/*
 * Code-behind of a user control that fills its resource dictionary before loading its XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaktionslogik für ReporterFlowStep3ThankYou.xaml
    /// </summary>
    public partial class ReporterFlowStep3ThankYou : UserControl
    {
        public ReporterFlowStep3ThankYou()
        {
            NORRALINResources.InitialiseResources(base.Resources);
            InitializeComponent();
        }
    }
}

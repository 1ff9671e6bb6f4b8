using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaction logic for TrialFlowAvailable.xaml
    /// </summary>
    public partial class TrialFlowAvailable : UserControl
    {
        /// <summary>
        /// Code-behind of a user control that readies its resource dictionary before loading its
        /// XAML layout.
        /// </summary>
        public TrialFlowAvailable()
        {
            NORRALINResources.InitialiseResources(base.Resources);
            InitializeComponent();
        }
    }
}

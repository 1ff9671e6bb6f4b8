/*
 * Code-behind of the token step control, which sets up its resources and then loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaktionslogik für LoginFlowStep2Token.xaml
    /// </summary>
    public partial class LoginFlowStep2Token : UserControl
    {
        public LoginFlowStep2Token()
        {
            // Called before InitializeComponent so its resources are present when the markup
            // loads.
            NORRALINResources.InitialiseResources(base.Resources);
            InitializeComponent();
        }
    }
}

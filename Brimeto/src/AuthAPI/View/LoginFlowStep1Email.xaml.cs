/*
 * Email step control that, once loaded, sends any focus it gets to its email text box.
 */
using Brimeto.AuthAPI.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Interaktionslogik für LoginFlowStep1Email.xaml
    /// </summary>
    public partial class LoginFlowStep1Email : UserControl
    {
        public LoginFlowStep1Email()
        {
            NORRALINResources.InitialiseResources(base.Resources);
            InitializeComponent();

            this.GotFocus += LoginFlowStep1Email_GotFocus;
        }

        private void LoginFlowStep1Email_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from child elements, so focus landing anywhere inside ends up on
            // the text box within the enclosing focus scope.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), LoginFlowStep1EmailTextBox);
        }
    }
}

/*
 * Sets a new LoginFlowModel as the data context and builds a StackPanel style before loading the
 * XAML. Each panel using it is collapsed unless the converter matches the model's Status with the
 * panel's Tag. Keyboard focus moves to LoginFlowStep1Container when that element becomes visible.
 * After loading, the model is moved to the Email step.
 */
using Brimeto.AuthAPI.View.Converter;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// Hauptklasse + WPF UI-Collection
    /// </summary>
    public partial class LoginFlowDialog : UserControl
    {
        /// <summary>
        /// Null when the DataContext is anything other than a LoginFlowModel.
        /// </summary>
        private LoginFlowModel? Model => this.DataContext as LoginFlowModel;

        public LoginFlowDialog()
        {
            this.DataContext = new LoginFlowModel();
            NORRALINResources.InitialiseResources(base.Resources);
            
            Style style = new(typeof(StackPanel));
            style.Setters.Add(new Setter(HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Stretch));
            style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            MultiBinding multi_binding = new()
            {
                Converter = new EqualityConverter()
            };
            multi_binding.Bindings.Add(new Binding("Status")
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            multi_binding.Bindings.Add(new Binding("Tag")
            {
                RelativeSource = RelativeSource.Self
            });
            DataTrigger trigger = new()
            {
                Value = true,
                Binding = multi_binding
            };
            trigger.Setters.Add(new Setter(VisibilityProperty, Visibility.Visible));
            style.Triggers.Add(trigger);
            DataTrigger step1email_trigger = new()
            {
                Value = true,
                Binding = new Binding("IsVisible")
                {
                    ElementName = nameof(LoginFlowStep1Container),
                }
            };
            // A Binding with only ElementName and no path yields the named element itself, so that
            // element becomes the focused element.
            step1email_trigger.Setters.Add(new Setter(FocusManager.FocusedElementProperty, new Binding()
            {
                ElementName = nameof(LoginFlowStep1Container)
            }));
            style.Triggers.Add(step1email_trigger);
            base.Resources.Add("LoginFlowStateStyle", style);
            InitializeComponent();

            // The model starts at Processing, and this switches the dialog to the first step. The
            // ! relies on the DataContext still being the model set above.
            this.Model!.Status = LoginFlowState.Email;
        }
    }
}

/*
 * Before loading its markup, builds two resources in code. The first, GUIStateStyle, is a panel
 * style that keeps a panel collapsed unless the converter matches the data context's
 * Application.GUIStatus with the panel's own Tag. The second is a window button style derived from
 * an existing one. Clicking the help button opens a context menu taken from resources.
 */
using Brimeto.AuthAPI.Util;
using Brimeto.AuthAPI.View.Converter;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using static Brimeto.AuthAPI.UserStatus.Status;

namespace Brimeto.AuthAPI.View
{
    /// <summary>
    /// This class is completely overlayed above the UI of the current application and lets the user
    /// mostly interact with our buttons. Multiple states represent our different API availabiities!
    /// </summary>
    public partial class LicenseWindowDecorator : UserControl
    {
        public LicenseWindowDecorator()
        {
            NORRALINResources.InitialiseResources(base.Resources);
            // Panels using this style stay collapsed by default; the trigger below makes them
            // visible only while the converter returns true.
            Style style = new(typeof(Panel));
            style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            MultiBinding multi_binding = new()
            {
                Converter = new EqualityConverter()
            };
            multi_binding.Bindings.Add(new Binding("Application.GUIStatus")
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
            // Added before InitializeComponent so markup that refers to these keys can resolve
            // them while loading.
            base.Resources.Add("GUIStateStyle", style);
            // FindResource throws when the base key cannot be found, so the base style must be
            // reachable at this point.
            Style button_style = new(typeof(Button), (base.FindResource("Brimeto.WindowButton.Normal") as Style)!);
            base.Resources.Add("Brimeto.LicenseWindowDecorator.WindowButtonStyle.Normal", button_style);

            InitializeComponent();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Marks the routed Click event as handled so it stops bubbling to parent elements.
            e.Handled = true;
            if (HelpButton.TryFindResource("HelpMenuResource") is not ContextMenu menu)
                return;
            // A ContextMenu lives outside the visual tree and does not inherit the button's
            // DataContext, so the DataContext is copied for the menu's bindings.
            menu.DataContext = HelpButton.DataContext;
            menu.Style = this.TryFindResource("BrimetoMenuStyle") as Style;
            menu.Background = this.TryFindResource("BrimetoBackgroundBrush") as Brush;
            menu.IsOpen = true;
        }
    }
}

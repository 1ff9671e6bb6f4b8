/*
 * Wraps a MaterialDesign DialogHost so that code on any thread can show dialogs and read or set
 * whether a dialog is open, with every touch of the control passed through the host's dispatcher.
 * The generic ShowDialog builds the content on the UI thread and then hands it to the object
 * overload, which shows it through DialogHostEx. DialogHost must be assigned before any member is
 * used.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Brimeto.AuthAPI
{
    public class NORRALINDialogHost
    {
        internal MaterialDesignThemes.Wpf.DialogHost DialogHost { get; set; }

        public async Task ShowDialog<T>(object? dataContext= null) where T : UserControl, new()
        {
            // The control is created inside the dispatcher call because a UserControl must be
            // built on the UI thread, and awaiting it ensures newControl is set before the last
            // call.
            T? newControl = null;
            if( dataContext!=null)
                await this.DialogHost.Dispatcher.BeginInvoke(() =>
                {
                    newControl = new T();
                    newControl.DataContext = dataContext;
                });
            else
                await this.DialogHost.Dispatcher.BeginInvoke(() => 
                {
                    newControl = new T();
                });
            
            
            await ShowDialog(newControl);            
        }

        public async Task ShowDialog(object content)
        {
            await this.DialogHost.Dispatcher.BeginInvoke(() =>MaterialDesignThemes.Wpf.DialogHostEx.ShowDialog(this.DialogHost,content));            
            
        }

        public bool IsOpen
        {
            get {
                // CheckAccess is true only on the dispatcher's thread; from any other thread,
                // Invoke blocks until the UI thread has read the value.
                if (!this.DialogHost.Dispatcher.CheckAccess())
                {
                    return this.DialogHost.Dispatcher.Invoke(() => this.DialogHost.IsOpen);
                }
                else   
                    return this.DialogHost.IsOpen;
            }
            set
            {
                // The setter follows the same thread rule as the getter.
                if (!this.DialogHost.Dispatcher.CheckAccess())
                {
                    this.DialogHost.Dispatcher.Invoke(() => this.DialogHost.IsOpen = value);
                }
                else
                {
                    this.DialogHost.IsOpen = value;
                }
                
            }
        }
    }
}

/*
 * Code-behind for the main window, which takes its text culture from the current input language.
 * On load it wires up the DataModel found in DataContext: collection synchronization, a
 * close-request event, the snackbar queue, a license check and a GUI helper. When the window
 * closes, the event hookup is removed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Brimeto.AuthAPI;
using Brimeto.AuthAPI.View;
using MaterialDesignThemes.Wpf;
using NLog;

namespace Brimeto.faCADes_lib.View; 
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow {
    private LeaseManagerGUIHelper LeaseManagerGUIHelper;
	
    public MainWindow() {
        NORRALINResources.InitialiseResources(Resources);
        Texts.Culture = System.Windows.Input.InputLanguageManager.Current.CurrentInputLanguage;
        Language = XmlLanguage.GetLanguage(Texts.Culture.IetfLanguageTag);
        InitializeComponent();
    }

    public DataModel DataModel => (DataModel) DataContext;
    
    private void Window_Loaded(object sender, RoutedEventArgs e) {
        // Using the collection as its own lock allows it to change off the UI thread while it is
        // bound.
        BindingOperations.EnableCollectionSynchronization(DataModel.AvailableConfigurations, DataModel.AvailableConfigurations);
        DataModel.ClosingOperation += DataModel_ClosingOperation;
        DataModel.NotificationQueue = NORRALINSnackbar.MessageQueue;
        DataModel.AppInfo.CheckLicense();
        LeaseManagerGUIHelper = new LeaseManagerGUIHelper(DataModel.AppInfo, this);
        LeaseManagerGUIHelper.LowResolutionScreensFix(this);
    }

    private void DataModel_ClosingOperation(object sender, EventArgs e) {
        // Dispatcher.Invoke runs Close on the UI thread even if the event is raised from another
        // thread.
        Dispatcher.Invoke(Close);
    }

    private void Window_Closed(object sender, EventArgs e) {
        // The model is captured before DataContext is cleared so that its event can still be
        // unsubscribed.
        var dataModel = DataModel;
        DataContext = null;
        LeaseManagerGUIHelper = null;
        dataModel.ClosingOperation -= DataModel_ClosingOperation;
        BindingOperations.DisableCollectionSynchronization(DataModel.AvailableConfigurations);
    }
}

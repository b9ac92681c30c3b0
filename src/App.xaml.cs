/*
 * Starts the WPF app by creating one serial port service, publishing it and a dialog service
 * through ServiceContainer, handing that same instance to the main window's view model, and
 * disposing it when the app exits.
 */
using System.Windows;
using LANLETIA.Service;
using LANLETIA.ViewModels;

namespace LANLETIA;

public partial class App : Application
{
    private SerialPortService? _serialPortService;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        _serialPortService = new SerialPortService();
        ServiceContainer.SerialService = _serialPortService;
        ServiceContainer.DialogService = new DialogService();

        var mainWindow = new MainWindow { DataContext = new MainViewModel(_serialPortService) };
        MainWindow = mainWindow;
        mainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _serialPortService?.Dispose();
        base.OnExit(e);
    }
}

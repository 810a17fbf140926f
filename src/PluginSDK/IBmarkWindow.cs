namespace Bmark.PluginSDK
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    // The main window as the application and plugins see it.
    public interface IBmarkWindow
    {
        event CancelEventHandler Closing;

        ObservableCollection<IBmarkCommand> MenuCommands { get; }

        ObservableCollection<IBmarkCommand> ToolbarCommands { get; }

        object ClientAreaControl { get; set; }

        string StatusBarText { get; set; }
    }
}

namespace Bmark.PluginSDK
{
    using System;
    using System.Collections.ObjectModel;

    // A menu or toolbar command: what the main window reads to build its items.
    public interface IBmarkCommand
    {
        event EventHandler Execute;

        string ID { get; }

        string Title { get; }

        string Description { get; }

        string Shortcut { get; }

        // A pack URI string, or null for none.
        object ImageSource { get; }

        bool ShowLabel { get; }

        bool IsSeparator { get; }

        bool IsCheckBox { get; }

        bool Checked { get; set; }

        bool Enabled { get; }

        bool Visible { get; }

        ObservableCollection<IBmarkCommand> Commands { get; }

        void DoExecute();

        IBmarkCommand Find(string pID);
    }
}

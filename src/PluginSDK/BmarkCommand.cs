/*
 * Is the object behind each menu item, toolbar button and sub-menu: it holds display properties, a
 * tree of child commands searched by ID, and an Execute event that DoExecute raises. Title,
 * ImageSource, Checked, Enabled and Visible announce each set through PropertyChanged; the other
 * properties announce nothing, so a listener does not see later changes to them.
 */
namespace Bmark.PluginSDK
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public class BmarkCommand : IBmarkCommand, INotifyPropertyChanged
    {
        private string mTitle;
        private object mImageSource;
        private bool mChecked;
        /// <summary>
        /// Enabled and Visible start true, so a new command shows and runs unless told otherwise.
        /// </summary>
        private bool mEnabled = true;
        private bool mVisible = true;

        public BmarkCommand(string pID, string pTitle)
        {
            this.ID = pID;
            this.mTitle = pTitle;
            this.Description = string.Empty;
            this.Shortcut = string.Empty;
            // Each command starts with an empty child list, which Find walks.
            this.Commands = new ObservableCollection<IBmarkCommand>();
        }

        public event EventHandler Execute;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ID { get; private set; }

        public string Description { get; set; }

        public string Shortcut { get; set; }

        public bool ShowLabel { get; set; }

        public bool IsSeparator { get; set; }

        public bool IsCheckBox { get; set; }

        public ObservableCollection<IBmarkCommand> Commands { get; set; }

        public string Title
        {
            get { return this.mTitle; }
            set { this.mTitle = value; this.OnPropertyChanged("Title"); }
        }

        // The main window listens for "Image" when the image changes.
        public object ImageSource
        {
            get { return this.mImageSource; }
            set { this.mImageSource = value; this.OnPropertyChanged("Image"); }
        }

        // Every set is announced, so a listener applies the value even when it is unchanged.
        public bool Checked
        {
            get { return this.mChecked; }
            set { this.mChecked = value; this.OnPropertyChanged("Checked"); }
        }

        public bool Enabled
        {
            get { return this.mEnabled; }
            set { this.mEnabled = value; this.OnPropertyChanged("Enabled"); }
        }

        public bool Visible
        {
            get { return this.mVisible; }
            set { this.mVisible = value; this.OnPropertyChanged("Visible"); }
        }

        // Searches a list of commands and their sub-commands at any depth; null when absent.
        public static IBmarkCommand Find(IEnumerable<IBmarkCommand> pCommands, string pID)
        {
            // Depth first in list order: each command is tested before its children, so when two
            // share an ID the first one reached is returned, and a parent wins over its own child.
            foreach (IBmarkCommand command in pCommands)
            {
                if (command.ID == pID)
                {
                    return command;
                }
                IBmarkCommand found = command.Find(pID);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public IBmarkCommand Find(string pID)
        {
            // Looks only among the children, never at this command's own ID.
            return Find(this.Commands, pID);
        }

        public void DoExecute()
        {
            // A checkbox flips first, so the handlers read its new state.
            if (this.IsCheckBox)
            {
                this.Checked = !this.Checked;
            }
            // Copied so that a handler removed meanwhile cannot leave a null to call; with no
            // handlers, only the checkbox flip happens.
            EventHandler handler = this.Execute;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnPropertyChanged(string pName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(pName));
            }
        }
    }
}

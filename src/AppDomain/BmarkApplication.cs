/*
 * Keeps the program's saved state, licence status, log, update check and batch-call routing behind
 * IBmarkApplication. The constructor opens an appending log and reads one XML file holding
 * settings and key-value state. SetState, Deactivate and Unload each write the whole file back, so
 * edits to Data.Settings are kept only once one of them runs. Each start of an unactivated copy
 * counts one trial run, and TrialLock, Activate and BackgroundCheckActivation read or change the
 * stored key.
 */
namespace Bmark.AppDomain
{
    using Bmark.PluginSDK;
    using Bmark.PluginSDK.Batch;
    using Cylerio.Support;
    using NETXPF.Library;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Windows;
    using System.Xml.Serialization;

    public class BmarkApplication : CylerioApplication, IBmarkApplication
    {
        // How many times an unactivated copy may be started.
        public const int TrialRuns = 30;

        private const string TrialRunsUsedKey = "TrialRunsUsed";
        private const string ActivationKey = "ActivationKey";

        private readonly IBmarkWindow mWindow;
        private readonly string mStatePath;
        private readonly StateFile mStore;
        /// <summary>
        /// Its Settings is the same object as mStore.Settings, so changes made through Data are
        /// written by the next Save.
        /// </summary>
        private readonly BmarkData mData;
        private readonly StreamWriter mLog;

        public BmarkApplication(IBmarkWindow pWindow)
        {
            this.mWindow = pWindow;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bmark");
            Directory.CreateDirectory(folder);
            // AutoFlush puts each line in the file at once, and ReadWrite sharing lets others open
            // the log while this copy writes to it.
            this.mLog = new StreamWriter(new FileStream(Path.Combine(folder, "Bmark.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };

            // State and settings share one file, read back on the next start.
            this.mStatePath = Path.Combine(folder, "Bmark.xml");
            this.mStore = new StateFile();
            if (File.Exists(this.mStatePath))
            {
                using (FileStream stream = File.OpenRead(this.mStatePath))
                {
                    this.mStore = (StateFile)new XmlSerializer(typeof(StateFile)).Deserialize(stream);
                }
            }
            this.mData = new BmarkData() { Settings = this.mStore.Settings };

            // Each start of an unactivated copy uses one trial run.
            if (this.IsActivated == false)
            {
                // Example: a first start finds no entry, reads the default 0 and stores 1;
                // SetState saves at once, so the count is kept even if Unload never runs.
                this.SetState(TrialRunsUsedKey, (int)this.GetState(TrialRunsUsedKey, 0) + 1);
            }
        }

        // Raised for a batch call that no window command has, and to close after an update is accepted.
        public event BatchCallEventHandler BatchCall;

        // This build is a release, not a beta.
        public bool Beta
        {
            get { return false; }
        }

        public Version CurrentVersion
        {
            get { return typeof(BmarkApplication).Assembly.GetName().Version; }
        }

        public BmarkData Data
        {
            get { return this.mData; }
        }

        public bool IsActivated
        {
            // Only the presence of a non-null key counts; the key is not checked with the licence
            // server here.
            get { return this.GetState(ActivationKey, null) != null; }
        }

        public int TrialRunsRemaining
        {
            // Example: with 31 runs used, 30 - 31 is -1, which is raised to 0.
            get { return Math.Max(0, TrialRuns - (int)this.GetState(TrialRunsUsedKey, 0)); }
        }

        public override void WriteLog(string pMessage)
        {
            this.mLog.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + pMessage);
        }

        public override void Notify(string pMessage)
        {
            MessageBox.Show(pMessage, "Bmark", MessageBoxButton.OK);
        }

        public virtual bool NotifyAsk(string pMessage)
        {
            return MessageBox.Show(pMessage, "Bmark", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        public object GetState(string pKey, object pDefault)
        {
            StateEntry entry = this.mStore.State.Find(e => e.Key == pKey);
            return entry == null ? pDefault : entry.Value;
        }

        public void SetState(string pKey, object pValue)
        {
            // Removing every old entry first keeps one entry per key, which the Find in GetState
            // relies on; the file is rewritten on each call.
            this.mStore.State.RemoveAll(e => e.Key == pKey);
            this.mStore.State.Add(new StateEntry() { Key = pKey, Value = pValue });
            this.Save();
        }

        public bool TrialLock()
        {
            // False lets the feature run, while activated or while any run remains; true means the
            // caller must stop, and the user has already been told.
            if (this.IsActivated || this.TrialRunsRemaining > 0)
            {
                return false;
            }
            this.Notify("Your trial period for Bmark has expired! Please purchase an activation key to continue using this feature.");
            return true;
        }

        // Null while another copy of the program runs; else the text that follows the thank-you notice.
        public string Activate(string pKey)
        {
            // The count includes this process, so more than one means another process with the
            // same name is running.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                return null;
            }
            if (LicenseServer.Validate(pKey) == false)
            {
                this.WriteLog("Activation key refused");
                // The two line breaks set this text apart from the notice it follows; success
                // returns an empty string so nothing is added.
                return Environment.NewLine + Environment.NewLine + "The activation key was not accepted, so this copy is not activated.";
            }
            this.SetState(ActivationKey, pKey);
            this.WriteLog("Activation key accepted");
            return string.Empty;
        }

        public void Deactivate()
        {
            // With the entry gone, GetState returns its null default, so IsActivated turns false.
            this.mStore.State.RemoveAll(e => e.Key == ActivationKey);
            this.Save();
            this.WriteLog("Deactivated");
        }

        // Asks the licence server about the stored key again.
        public void BackgroundCheckActivation()
        {
            if (LicenseServer.Validate((string)this.GetState(ActivationKey, null)) == false)
            {
                this.Deactivate();
                this.Notify("The activation key of this copy was not accepted, so Bmark has been deactivated.");
            }
        }

        public void BackgroundCheckUpdates()
        {
            this.CheckUpdates(false);
        }

        // Only a check asked for from the menu says that nothing is new or that the check failed.
        public void CheckUpdates(bool pShowAlways)
        {
            Version latest;
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The downloaded text must be only a version number: Trim drops a trailing
                    // line break, so "1.3.0" plus a newline gives 1.3.0, and any other text makes
                    // the Version constructor throw into the catch below.
                    latest = new Version(client.DownloadString(this.Data.Settings.UpdateUrl).Trim());
                }
            }
            catch (Exception e)
            {
                this.WriteLog("Update check failed: " + e.ToString());
                if (pShowAlways)
                {
                    this.Notify("Bmark could not check for updates." + Environment.NewLine + Environment.NewLine + e.Message);
                }
                return;
            }
            if (latest > this.CurrentVersion)
            {
                if (this.NotifyAsk("Bmark " + latest.ToString() + " is available; this is version " + this.CurrentVersion.ToString() + "." + Environment.NewLine + Environment.NewLine + "Download it now?"))
                {
                    ProcessLaunch.Web("http://www.vendor.example/download.aspx");
                    // Raises BatchCall directly with the Exit ID rather than going through
                    // InvokeBatchCall, so no window command is executed here; closing is left to
                    // the event's listeners.
                    this.RaiseBatchCall(new Call() { Command = CommandID.Instance });
                }
            }
            else if (pShowAlways)
            {
                this.Notify("Bmark is up to date.");
            }
        }

        // Runs the window command with the call's ID; plugins hear the calls that none has.
        public void InvokeBatchCall(Call pCall)
        {
            this.WriteLog("Batch call: " + pCall.Command);
            IBmarkCommand command = BmarkCommand.Find(this.mWindow.MenuCommands, pCall.Command);
            if (command != null)
            {
                command.DoExecute();
            }
            else
            {
                // An unmatched ID is not an error: it goes to BatchCall's listeners, or to nobody
                // if none subscribed.
                this.RaiseBatchCall(pCall);
            }
        }

        // Finds the public plugin classes in the .dll files of the Plugins folder beside Bmark.exe.
        public void LoadPlugins()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(BmarkApplication).Assembly.Location), "Plugins");
            if (Directory.Exists(folder) == false)
            {
                return;
            }
            // Only the folder's top level is scanned; each plugin is created and added to
            // BmarkPlugins, but its Load is left for BmarkPlugins.LoadAll.
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetExportedTypes())
                {
                    if (type.IsClass && type.IsAbstract == false && typeof(IBmarkPlugin).IsAssignableFrom(type))
                    {
                        this.WriteLog("Plugin found: " + type.FullName);
                        // CreateInstance needs a public parameterless constructor.
                        BmarkPlugins.Add((IBmarkPlugin)Activator.CreateInstance(type));
                    }
                }
            }
        }

        public void Unload()
        {
            // Writes the settings and state to the file; once the log writer is closed, a later
            // WriteLog on this object would throw.
            this.Save();
            this.mLog.Close();
        }

        private void RaiseBatchCall(Call pCall)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            BatchCallEventHandler handler = this.BatchCall;
            if (handler != null)
            {
                handler(pCall);
            }
        }

        private void Save()
        {
            using (FileStream stream = File.Create(this.mStatePath))
            {
                new XmlSerializer(typeof(StateFile)).Serialize(stream, this.mStore);
            }
        }

        // What the state file holds; each value keeps the type it was stored with.
        public class StateFile
        {
            public StateFile()
            {
                this.Settings = new BmarkSettings();
                // XmlSerializer builds the object through this constructor, so these defaults
                // remain for any element the file lacks.
                this.State = new List<StateEntry>();
            }

            public BmarkSettings Settings { get; set; }

            public List<StateEntry> State { get; set; }
        }

        public class StateEntry
        {
            public string Key { get; set; }

            public object Value { get; set; }
        }
    }
}

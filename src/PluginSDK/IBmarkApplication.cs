namespace Bmark.PluginSDK
{
    using Bmark.PluginSDK.Batch;
    using System;

    // The application as the windows and plugins see it.
    public interface IBmarkApplication
    {
        bool Beta { get; }

        Version CurrentVersion { get; }

        BmarkData Data { get; }

        bool IsActivated { get; }

        void WriteLog(string pMessage);

        void Notify(string pMessage);

        bool NotifyAsk(string pMessage);

        object GetState(string pKey, object pDefault);

        void SetState(string pKey, object pValue);

        bool TrialLock();

        void InvokeBatchCall(Call pCall);
    }

    public class BmarkData
    {
        public BmarkSettings Settings { get; set; }
    }

    // The settings that Options and the update check use, kept with the state.
    public class BmarkSettings
    {
        public BmarkSettings()
        {
            this.DefaultHardDrive = 0;
            this.NumberOfPasses = 1;
            this.TestDuration = 30000;
            this.UpdateUrl = "http://www.vendor.example/version.txt";
        }

        // 0 is drive C, 1 is D.
        public int DefaultHardDrive { get; set; }

        public int NumberOfPasses { get; set; }

        // In milliseconds.
        public int TestDuration { get; set; }

        // Where the latest version number is read from.
        public string UpdateUrl { get; set; }
    }
}

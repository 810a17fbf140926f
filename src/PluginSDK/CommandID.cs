namespace Bmark.PluginSDK
{
    // The IDs of the built-in commands: also the state keys of the two bars and the words that
    // a batch file's Command uses.
    public static class CommandID
    {
        public const string Instance = "Exit";
        public const string ToolBar = "ToolBar";
        public const string StatusBar = "StatusBar";
        public const string ActivateBackupMonarch = "Activate";
        public const string DeactivateBackupMonarch = "Deactivate";
        public const string PurchaseActivationKey = "PurchaseActivationKey";
        public const string ActivationProblems = "ActivationProblems";
        public const string InstallationProblems = "InstallationProblems";
        public const string FeebackSuggestions = "FeedbackSuggestions";
        public const string UsersGuide = "UsersGuide";
        public const string Options = "Options";
        public const string AboutBackupMonarch = "About";
        public const string GetStarted = "GetStarted";
        public const string CheckForUpdates = "CheckForUpdates";
    }
}

/*
 * Builds the program's menus and the toolbar's Help button as static commands, each menu a
 * BmarkCommand whose Commands hold its items. Static fields are set in the order written, so
 * HelpButton, which reads HelpMenu.Commands, must stay below HelpMenu or it would read a null
 * menu. HelpButton takes that same collection object, not a copy, so an item added to either one
 * shows in both.
 */
namespace Bmark.AppDomain
{
    using Bmark.PluginSDK;

    // The built-in menus and toolbar; plugins add their own commands to them.
    public static class AppCommands
    {
        /// <summary>
        /// Items are matched by ID, not title; the Exit item's ID is CommandID.Instance, which is
        /// also the word a batch call names it by.
        /// </summary>
        public static readonly BmarkCommand FileMenu = Menu("File.open", "File",
            new BmarkCommand(CommandID.Instance, "Exit"));

        /// <summary>
        /// Both bars start checked; DoExecute flips a checkbox before its handlers run, so the
        /// first click unchecks it.
        /// </summary>
        public static readonly BmarkCommand ViewMenu = Menu("View.open", "View",
            new BmarkCommand(CommandID.ToolBar, "Toolbar") { IsCheckBox = true, Checked = true },
            new BmarkCommand(CommandID.StatusBar, "Status Bar") { IsCheckBox = true, Checked = true });

        public static readonly BmarkCommand ToolsMenu = Menu("Tools.open", "Tools",
            new BmarkCommand(CommandID.ActivateBackupMonarch, "Activate"),
            new BmarkCommand(CommandID.DeactivateBackupMonarch, "Deactivate"),
            new BmarkCommand(CommandID.PurchaseActivationKey, "Purchase Activation Key"),
            new BmarkCommand(CommandID.ActivationProblems, "Activation Problems"),
            new BmarkCommand(CommandID.InstallationProblems, "Installation Problems"),
            new BmarkCommand(CommandID.FeebackSuggestions, "Feedback & Suggestions"),
            new BmarkCommand(CommandID.UsersGuide, "User's Guide") { Shortcut = "F1" },
            new BmarkCommand(CommandID.Options, "Options") { Shortcut = "Ctrl+F1" });

        public static readonly BmarkCommand HelpMenu = Menu("Help.open", "Help",
            new BmarkCommand(CommandID.AboutBackupMonarch, "About"),
            new BmarkCommand(CommandID.GetStarted, "Get Started"),
            new BmarkCommand(CommandID.CheckForUpdates, "Check for Updates"));

        // The toolbar's drop-down holds the Help menu's own commands, so they run the same handlers.
        public static readonly BmarkCommand HelpButton = new BmarkCommand("HelpButton.open", "Help")
        {
            Description = "About Bmark, getting started and updates",
            ImageSource = "pack://application:,,,/Bmark;component/Common/Bmarkface2.ico",
            ShowLabel = true,
            Commands = HelpMenu.Commands
        };

        /// <summary>
        /// Adds the items to the new menu's own collection in argument order, which is the order
        /// they are shown in; with no items the menu is simply empty.
        /// </summary>
        private static BmarkCommand Menu(string pID, string pTitle, params IBmarkCommand[] pCommands)
        {
            BmarkCommand menu = new BmarkCommand(pID, pTitle);
            foreach (IBmarkCommand command in pCommands)
            {
                menu.Commands.Add(command);
            }
            return menu;
        }
    }
}

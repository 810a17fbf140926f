/*
 * Tests the command tree and batch routing: that each built-in ID is found in the menus, that
 * DoExecute flips a checkbox before its handlers and announces only Checked, and that a batch
 * file's calls run in Delta order, reaching either a menu command's Execute or the application's
 * BatchCall event.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Bmark.AppDomain;
using Bmark.PluginSDK;
using Bmark.PluginSDK.Batch;
using NETXPF.Library;
using Xunit;

namespace Bmark.Tests
{
    public class CommandTests : AppDataTest
    {
        [Fact]
        public void EveryCommandThatTheWindowWiresIsInTheMenus()
        {
            IBmarkCommand[] menus = { AppCommands.FileMenu, AppCommands.ViewMenu, AppCommands.ToolsMenu, AppCommands.HelpMenu };
            // Lists every CommandID constant; a new constant is checked only once it is added
            // here.
            string[] wired = { CommandID.Instance, CommandID.ToolBar, CommandID.StatusBar, CommandID.ActivateBackupMonarch, CommandID.DeactivateBackupMonarch, CommandID.PurchaseActivationKey, CommandID.ActivationProblems, CommandID.InstallationProblems, CommandID.FeebackSuggestions, CommandID.UsersGuide, CommandID.Options, CommandID.AboutBackupMonarch, CommandID.GetStarted, CommandID.CheckForUpdates };
            foreach (string id in wired)
            {
                // Comparing the found command's ID, not only that it is non-null, shows that Find
                // returns the right item.
                Assert.Equal(id, BmarkCommand.Find(menus, id).ID);
            }
            Assert.Null(BmarkCommand.Find(menus, "NoSuchCommand"));
            foreach (string id in new[] { CommandID.ToolBar, CommandID.StatusBar })
            {
                IBmarkCommand view = AppCommands.ViewMenu.Find(id);
                Assert.True(view.IsCheckBox && view.Checked);
            }
            // The toolbar's Help drop-down runs the Help menu's own commands, with their handlers.
            Assert.Same(AppCommands.HelpMenu.Find(CommandID.CheckForUpdates), AppCommands.HelpButton.Find(CommandID.CheckForUpdates));
        }

        [Fact]
        public void DoExecuteFlipsACheckBoxBeforeItsHandlersRun()
        {
            BmarkCommand box = new BmarkCommand("Box", "Box") { IsCheckBox = true };
            List<string> changes = new List<string>();
            box.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            object executed = null;
            bool checkedInHandler = false;
            box.Execute += (sender, e) => { executed = sender; checkedInHandler = ((IBmarkCommand)sender).Checked; };

            box.DoExecute();

            Assert.Same(box, executed);
            Assert.True(checkedInHandler);
            // Only the Checked setter ran, so exactly one change was announced.
            Assert.Equal(new[] { "Checked" }, changes);
        }

        [Fact]
        public void BatchFileRunsItsCallsInDeltaOrder()
        {
            // Written out of order, with Deltas 2, 3, 1.
            string batch = "<?xml version=\"1.0\"?><ArrayOfCall>"
                + "<Call><Command>CheckForUpdates</Command><Delta>2</Delta></Call>"
                + "<Call><Command>PluginCommand</Command><Delta>3</Delta></Call>"
                + "<Call><Command>About</Command><Delta>1</Delta></Call></ArrayOfCall>";
            TestApplication app = new TestApplication();
            List<string> ran = new List<string>();
            // These handlers stay attached to the static Help items after the test, since the
            // menus last for the whole test run.
            AppCommands.HelpMenu.Find(CommandID.AboutBackupMonarch).Execute += (sender, e) => ran.Add(((IBmarkCommand)sender).ID);
            AppCommands.HelpMenu.Find(CommandID.CheckForUpdates).Execute += (sender, e) => ran.Add(((IBmarkCommand)sender).ID);
            app.BatchCall += call => ran.Add("BatchCall " + call.Command);

            // Read and queued as MainWindow does.
            XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // A DTD in the input makes reading throw, and with no resolver nothing outside the
            // text is fetched.
            ObservableCollection<Call> calls = (ObservableCollection<Call>)new XmlSerializer(typeof(ObservableCollection<Call>)).Deserialize(XmlReader.Create(new StringReader(batch), settings));
            // Sorted by Delta: About (1), CheckForUpdates (2), PluginCommand (3); equal Deltas
            // would keep their file order.
            foreach (Call call in SortUtils.SortedArray(calls, new SortUtils.PropertyComparer<Call>("Delta")))
            {
                app.InvokeBatchCall(call);
            }
            app.Unload();

            // PluginCommand matches no menu command, so it reaches BatchCall instead of an Execute
            // handler.
            Assert.Equal(new[] { CommandID.AboutBackupMonarch, CommandID.CheckForUpdates, "BatchCall PluginCommand" }, ran);
        }
    }
}

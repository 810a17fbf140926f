/*
 * Tests BmarkApplication across restarts: each test builds TestApplication objects that share one
 * state file, calls Unload to save, and builds another to see what was read back. Each
 * construction of an unactivated copy uses a trial run, so the number and order of constructions
 * within a test fix the counts that the trial test asserts.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Bmark.AppDomain;
using Bmark.PluginSDK;
using Microsoft.CSharp;
using Xunit;

namespace Bmark.Tests
{
    public class ApplicationTests : AppDataTest
    {
        [Fact]
        public void StateAndSettingsReadBackInTheNextStart()
        {
            TestApplication first = new TestApplication();
            first.SetState("LicenseAgreed", true);
            // Changed after SetState saved, so only Unload's save writes this value.
            first.Data.Settings.TestDuration = 45000;
            first.Unload();

            TestApplication next = new TestApplication();
            // Checks that the value came back as a bool, not as text.
            Assert.IsType<bool>(next.GetState("LicenseAgreed", false));
            Assert.True((bool)next.GetState("LicenseAgreed", false));
            // The toolbar key was never stored, so the given default comes back.
            Assert.Equal("absent", next.GetState(CommandID.ToolBar, "absent"));
            Assert.Equal(45000, next.Data.Settings.TestDuration);
            // A setting that was never changed keeps its constructor default.
            Assert.Equal(1, next.Data.Settings.NumberOfPasses);
            next.Unload();
        }

        [Fact]
        public void PluginsInThePluginsFolderAreLoadedAndUnloaded()
        {
            string bmark = typeof(BmarkApplication).Assembly.Location;
            string plugins = Path.Combine(Path.GetDirectoryName(bmark), "Plugins");
            Directory.CreateDirectory(plugins);
            try
            {
                // Compiled against the Bmark assembly into the Plugins folder beside it, which is
                // where LoadPlugins looks.
                CompilerParameters parameters = new CompilerParameters(new[] { bmark, "System.dll" }, Path.Combine(plugins, "TestPlugin.dll"));
                CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                    "public class TestPlugin : Bmark.PluginSDK.IBmarkPlugin {"
                    + " Bmark.PluginSDK.IBmarkApplication mApplication;"
                    + " public void Load(Bmark.PluginSDK.IBmarkApplication pApplication) { mApplication = pApplication; pApplication.SetState(\"Plugin\", \"loaded\"); }"
                    + " public void Unload() { mApplication.SetState(\"Plugin\", \"unloaded\"); } }");
                Assert.Empty(compiled.Errors);

                TestApplication app = new TestApplication();
                app.LoadPlugins();
                BmarkPlugins.LoadAll(app);
                Assert.Equal("loaded", app.GetState("Plugin", null));
                // UnloadAll calls Unload and then empties the static list, so later tests see no
                // plugin.
                BmarkPlugins.UnloadAll();
                Assert.Equal("unloaded", app.GetState("Plugin", null));
                app.Unload();
            }
            finally
            {
                // Removing the folder keeps later LoadPlugins calls from finding this plugin.
                Directory.Delete(plugins, true);
            }
        }

        [Fact]
        public void TrialLocksOnceEveryRunIsUsedAndNoKeyActivates()
        {
            // Runs 1 to 29: the nth start has used n runs, so 30 - n remain and nothing is locked
            // or told.
            for (int run = 1; run < BmarkApplication.TrialRuns; run++)
            {
                TestApplication app = new TestApplication();
                Assert.Equal(BmarkApplication.TrialRuns - run, app.TrialRunsRemaining);
                Assert.False(app.TrialLock());
                Assert.Empty(app.Notices);
                app.Unload();
            }

            // The 30th start uses the last run: none remain, so TrialLock tells the user once and
            // locks.
            TestApplication last = new TestApplication();
            Assert.Equal(0, last.TrialRunsRemaining);
            Assert.True(last.TrialLock());
            Assert.Contains("expired", Assert.Single(last.Notices));
            last.Unload();

            TestApplication expired = new TestApplication();
            Assert.Equal(0, expired.TrialRunsRemaining);
            // LicenseServer.Validate refuses every key, so the copy stays unactivated and still
            // locked.
            expired.Activate("ABCD-EFGH-1234");
            Assert.False(expired.IsActivated);
            Assert.True(expired.TrialLock());
            expired.Unload();
        }

        [Fact]
        public void CheckUpdatesOffersANewerVersion()
        {
            TestApplication app = new TestApplication();
            Version current = app.CurrentVersion;
            app.Data.Settings.UpdateUrl = this.VersionFile(new Version(current.Major, current.Minor + 1, 0).ToString());
            bool closed = false;
            app.BatchCall += call => closed = true;

            app.CheckUpdates(false);

            Assert.Contains((current.Minor + 1).ToString(), Assert.Single(app.Questions));
            Assert.Empty(app.Notices);
            // The offer was declined, so nothing closes the window.
            Assert.False(closed);
            app.Unload();
        }

        [Fact]
        public void CheckUpdatesTellsOnlyWhenAskedFromTheMenu()
        {
            TestApplication app = new TestApplication();
            // An equal version, then a file that does not exist so that the download throws; each
            // stays silent in a background check and tells once when asked.
            foreach (string url in new[] { this.VersionFile(app.CurrentVersion.ToString()), new Uri(Path.Combine(this.mFolder, "missing.txt")).AbsoluteUri })
            {
                app.Notices.Clear();
                app.Data.Settings.UpdateUrl = url;
                app.CheckUpdates(false);
                Assert.Empty(app.Notices);
                app.CheckUpdates(true);
                Assert.Single(app.Notices);
            }
            Assert.Empty(app.Questions);
            app.Unload();
        }

        private string VersionFile(string pVersion)
        {
            string path = Path.Combine(this.mFolder, "version.txt");
            // The trailing line break checks that CheckUpdates trims what it reads.
            File.WriteAllText(path, pVersion + Environment.NewLine);
            return new Uri(path).AbsoluteUri;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using Bmark.AppDomain;
using Bmark.PluginSDK;
using Xunit;

// The tests share the process's environment, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bmark.Tests
{
    // Gives each test an empty application-data folder (Mono reads it from XDG_CONFIG_HOME).
    public abstract class AppDataTest : IDisposable
    {
        protected readonly string mFolder = Path.Combine(Path.GetTempPath(), "bmark-test-" + Guid.NewGuid().ToString("N"));

        protected AppDataTest()
        {
            Directory.CreateDirectory(this.mFolder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", this.mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(this.mFolder, true);
        }
    }

    // The main window as the application sees it, holding the program's own menus.
    public sealed class TestWindow : IBmarkWindow
    {
        public TestWindow()
        {
            this.MenuCommands = new ObservableCollection<IBmarkCommand>() { AppCommands.FileMenu, AppCommands.ViewMenu, AppCommands.ToolsMenu, AppCommands.HelpMenu };
            this.ToolbarCommands = new ObservableCollection<IBmarkCommand>() { AppCommands.HelpButton };
        }

        public event CancelEventHandler Closing;

        public ObservableCollection<IBmarkCommand> MenuCommands { get; private set; }

        public ObservableCollection<IBmarkCommand> ToolbarCommands { get; private set; }

        public object ClientAreaControl { get; set; }

        public string StatusBarText { get; set; }
    }

    // Answers the message boxes: records every notice and declines every question.
    public sealed class TestApplication : BmarkApplication
    {
        public readonly List<string> Notices = new List<string>();
        public readonly List<string> Questions = new List<string>();

        public TestApplication() : base(new TestWindow())
        {
        }

        public override void Notify(string pMessage)
        {
            this.Notices.Add(pMessage);
        }

        public override bool NotifyAsk(string pMessage)
        {
            this.Questions.Add(pMessage);
            return false;
        }
    }
}

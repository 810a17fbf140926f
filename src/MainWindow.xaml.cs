/*
 * Runs the application's main window: the constructor creates the shared BmarkApplication, loads
 * plugins, fills the menu and toolbar command collections and renders them as WPF controls, and
 * the Loaded handler then wires command handlers, restores toolbar and status bar visibility and
 * checks the license. After that, Loaded either runs batch calls named on the command line or
 * starts a one-shot timer for the trial, activation and update check. Every generated menu item
 * and toolbar button keeps its IBmarkCommand in Tag, so clicks call DoExecute on it and command
 * PropertyChanged events are routed back to the matching controls. Closing the window unloads the
 * plugins and the application instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using NETXPF.Library;
using NETXPF.WPF;
using Cylerio.Support;
using Bmark.AppDomain;
using Bmark.PluginSDK;
using Bmark.PluginSDK.Batch;
using Microsoft.VisualBasic.FileIO;

namespace Bmark
{
	public sealed partial class MainWindow : Window, IBmarkWindow
	{
		#region Class Level Variables

		/// <summary>
		/// Top-level menu commands. After Loaded, any change to this collection clears the menu and
		/// rebuilds it through PopulateMenu.
		/// </summary>
		private ObservableCollection<IBmarkCommand> mMainMenuCommands;
		public ObservableCollection<IBmarkCommand> MenuCommands
		{
			get { return mMainMenuCommands; }
		}

		/// <summary>
		/// Toolbar commands. After Loaded, any change to this collection rebuilds the whole toolbar
		/// through PopulateToolbar.
		/// </summary>
		private ObservableCollection<IBmarkCommand> mMainToolbarCommands;
		public ObservableCollection<IBmarkCommand> ToolbarCommands
		{
			get { return mMainToolbarCommands; }
		}

		private UIElement mClientAreaControl;
		public Object ClientAreaControl
		{
			get { return mClientAreaControl; }
			// The host panel is cleared on every assignment, so assigning null empties the client
			// area. A non-null value must be a UIElement, or the cast throws.
			set
			{
				clientHost.Children.Clear();
				if (value != null)
				{
					mClientAreaControl = (UIElement)value;
					clientHost.Children.Add(mClientAreaControl);
				}
			}
		}


		/// <summary>
		/// Static, so GetApplication returns the instance created by the most recent MainWindow
		/// constructor. It is assigned before any event handler of this window can run.
		/// </summary>
		static BmarkApplication mApplication;

		#endregion


		public MainWindow()
		{

			// Set Icon
			Icon = App.IconFrame;

			// Get Application Instance
			mApplication = new BmarkApplication(this);

			// Set Global Application Instance
			App.PluginHost = mApplication;

			// Log App Domain Arguments
			if ((App.CommandLineArgs != null) && (App.CommandLineArgs.Length > 0))
			{
				// Only the first argument is logged, although the batch code below also reads only
				// that one.
				App.PluginHost.WriteLog("App Domain Arguments: " + App.CommandLineArgs[0]);
			}


			// Close
			Closed += new EventHandler(MainWindow_Closed);


			// Initalize Plugins
			mApplication.LoadPlugins();

			// Get Interface
			mMainMenuCommands = new ObservableCollection<IBmarkCommand>();
			// The top-level menus are added in display order, because PopulateMenu renders them in
			// collection order.
			mMainMenuCommands.Add(AppCommands.FileMenu);
			mMainMenuCommands.Add(AppCommands.ViewMenu);
			mMainMenuCommands.Add(AppCommands.ToolsMenu);
			mMainMenuCommands.Add(AppCommands.HelpMenu);

			mMainToolbarCommands = new ObservableCollection<IBmarkCommand>();
			mMainToolbarCommands.Add(AppCommands.HelpButton);

			// InitializeComponent creates the named controls (mainMenu, toolBar, statusBar,
			// statusTextItem, clientHost). BindPopulateMenu and every later handler depend on
			// them, so it must run before those calls.
			InitializeComponent();

			// Initalize Plugins
			BmarkPlugins.LoadAll(mApplication);

			// Bind MVC
			BindPopulateMenu();

			// Do First Initalize
			this.Loaded += new RoutedEventHandler(BmarkMainWindowControl_Loaded);

			// Register Keyboard Shortcut
			KeyDown += new KeyEventHandler(BmarkMainWindowControl_KeyDown);

		}

		// Expose Application as Read-Only
		static public IBmarkApplication GetApplication()
		{
			// Returns null until the first MainWindow constructor has run.
			return mApplication;
		}

		#region Events

		/// <summary>
		/// Handles KeyDown: Ctrl+F1 opens Options and a bare F1 opens the user's guide; the
		/// Ctrl test comes first because both cases share the F1 key.
		/// </summary>
		private void BmarkMainWindowControl_KeyDown(object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.F1) && ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
			{
				OptionsWindow_Click(sender, e);
			}
			else if ((e.Key == Key.F1))
			{
				UsersGuide_Click(sender, e);
			}
		}

		/// <summary>
		/// Runs once the window has loaded. In order, it binds the Execute handlers, restores saved
		/// view state, handles beta expiry and the license, and then chooses between batch mode and
		/// the delayed startup check.
		/// </summary>
		private void BmarkMainWindowControl_Loaded(object sender, RoutedEventArgs e)
		{

			// File Menu Commands
			BmarkCommand.Find(mMainMenuCommands, CommandID.Instance).Execute += new EventHandler(Exit_Click);

			// View Menu Commands
			BmarkCommand.Find(mMainMenuCommands, CommandID.ToolBar).Execute += new EventHandler(ToolBar_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.StatusBar).Execute += new EventHandler(StatusBar_Click);

			// Tools Menu Commands
			BmarkCommand.Find(mMainMenuCommands, CommandID.ActivateBackupMonarch).Execute += new EventHandler(Activate_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.DeactivateBackupMonarch).Execute += new EventHandler(Deactivate_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.PurchaseActivationKey).Execute += new EventHandler(Purchase_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.ActivationProblems).Execute += new EventHandler(ActivationProblems_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.InstallationProblems).Execute += new EventHandler(InstallationProblems_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.FeebackSuggestions).Execute += new EventHandler(FeebackSuggestions_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.UsersGuide).Execute += new EventHandler(UsersGuide_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.Options).Execute += new EventHandler(OptionsWindow_Click);

			// Help Menu Commands
			BmarkCommand.Find(mMainMenuCommands, CommandID.AboutBackupMonarch).Execute += new EventHandler(AboutWindow_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.GetStarted).Execute += new EventHandler(GetStarted_Click);
			BmarkCommand.Find(mMainMenuCommands, CommandID.CheckForUpdates).Execute += new EventHandler(CheckForUpdates_Click);


			// Commands Changed
			MenuCommands.CollectionChanged += new NotifyCollectionChangedEventHandler(MenuCommands_Changed);
			ToolbarCommands.CollectionChanged += new NotifyCollectionChangedEventHandler(ToolbarCommands_Changed);

			// ToolBar and StatusBar Visible
			((INotifyPropertyChanged)AppCommands.ViewMenu.Find(CommandID.ToolBar)).PropertyChanged += new PropertyChangedEventHandler(ToolBarVisibleMenuCommand_PropertyChanged);
			((INotifyPropertyChanged)AppCommands.ViewMenu.Find(CommandID.StatusBar)).PropertyChanged += new PropertyChangedEventHandler(StatusBarVisibleMenuCommand_PropertyChanged);
			// When no state has been saved, the stored visibility defaults to true (visible).
			AppCommands.ViewMenu.Find(CommandID.ToolBar).Checked = (Boolean)mApplication.GetState(CommandID.ToolBar, true);
			AppCommands.ViewMenu.Find(CommandID.StatusBar).Checked = (Boolean)mApplication.GetState(CommandID.StatusBar, true);

			// Download/Install Updates
			mApplication.BatchCall +=BatchCall_Handler;

			// Beta App Expire
			if (mApplication.Beta && DateTime.Now > new DateTime(2010, 3, 22))
			{
				// The exception aborts the rest of Loaded after the user has been told, so neither
				// the license check nor batch processing runs.
				mApplication.Notify("This beta release of Backup Monarch has expired.\nPlease download the latest version of Backup Monarch at http://www.vendor.example/download.aspx.");
				throw new Exception("Beta release has expired.");
			}


			// Check License Required
			if (CheckLicense() == false)
			{
				return;
			}

			// Batch
			if (App.CommandLineArgs.Length > 0)
			{
				ObservableCollection<Call> oCalls = null;
				// The setup and install switches are accepted with either a dash or a slash. Each
				// one becomes a single GetStarted call, and the window closes without reading any
				// file.
				if ((App.CommandLineArgs[0].Equals("-setup") == true) || (App.CommandLineArgs[0].Equals("/setup") == true) || (App.CommandLineArgs[0].Equals("-install") == true) || (App.CommandLineArgs[0].Equals("/install") == true))
				{
					Call call = new Call();
					call.Command = CommandID.GetStarted;
					GetApplication().InvokeBatchCall(call);
					Close();
					return;
				}
				
				// Attempt to Deserialize
				try
				{
					// The file is closed even when deserialization fails; oCalls then stays null and
					// nothing is queued.
					using (FileStream file = System.IO.File.OpenRead(App.CommandLineArgs[0]))
					{
						XmlSerializer s = new XmlSerializer(typeof(ObservableCollection<Call>));
						// DTD processing is prohibited and no resolver is set, so the batch XML
						// cannot load external entities or documents.
						XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
						oCalls = (ObservableCollection<Call>)s.Deserialize(XmlReader.Create(file, settings));
					}
				}
				catch (Exception E)
				{
					GetApplication().WriteLog(E.ToString());
					GetApplication().Notify("The following error occured while opening the command line batch file, " + App.CommandLineArgs[0] + ".\n\n" + E.Message);
				}

				// Queue
				if (oCalls != null)
				{
					// Calls run in the order given by sorting on their Delta property, not in file
					// order.
					foreach (Call oCall in SortUtils.SortedArray(oCalls, new SortUtils.PropertyComparer<Call>("Delta")))
					{
						GetApplication().InvokeBatchCall(oCall);
					}
				}
			}
			else
			{
				// Beta Policy
				if (mApplication.Beta)
				{
					// Disable Services
					mApplication.Notify("This is a beta release of Bmark and will not be checked for updates nor check to be activated.");
				}
				else
				{
					// Startup Check
					DispatcherTimer aTimer = new DispatcherTimer();
					// The one-second DispatcherTimer defers the check until after Loaded returns.
					// StartupCheck_Tick stops the timer, so the check runs once.
					aTimer.Interval = new TimeSpan(0, 0, 1);
					aTimer.Tick += new EventHandler(StartupCheck_Tick);
					aTimer.Start();
				}

			}
		}

		/// <summary>
		/// Returns true when the license was accepted earlier or during the dialog. After the modal
		/// License dialog closes, the code re-reads the stored LicenseAgreed flag and does not read
		/// any dialog result.
		/// </summary>
		private Boolean CheckLicense()
		{

			// License

			if ((Boolean)mApplication.GetState("LicenseAgreed", false) == false)
			{

				// Display
				GetApplication().WriteLog("mApplication.GetState(LicenseAgreed) = false");
				License oLicense = new License();
				oLicense.ShowDialog();


				// Not Agreed
				if ((Boolean)App.PluginHost.GetState("LicenseAgreed", false) == false)
				{
					// Not Agreed
					GetApplication().WriteLog("LicenseAgreed = false");

					// Exit
					Close();
					// Shutdown ends the application. Returning false stops Loaded from going on to
					// batch or startup processing.
					Application.Current.Shutdown();

					// False
					return false;
				}

				// Agreed
				GetApplication().WriteLog("LicenseAgreed = true");

			}

			// True
			return true;

		}

		private void Purchase_Click(Object sender, EventArgs e)
		{
			ProcessLaunch.Web("http://www.vendor.example/purchase");
		}

		/// <summary>
		/// Stops the sending timer first so the tick runs only once, then nags unactivated users,
		/// verifies activation for activated users and checks for updates on every non-beta run.
		/// </summary>
		private void StartupCheck_Tick(Object sender, EventArgs e)
		{
			((DispatcherTimer)sender).Stop();

			if (mApplication.Beta == false)
			{

				// Get Ready Count
				mApplication.WriteLog("Get Ready Count");
				if (mApplication.IsActivated == false)
				{
					// Count Strings
					String oMsg = "Your trial period for Backup Monarch has expired! Please purchase Backup Monarch to continue using this product!" + Environment.NewLine + Environment.NewLine + "You have a total of " + mApplication.TrialRunsRemaining + " program runs remaining in your trial period! (Your trial: " + mApplication.TrialRunsRemaining + " runs remaining!)";

					// Count
					if (mApplication.TrialRunsRemaining <= 0)
					{
						// With no runs left, the message drops the remaining-runs sentence. For
						// example, TrialRunsRemaining = 0 shows only the expiry text.
						oMsg = "Your trial period for Backup Monarch has expired! Please purchase Backup Monarch to continue using this product!";
					}

					// Answering yes opens a purchase page. Which page opens depends on whether any
					// trial runs remain.
					if (mApplication.NotifyAsk(oMsg))
					{
						// Count
						if (mApplication.TrialRunsRemaining <= 0)
						{
							ProcessLaunch.Web("http://www.vendor.example/purchase");
						}
						else
						{
							ProcessLaunch.Web("http://www.vendor.example/purchase.aspx");
						}
					}
				}

				// Check Activation
				if (mApplication.IsActivated == true)
				{
					mApplication.WriteLog("Background Check");
					// The background activation check runs only for activated copies. The update
					// check below runs whether or not the copy is activated.
					mApplication.BackgroundCheckActivation();
				}

				// Check For Updates
				mApplication.BackgroundCheckUpdates();

			}
		}

		private void Activate_Click(Object sender, EventArgs e)
		{

			// Check to See if We Are Safe
			if (mApplication.IsActivated == true)
			{
				mApplication.Notify("Bmark is already activated!");
				return;
			}

			// Beta
			if (mApplication.Beta)
			{
				mApplication.Notify("Please shutdown all instances of Backup Monarch before activation!");
				return;
			}

			// Show Activation Form
			Activate oActivateForm = new Activate();
			// The key is handled in ActivateForm_Closed, which reads it from the closed Activate
			// form rather than after ShowDialog returns.
			oActivateForm.Closed += new EventHandler(ActivateForm_Closed);
			oActivateForm.ShowDialog();

		}

		private void ActivateForm_Closed(Object sender, EventArgs e)
		{
			// A null key means the form closed without a key, and nothing is activated.
			String oKey = ((Activate)sender).GetResult();
			if (oKey == null)
			{
				return;
			}
			String oResult = mApplication.Activate(oKey);
			// A null result from Activate is reported as other instances still running. Otherwise
			// the returned text is appended to the thank-you message.
			if (oResult == null)
			{
				mApplication.Notify("All instances of Backup Monarch must be closed before activating!");
			}
			else
			{
				mApplication.Notify("Thank you for activating Bmark!" + oResult);
			}
		}

		private void Deactivate_Click(Object sender, EventArgs e)
		{
			if (!mApplication.IsActivated)
			{
				mApplication.Notify("Bmark is not activated!");
				return;
			}
			mApplication.Deactivate();
			mApplication.Notify("Bmark has been deactivated!");
		}


		private void InstallationProblems_Click(Object sender, EventArgs e)
		{

			// Check All Instances Closed
			mApplication.WriteLog("InstallationProblems_Click");
			// When TrialLock returns true, the handler stops without showing anything.
			if (mApplication.TrialLock() == true)
			{
				return;
			}

			// Prompt
			mApplication.Notify("This utility will repair problems installing Backup Monarch!" + Environment.NewLine + Environment.NewLine + "Before continuing, please make sure that all virus scanners are closed as some virus scanning programs will define the custom action as bad and block the installation process!" + Environment.NewLine + Environment.NewLine + "Press OK to continue and select the Backup Monarch installation directory!");

			// The Windows Forms folder picker is rooted at the desktop and lets the user create a
			// new folder.
			System.Windows.Forms.FolderBrowserDialog oChooseFolder = new System.Windows.Forms.FolderBrowserDialog();
			oChooseFolder.Description = "Select the directory that is to contain the installation files.";
			oChooseFolder.RootFolder = Environment.SpecialFolder.Desktop;
			oChooseFolder.ShowNewFolderButton = true;
			if (oChooseFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				CopyInstallationFiles(oChooseFolder.SelectedPath);
			}

		}


		/// <summary>
		/// Creates the target if needed, copies each file with overwrite, then recurses into each
		/// subdirectory. An exception is logged and shown by the call in which it occurs, and that
		/// call returns false. The caller of a nested call carries on with its next subdirectory.
		/// </summary>
		public bool CopyDirectoryRecursive(DirectoryInfo source, DirectoryInfo target)
		{
			try
			{

				// Check if the target directory exists, if not, create it.
				if (!Directory.Exists(target.FullName))
				{
					Directory.CreateDirectory(target.FullName);
				}

				// Copy each file into it's new directory.
				foreach (FileInfo fi in source.GetFiles())
				{
					fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
				}

				// Copy each subdirectory using recursion.
				foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
				{
					// CreateSubdirectory makes the matching folder under the target, and the
					// recursive call fills it.
					DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
					CopyDirectoryRecursive(diSourceSubDir, nextTargetSubDir);
				}

				// True
				return true;

			}
			catch (Exception E)
			{
				App.PluginHost.WriteLog(E.ToString());
				App.PluginHost.Notify("An error occured while copying the installation files.\n\n" + E.Message);
				return false;
			}
		}


		private void CopyInstallationFiles(String pFolder)
		{

			// Is Directory Writeable?
			App.PluginHost.WriteLog("User selected directory: " + pFolder);
			try
			{
				// Writing and then deleting a scratch file tests whether the folder is writable.
				// Any failure asks the user to choose another directory and stops before copying.
				File.WriteAllText(pFolder + @"\bmarkinstaller~.tmp", @"bmark installation files");
				File.Delete(pFolder + @"\bmarkinstaller~.tmp");
			}
			catch (Exception E)
			{
				App.PluginHost.WriteLog("Exception: " + pFolder + " - " + E.ToString());
				App.PluginHost.Notify("An error occured while accessing \"" + pFolder + "\".\n\nPlease select another directory to save the installation files.");
				return;
			}

			// Copy
			try
			{
				// Copies the entire folder containing the running executable into the chosen
				// folder, with the shell's progress and conflict dialogs. If the user cancels, an
				// exception is thrown; the catch below shows its message.
				Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), pFolder, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs, UICancelOption.ThrowException);
				if (App.PluginHost.NotifyAsk("The Backup Monarch installation files have been successfully downloaded.\n\nPlease run setup.exe from the downloaded directory.\n\nLaunch Backup Monarch installation files?"))
				{
					// The folder path is passed to the same launcher that opens the web pages.
					ProcessLaunch.Web(pFolder);
				}
				return;
			}
			catch (Exception E1)
			{
				App.PluginHost.Notify(E1.Message);
			}
		}


		private void ActivationProblems_Click(Object sender, EventArgs e)
		{
			ProcessLaunch.Web("http://www.vendor.example/support");
		}
		private void FeebackSuggestions_Click(Object sender, EventArgs e)
		{
			// Beta builds are sent to the beta site's feedback page, and other builds to the main
			// site.
			if (App.PluginHost.Beta)
			{
				ProcessLaunch.Web("http://beta.vendor.example/feedback");
			}
			else
			{
				ProcessLaunch.Web("http://www.vendor.example/feedback");
			}
		}

		private void CheckForUpdates_Click(Object sender, EventArgs e)
		{
			mApplication.CheckUpdates(true);
		}

		private void UsersGuide_Click(Object sender, EventArgs e)
		{
			// Beta builds open the beta copy of the user's guide.
			if (App.PluginHost.Beta)
			{
				ProcessLaunch.Web("http://beta.vendor.example/support/users-guide");
			}
			else
			{
				ProcessLaunch.Web("http://www.vendor.example/support/users-guide");
			}
		}

		/// <summary>
		/// Handles calls raised through the application's BatchCall event. A call with
		/// CommandID.Instance closes this window, which in turn runs MainWindow_Closed. Other
		/// commands are ignored here.
		/// </summary>
		private void BatchCall_Handler(Call pCall)
		{
			if (pCall.Command.Equals(CommandID.Instance))
			{
				Close();

			}
		}

		private void OptionsWindow_Click(Object sender, EventArgs e)
		{
			Options oOptions = new Options();
			oOptions.ShowDialog();
		}

		private void GetStarted_Click(Object sender, EventArgs e)
		{
			// Process.Close releases the handle to the started process without stopping it. A null
			// result means nothing was started.
			Process oProcess = ProcessLaunch.Start("bmark.exe");
			if (oProcess != null)
			{
				oProcess.Close();
			}

		}

		private void AboutWindow_Click(Object sender, EventArgs e)
		{
			About oAbout = new About();
			oAbout.ShowDialog();
		}

		/// <summary>
		/// Forwards IBmarkWindow.Closing to Window.Closing, so users of the interface can cancel
		/// the close through CancelEventArgs.
		/// </summary>
		event CancelEventHandler IBmarkWindow.Closing
		{
			add { Closing += value; }
			remove { Closing -= value; }
		}

		/// <summary>
		/// Only changes to Checked are acted on. The command itself is passed on as sender, which
		/// ToolBar_Click casts to IBmarkCommand.
		/// </summary>
		private void ToolBarVisibleMenuCommand_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Checked"))
			{
				ToolBar_Click(sender, e);
			}
		}

		private void StatusBarVisibleMenuCommand_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Checked"))
			{
				StatusBar_Click(sender, e);
			}
		}

		/// <summary>
		/// App.PluginHost is cleared after the plugins are unloaded and before the application
		/// instance unloads itself.
		/// </summary>
		private void MainWindow_Closed(Object sender, EventArgs e)
		{
			// Unload Plugins
			BmarkPlugins.UnloadAll();

			// Unload Application Instance
			App.PluginHost = null;
			mApplication.Unload();
		}

		/// <summary>
		/// Shows or collapses the toolbar according to the command's Checked value, and saves the
		/// result under CommandID.ToolBar, which Loaded reads back on the next start.
		/// </summary>
		private void ToolBar_Click(Object sender, EventArgs e)
		{
			toolBar.Visibility = (((IBmarkCommand)sender).Checked ? Visibility.Visible : Visibility.Collapsed);
			mApplication.SetState(CommandID.ToolBar, toolBar.Visibility == Visibility.Visible);
		}

		/// <summary>
		/// Works the same way as ToolBar_Click, but for the status bar and its saved
		/// CommandID.StatusBar state.
		/// </summary>
		private void StatusBar_Click(Object sender, EventArgs e)
		{
			statusBar.Visibility = (((IBmarkCommand)sender).Checked ? Visibility.Visible : Visibility.Collapsed);
			mApplication.SetState(CommandID.StatusBar, statusBar.Visibility == Visibility.Visible);
		}

		public String StatusBarText
		{
			get
			{
				return statusTextItem.Content.ToString();
			}
			set
			{
				statusTextItem.Content = value;
			}
		}

		private void Exit_Click(Object sender, EventArgs e)
		{
			this.Close();
		}

		private void MenuCommands_Changed(Object sender, NotifyCollectionChangedEventArgs e)
		{
			this.PopulateMenu();
		}

		private void ToolbarCommands_Changed(Object sender, NotifyCollectionChangedEventArgs e)
		{
			this.PopulateToolbar();
		}

		#endregion

		#region Populate Menu

		/// <summary>
		/// Builds the initial menu and toolbar from the constructor's collections. Later rebuilds
		/// come from the CollectionChanged handlers.
		/// </summary>
		private void BindPopulateMenu()
		{
			PopulateMenu();
			PopulateToolbar();
		}

		private void PopulateMenu()
		{
			// The menu is rebuilt from scratch. The old items are discarded and not updated.
			mainMenu.Items.Clear();
			foreach (IBmarkCommand command in mMainMenuCommands)
			{
				mainMenu.Items.Add(createMenuItem(command, true));
			}
		}

		private void PopulateToolbar()
		{
			toolBar.Items.Clear();
			foreach (IBmarkCommand command in mMainToolbarCommands)
			{
				toolBar.Items.Add(createButton(command));
			}
			// An empty Label is always appended after the command buttons.
			toolBar.Items.Add(new Label());
		}

		#endregion

		#region Create Items Controls

		/// <summary>
		/// Recreates the child items of a menu or context menu. Because createMenuItem calls back
		/// into this method, the whole command tree is built depth first.
		/// </summary>
		private void PopulateSubMenu(ItemsControl menu, IBmarkCommand command)
		{
			menu.Items.Clear();
			foreach (IBmarkCommand subCommand in command.Commands)
			{
				menu.Items.Add(createMenuItem(subCommand, false));
			}
		}

		/// <summary>
		/// Builds the visual content of a toolbar button: a 32×32 image, the title when ShowLabel
		/// is set, and an extra Marlett-font label when the command has subcommands.
		/// </summary>
		private object createMenuLayout(IBmarkCommand command)
		{
			ImageSourceConverter ic = new ImageSourceConverter();
			Image image = new Image() { Source = (ImageSource)ic.ConvertFrom(command.ImageSource), Height = 32, Width = 32, SnapsToDevicePixels = true };
			image.SetResourceReference(FrameworkElement.StyleProperty, "BmarkImageStyle");
			StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(6, 5, 6, 5) };
			panel.Children.Add(image);

			if (command.ShowLabel)
			{
				panel.Children.Add(new Label() { Content = command.Title, Padding=new Thickness(2), VerticalAlignment=VerticalAlignment.Center });
			}

			if (command.Commands.Count > 0)
			{
				panel.Children.Add(new Label() { Content = "$", Padding = new Thickness(2), VerticalAlignment = VerticalAlignment.Center, FontFamily=new FontFamily("Marlett") });
			}

			return panel;
		}

		private object createButton(IBmarkCommand info)
		{
			// Separators get no Tag, handlers or tooltip.
			if (info.IsSeparator) return new Separator() { SnapsToDevicePixels = true, Margin = new Thickness(4) };

			ButtonBase button;

			// A command with no subcommands becomes a ToggleButton when it is a checkbox and a
			// plain Button otherwise. A command with subcommands becomes a DropDownButton whose
			// ContextMenu holds its submenu items.
			if (info.Commands.Count <= 0)
			{
				if (info.IsCheckBox)
				{
					button = new ToggleButton() { Content = createMenuLayout(info) };
					button.SetResourceReference(FrameworkElement.StyleProperty, "BmarkToggleButtonStyle");
					((ToggleButton)button).IsChecked = info.Checked;
				}
				else
				{
					button = new Button() { Content = createMenuLayout(info) };
					button.SetResourceReference(FrameworkElement.StyleProperty, "BmarkButtonStyle");
				}
			}
			else
			{
				DropDownButton dropdownbutton = new DropDownButton() { Content = createMenuLayout(info) };
				button = dropdownbutton;
				button.SetResourceReference(FrameworkElement.StyleProperty, "BmarkDropDownButtonStyle");

				ContextMenu contextMenu = new ContextMenu();
				PopulateSubMenu(contextMenu, info);

				button.SetValue(DropDownButton.DropDownProperty, contextMenu);
			}

			// A tooltip is built only when the description is not empty. When a shortcut exists,
			// it is added to the bold title, for example "Help (F1)".
			if (info.Description.Length > 0)
			{
				ToolTip tooltip = new ToolTip();
				StackPanel panel = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
				ImageSourceConverter ic = new ImageSourceConverter();
				panel.Children.Add(new Image() { Source = (ImageSource)ic.ConvertFrom(info.ImageSource), SnapsToDevicePixels = true, Height = 48, Width = 48 });
				DockPanel description = new DockPanel() { Margin = new Thickness(12, 4, 2, 4) };
				Label titleLabel = new Label() { Content = info.Title, FontWeight = FontWeights.Bold };
				Label descriptionLabel = new Label() { Content = info.Description };
				if (info.Shortcut.Length > 0)
				{
					titleLabel.Content = info.Title + " (" + info.Shortcut + ")";
				}

				titleLabel.SetValue(DockPanel.DockProperty, Dock.Top);
				description.Children.Add(titleLabel);
				description.Children.Add(descriptionLabel);

				panel.Children.Add(description);

				tooltip.Content = panel;
				tooltip.VerticalOffset = 10;
				tooltip.PlacementTarget = button;
				tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				button.ToolTip = tooltip;
			}

			button.SnapsToDevicePixels = true;
			button.MouseEnter += new MouseEventHandler(Button_MouseEnter);
			button.MouseLeave += new MouseEventHandler(Button_MouseLeave);

			button.IsEnabled = info.Enabled;
			button.Visibility = info.Visible ? Visibility.Visible : Visibility.Collapsed;
			// Tag carries the command that Button_Click, Button_MouseEnter and
			// CommandInfo_PropertyChanged read back.
			button.Tag = info;

			// The property-change handler is then removed and added again.
			// CommandInfo_PropertyChanged calls createButton, so otherwise each change would stack
			// another subscription.
			button.Click += new RoutedEventHandler(Button_Click);
			((INotifyPropertyChanged)info).PropertyChanged -= new PropertyChangedEventHandler(CommandInfo_PropertyChanged);
			((INotifyPropertyChanged)info).PropertyChanged += new PropertyChangedEventHandler(CommandInfo_PropertyChanged);
			return button;
		}

		/// <summary>
		/// Logs the ID, title and time of each executed command, except IDs ending in ".open". Any
		/// exception is swallowed, so a logging failure never prevents the command from running.
		/// </summary>
		private void CallTrack(Object sender, EventArgs e)
		{
			try
			{
				if (((IBmarkCommand)sender).ID.EndsWith(".open") == false)
				{
					mApplication.WriteLog(string.Format("CommandTrack: {0} | {1} | {2}", ((IBmarkCommand)sender).ID, (((IBmarkCommand)sender).Title), DateTime.Now));
				}
			}
			catch (Exception)
			{
			}
		}

		private void Button_MouseLeave(object sender, MouseEventArgs e)
		{
			statusTextItem.Content = string.Empty;
		}

		private void Button_MouseEnter(object sender, MouseEventArgs e)
		{
			// Controls without a Tag leave the status text as it is.
			if (((ButtonBase)sender).Tag != null)
				statusTextItem.Content = ((IBmarkCommand)((ButtonBase)sender).Tag).Description;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// The command is logged before it executes.
			CallTrack(((ButtonBase)sender).Tag, e);
			((IBmarkCommand)((ButtonBase)sender).Tag).DoExecute();
		}

		/// <summary>
		/// showLabel is true only for top-level menus. Top-level headers are plain title strings,
		/// while submenu headers are wrapped in a tightly padded Label, and submenu separators get
		/// zero margin and padding.
		/// </summary>
		private object createMenuItem(IBmarkCommand info, Boolean showLabel)
		{
			if (info.IsSeparator)
			{
				if (showLabel == false)
				{
					return new Separator() { SnapsToDevicePixels = true, Margin = new Thickness(0), Padding = new Thickness(0) };
				}
				return new Separator();
			}

			MenuItem item = new MenuItem();

			item.SnapsToDevicePixels = true;

			item.GotFocus += new RoutedEventHandler(MenuItem_GotFocus);
			item.LostFocus += new RoutedEventHandler(MenuItem_LostFocus);
			item.Click += new RoutedEventHandler(MenuItem_Click);
			item.Tag = info;

			if (!showLabel)
			{
				item.Header = new Label() { Content = info.Title, Margin = new Thickness(0), Padding = new Thickness(3, 1, 3, 1), VerticalAlignment = VerticalAlignment.Center };
			}
			else
			{
				item.Header = info.Title;
			}

			item.IsCheckable = info.IsCheckBox;
			// A check mark appears only for checkbox commands, even if Checked is set on another
			// kind of command.
			item.IsChecked = info.IsCheckBox && info.Checked;
			item.IsEnabled = info.Enabled;

			// Disabling the item dims its icon through MenuItem_IsEnabledChanged.
			item.IsEnabledChanged += new DependencyPropertyChangedEventHandler(MenuItem_IsEnabledChanged);

			item.Visibility = (info.Visible ? Visibility.Visible : Visibility.Collapsed);
			if (info.Shortcut.Length > 0)
			{
				item.InputGestureText = info.Shortcut;
			}
			// Menu items get a 16×16 icon only when the command has an image source.
			if (info.ImageSource != null)
			{
				ImageSourceConverter ic = new ImageSourceConverter();
				item.Icon = new Image() { Source = (ImageSource)ic.ConvertFrom(info.ImageSource), SnapsToDevicePixels = true, Height = 16, Width = 16 };
			}

			PopulateSubMenu(item, info);
			// One handler serves every item of a command, so a rebuild must not add another.
			((INotifyPropertyChanged)info).PropertyChanged -= new PropertyChangedEventHandler(CommandInfo_PropertyChanged);
			((INotifyPropertyChanged)info).PropertyChanged += new PropertyChangedEventHandler(CommandInfo_PropertyChanged);
			return item;
		}

		private void MenuItem_Click(Object sender, RoutedEventArgs e)
		{
			CallTrack(((MenuItem)sender).Tag, e);
			((IBmarkCommand)((MenuItem)sender).Tag).DoExecute();
		}

		private void MenuItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Icons are only ever assigned here as Image, which makes the cast hold. Disabled
			// items show the icon at half opacity.
			if (((MenuItem)sender).Icon != null)
			{
				((Image)((MenuItem)sender).Icon).Opacity = ((MenuItem)sender).IsEnabled ? 1.0 : 0.5;
			}
		}

		/// <summary>
		/// Walks the menu tree looking for items whose Tag is the changed command, and applies only
		/// the property named in the event. A "Commands" change rebuilds the matched item's submenu
		/// instead of descending into it. Otherwise the walk goes on into children, because a
		/// command can appear at several depths. For example, an "Enabled" change on a nested
		/// Options command is skipped at the top-level Tools item, then found and applied one level
		/// down.
		/// </summary>
		private void RecursiveMenu(MenuItem aMainItem, IBmarkCommand anInfo, PropertyChangedEventArgs aNotify)
		{
			if (aMainItem.Tag == anInfo)
			{
				if (aNotify.PropertyName.Equals("Title"))
				{
					aMainItem.Header = anInfo.Title;
				}
				if (aNotify.PropertyName.Equals("Enabled"))
				{
					aMainItem.IsEnabled = anInfo.Enabled;
				}
				if (aNotify.PropertyName.Equals("Visible"))
				{
					aMainItem.Visibility = anInfo.Visible ? Visibility.Visible : Visibility.Collapsed;
				}
				if (aNotify.PropertyName.Equals("Checked"))
				{
					aMainItem.IsChecked = anInfo.Checked;
				}
				if (aNotify.PropertyName.Equals("Image"))
				{
					if (anInfo.ImageSource != null)
					{
						ImageSourceConverter ic = new ImageSourceConverter();
						aMainItem.Icon = new Image() { Source = (ImageSource)ic.ConvertFrom(anInfo.ImageSource), SnapsToDevicePixels = true, Height = 16, Width = 16 };
					}
					else
					{
						aMainItem.Icon = null;
					}
				}
				// Rebuilding the submenu already reflects the new children, so there is no further
				// descent.
				if (aNotify.PropertyName.Equals("Commands"))
				{
					PopulateSubMenu(aMainItem, anInfo);
				}
				else
				{
					if (aMainItem.Items != null)
					{
						foreach (Object item in aMainItem.Items)
						{
							if (item is MenuItem)
							{
								MenuItem subMenu = (MenuItem)item;
								RecursiveMenu(subMenu, anInfo, aNotify);
							}
						}
					}
				}
			}
			else
			{
				foreach (Object item in aMainItem.Items)
				{
					if (item is MenuItem)
					{
						MenuItem subMenu = (MenuItem)item;
						RecursiveMenu(subMenu, anInfo, aNotify);
					}
				}
			}
		}

		/// <summary>
		/// Keeps both bars in step with a command: menu items are updated in place by
		/// RecursiveMenu, while matching toolbar buttons are replaced with freshly built ones.
		/// </summary>
		private void CommandInfo_PropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			IBmarkCommand info = (IBmarkCommand)sender;
			foreach (Object item in mainMenu.Items)
			{
				if (item is MenuItem)
				{
					MenuItem menuItem = (MenuItem)item;
					RecursiveMenu(menuItem, info, e);
				}
			}
			// An index loop is used because items are replaced during the pass, which would
			// invalidate a foreach enumerator over the same collection.
			for (int i = 0; i < toolBar.Items.Count; i++)
			{
				Object toolBarItem = toolBar.Items[i];
				if (toolBarItem is ButtonBase)
				{
					ButtonBase menuButton = (ButtonBase)toolBarItem;
					if (menuButton.Tag == info)
					{
						// Every property change rebuilds the whole button, including its tooltip,
						// layout and handlers.
						toolBar.Items[i] = createButton(info);
					}
				}
			}
		}

		private void MenuItem_LostFocus(object sender, RoutedEventArgs e)
		{
			statusTextItem.Content = string.Empty;
		}

		private void MenuItem_GotFocus(object sender, RoutedEventArgs e)
		{
			// Only leaf items put their description in the status bar. Focus on a parent menu
			// leaves the text unchanged.
			if ((((MenuItem)sender).Tag != null) && (((IBmarkCommand)((MenuItem)sender).Tag).Commands.Count <= 0))
			{
				statusTextItem.Content = ((IBmarkCommand)((MenuItem)sender).Tag).Description;
			}
		}


		#endregion

	}

}

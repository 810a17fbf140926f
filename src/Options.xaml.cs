/*
 * Edits the default test drive, test duration and pass count stored in
 * App.PluginHost.Data.Settings. The constructor wires the slider and button handlers.
 * Options_Loaded fills the drive list and sliders from the stored settings. The slider handlers
 * mirror each value into a text box and log it. OK writes the values back unless TrialLock returns
 * true, and Cancel closes without writing anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Bmark
{
	public sealed partial class Options: Window
	{
		public Options()
		{
			base.Icon = App.IconFrame;

			InitializeComponent();

			Loaded += new RoutedEventHandler(Options_Loaded);

			// These are attached before Loaded runs, so the slider values Options_Loaded assigns
			// also fill the text boxes whenever they differ from the sliders' current values.
			DurationSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(DurationSlider_ValueChanged);
			PassesSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(PassesSlider_ValueChanged);
			OkButton.Click += new RoutedEventHandler(OkButton_Click);
			CancelButton.Click += new RoutedEventHandler(CancelButton_Click);
			App.PluginHost.WriteLog("Options window started");
		}

		private void PassesSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The singular label is used only when the value is exactly 1.
			PassesTextBox.Text = ((int)PassesSlider.Value).ToString() + (PassesSlider.Value == 1 ? " pass" : " passes");
			App.PluginHost.WriteLog("Setting pass count to " + PassesTextBox.Text);
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			App.PluginHost.WriteLog("Closing Options window after cancelling the default hard drive change and changes to the test duration and number of passes.");
			Close();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			// When TrialLock returns true, the window closes without saving any setting.
			if (App.PluginHost.TrialLock())
			{
				Close();
				return;
			}
			App.PluginHost.WriteLog("Closing Options window after accepting the default hard drive change and changes to the test duration and number of passes.");
			// Drives are stored as offsets from 'c' (code 99). The selected item's text, such as
			// "D:\", lowercases to 'd' (100), which gives 1, and C gives 0.
			App.PluginHost.Data.Settings.DefaultHardDrive = DriveComboBox.SelectedItem.ToString().ToLower()[0] - 99;
			App.PluginHost.Data.Settings.NumberOfPasses = (int)PassesSlider.Value;
			// The slider works in seconds and the setting in milliseconds, so 30 is stored as
			// 30000.
			App.PluginHost.Data.Settings.TestDuration = (int)DurationSlider.Value * 1000;
			Close();
		}

		private void DurationSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			DurationTextBox.Text = ((int)DurationSlider.Value).ToString() + (DurationSlider.Value == 1 ? " second" : " seconds");
			App.PluginHost.WriteLog("Setting test duration to " + DurationTextBox.Text);
		}

		private void Options_Loaded(object sender, RoutedEventArgs e)
		{
			this.DriveComboBox.Items.Clear();
			// This reverses the saving offset, so 1 + 99 gives 'd'.
			Char DefaultHardDrive = (Char)(App.PluginHost.Data.Settings.DefaultHardDrive + 99);
			foreach (DriveInfo driveTemp in DriveInfo.GetDrives())
			{
				// Only drives from C onward are listed, and A and B are logged and skipped.
				if (driveTemp.Name.ToLower()[0] >= 'c')
				{
					this.DriveComboBox.Items.Add(driveTemp);
					App.PluginHost.WriteLog("Adding drive " + driveTemp.Name);
					if (DefaultHardDrive == driveTemp.Name.ToLower()[0])
						this.DriveComboBox.SelectedItem = driveTemp;
					continue;
				}
				App.PluginHost.WriteLog("Dismissing drive " + driveTemp.Name);
			}
			// An unlisted stored drive is added anyway, so OK always finds a SelectedItem.
			if (this.DriveComboBox.SelectedItem == null)
			{
				App.PluginHost.WriteLog("The default hard drive " + DefaultHardDrive + " could not be found in the list of accessible hard drives, so adding it explicitly.");
				DriveInfo defaultDrive = new DriveInfo(DefaultHardDrive.ToString());
				this.DriveComboBox.Items.Add(defaultDrive);
				this.DriveComboBox.SelectedItem = defaultDrive;
			}

			// Integer division truncates, so 1500 ms shows as 1 second.
			this.DurationSlider.Value = (App.PluginHost.Data.Settings.TestDuration / 1000);
			this.PassesSlider.Value = App.PluginHost.Data.Settings.NumberOfPasses;
		}
	}
}

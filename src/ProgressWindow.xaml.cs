/*
 * A window whose icon is set from ST_Progress.ico before its XAML-defined content is initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Bmark
{
	public sealed partial class ProgressWindow: Window
	{
		public ProgressWindow()
		{
			base.Icon = BitmapFrame.Create(new Uri("ST_Progress.ico", UriKind.RelativeOrAbsolute));
			InitializeComponent();
		}
	}
}

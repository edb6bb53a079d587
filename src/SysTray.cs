using System;
using System.Drawing;
using System.Windows.Forms;

namespace eBayDesktopAuction
{
	/// <summary>
	/// The balloon icons a tray balloon can show.
	/// </summary>
	public enum NotifyIconBalloonIconFlags
	{
		NIIF_INFO = ToolTipIcon.Info
	}

	/// <summary>
	/// The main window's icon in the system tray, which shows balloons such as ending-soon
	/// reminders.
	/// </summary>
	public class SysTray : IDisposable
	{
		private NotifyIcon notifyIcon;

		public SysTray(string text, Icon icon)
		{
			notifyIcon = new NotifyIcon();
			notifyIcon.Text = text;
			notifyIcon.Icon = icon;
			notifyIcon.Visible = true;
		}

		public void ShowBalloonTip(string message, NotifyIconBalloonIconFlags icon, string title)
		{
			notifyIcon.ShowBalloonTip(10000, title, message, (ToolTipIcon)icon);
		}

		public void Dispose()
		{
			notifyIcon.Dispose();
		}
	}
}

/*
 * Starts the desktop application, running the main form's message loop until that form closes.
 */
namespace eBayDesktopAuction
{
	using System;
    using System.Windows.Forms;
    using Microsoft.Win32;

    
	/// <summary>
	/// Summary description for Global.
	/// </summary>
    public class Global
	{
        [STAThread]
        static void Main()
        {
            // Must run before any form or control is created, or visual styles are not applied.
            Application.EnableVisualStyles();
            Application.Run(new frmMain());
        }

	}
}

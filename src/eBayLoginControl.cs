/*
 * Runs the sign-in flow for the app, using three panels that take the same spot in turn: login,
 * waiting and retrieving. Logging in with a saved username whose token has at least two days left
 * sets Settings.LoggedInUser and raises LoginSuccessful at once. Any other username goes to
 * StartLoginProcess, which opens the sign-in page in the browser with a fresh sid and shows the
 * waiting panel. Continue shows the retrieving panel, and its visibility switches a five-second
 * timer. Each tick can start a worker thread that calls eBay.GetToken with that sid and returns to
 * the UI thread through Invoke into LoginSuccess or LoginFail.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace eBayDesktopAuction
{
	/// <summary>
	/// Summary description for eBayLoginControl.
	/// </summary>
	public class eBayLoginControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ComboBox cboUsername;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnLogin;
		private System.Windows.Forms.Panel panelLogin;
		private System.Windows.Forms.Panel panelWaiting;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnContinue;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Label lblRetrieving;
		private System.Windows.Forms.Panel panelRetrieving;
		private System.Windows.Forms.Timer timerRetrieve;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Filled from file when the control is built. The combo items are copied from it once, so
		/// a later Add or Remove does not refresh the dropdown.
		/// </summary>
		private eBayUserCollection savedUsers;
		/// <summary>
		/// A new GUID is made on each StartLoginProcess and put into the sign-in URL. The same
		/// value is later passed to eBay.GetToken, so a second Login before Continue replaces the
		/// sid that the fetch will use.
		/// </summary>
		private string sid = "";

		public delegate void basicDelegate();
		/// <summary>
		/// Invoked directly with no null check, so a handler must be attached before the user can
		/// reach Login.
		/// </summary>
		public event basicDelegate LoginSuccessful;

		/// <summary>
		/// Holds the latest fetch thread. A timer tick starts a new one only when there is none yet
		/// or the previous one has finished, so ticks never overlap two fetches.
		/// </summary>
		Thread retrieveThread = null;

		/// <summary>
		/// Counts the token fetches since Continue; after three that fail, the attempt is reported
		/// as failed and the count resets to zero. A success resets it too.
		/// </summary>
		int loginAttempts = 0;

		public eBayLoginControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			savedUsers = new eBayUserCollection();
			savedUsers.LoadFromFile();
			// Sorted before being copied into the combo, so the dropdown order follows the
			// collection's sort.
			savedUsers.Sort();

			foreach(eBayUser user in savedUsers)
			{
				cboUsername.Items.Add(user.Username);
			}
		}

		protected override void Dispose( bool disposing )
		{
			// Stops a fetch still running, so it cannot reach this.Invoke on a control that is
			// being torn down.
			if(retrieveThread!=null && retrieveThread.IsAlive)
			{
				retrieveThread.Abort();
			}
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cboUsername = new System.Windows.Forms.ComboBox();
			this.lblTitle = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnLogin = new System.Windows.Forms.Button();
			this.panelLogin = new System.Windows.Forms.Panel();
			this.panelWaiting = new System.Windows.Forms.Panel();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnContinue = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.panelRetrieving = new System.Windows.Forms.Panel();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblRetrieving = new System.Windows.Forms.Label();
			this.timerRetrieve = new System.Windows.Forms.Timer(this.components);
			this.panelLogin.SuspendLayout();
			this.panelWaiting.SuspendLayout();
			this.panelRetrieving.SuspendLayout();
			this.SuspendLayout();
			// 
			// cboUsername
			// 
			this.cboUsername.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.cboUsername.Location = new System.Drawing.Point(96, 8);
			this.cboUsername.Name = "cboUsername";
			this.cboUsername.Size = new System.Drawing.Size(216, 21);
			this.cboUsername.TabIndex = 0;
			this.cboUsername.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboUsername_KeyPress);
			// 
			// lblTitle
			// 
			this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTitle.Location = new System.Drawing.Point(8, 8);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(312, 23);
			this.lblTitle.TabIndex = 1;
			this.lblTitle.Text = "Login";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "Username";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnLogin
			// 
			this.btnLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
				| System.Windows.Forms.AnchorStyles.Bottom));
			this.btnLogin.BackColor = System.Drawing.SystemColors.Control;
			this.btnLogin.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnLogin.Location = new System.Drawing.Point(232, 48);
			this.btnLogin.Name = "btnLogin";
			this.btnLogin.TabIndex = 3;
			this.btnLogin.Text = "Login";
			this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
			// 
			// panelLogin
			// 
			this.panelLogin.Controls.Add(this.cboUsername);
			this.panelLogin.Controls.Add(this.label1);
			this.panelLogin.Controls.Add(this.btnLogin);
			this.panelLogin.Location = new System.Drawing.Point(0, 40);
			this.panelLogin.Name = "panelLogin";
			this.panelLogin.Size = new System.Drawing.Size(320, 72);
			this.panelLogin.TabIndex = 4;
			// 
			// panelWaiting
			// 
			this.panelWaiting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.panelWaiting.Controls.Add(this.btnBack);
			this.panelWaiting.Controls.Add(this.btnContinue);
			this.panelWaiting.Controls.Add(this.label2);
			this.panelWaiting.Location = new System.Drawing.Point(0, 112);
			this.panelWaiting.Name = "panelWaiting";
			this.panelWaiting.Size = new System.Drawing.Size(320, 72);
			this.panelWaiting.TabIndex = 5;
			this.panelWaiting.Visible = false;
			// 
			// btnBack
			// 
			this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Bottom));
			this.btnBack.BackColor = System.Drawing.SystemColors.Control;
			this.btnBack.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnBack.Location = new System.Drawing.Point(8, 48);
			this.btnBack.Name = "btnBack";
			this.btnBack.TabIndex = 5;
			this.btnBack.Text = "Back";
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnContinue
			// 
			this.btnContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right) 
				| System.Windows.Forms.AnchorStyles.Bottom));
			this.btnContinue.BackColor = System.Drawing.SystemColors.Control;
			this.btnContinue.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnContinue.Location = new System.Drawing.Point(232, 48);
			this.btnContinue.Name = "btnContinue";
			this.btnContinue.TabIndex = 4;
			this.btnContinue.Text = "Continue";
			this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(304, 32);
			this.label2.TabIndex = 0;
			this.label2.Text = "Once you have successfully completed the eBay sign-in page please click continue." +
				"";
			// 
			// panelRetrieving
			// 
			this.panelRetrieving.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.panelRetrieving.Controls.Add(this.btnCancel);
			this.panelRetrieving.Controls.Add(this.lblRetrieving);
			this.panelRetrieving.Location = new System.Drawing.Point(0, 184);
			this.panelRetrieving.Name = "panelRetrieving";
			this.panelRetrieving.Size = new System.Drawing.Size(320, 72);
			this.panelRetrieving.TabIndex = 6;
			this.panelRetrieving.Visible = false;
			this.panelRetrieving.VisibleChanged += new System.EventHandler(this.panelRetrieving_VisibleChanged);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Bottom));
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnCancel.Location = new System.Drawing.Point(8, 48);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblRetrieving
			// 
			this.lblRetrieving.Location = new System.Drawing.Point(8, 8);
			this.lblRetrieving.Name = "lblRetrieving";
			this.lblRetrieving.Size = new System.Drawing.Size(304, 32);
			this.lblRetrieving.TabIndex = 0;
			this.lblRetrieving.Text = "Retrieving Login Details";
			// 
			// timerRetrieve
			// 
			this.timerRetrieve.Interval = 5000;
			this.timerRetrieve.Tick += new System.EventHandler(this.timerRetrieve_Tick);
			// 
			// eBayLoginControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.panelRetrieving);
			this.Controls.Add(this.panelWaiting);
			this.Controls.Add(this.panelLogin);
			this.Controls.Add(this.lblTitle);
			this.Name = "eBayLoginControl";
			this.Size = new System.Drawing.Size(325, 271);
			this.Load += new System.EventHandler(this.eBayLoginControl_Load);
			this.panelLogin.ResumeLayout(false);
			this.panelWaiting.ResumeLayout(false);
			this.panelRetrieving.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void eBayLoginControl_Load(object sender, System.EventArgs e)
		{
			lblTitle.ForeColor = Color.FromArgb(0x4c, 0x73, 0xB2);
		}

		#region Process eBay login

		private void cboUsername_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter in the combo arrives as '\r' and takes the same path as the Login button.
			// btnLogin_Click ignores its sender and args, so passing nulls is harmless.
			if(e.KeyChar=='\r')
			{
				btnLogin_Click(null,null);
			}
		}

		private void btnLogin_Click(object sender, System.EventArgs e)
		{
			// Text that is only whitespace counts as empty, but FindUser is given the untrimmed
			// text.
			if(cboUsername.Text.Trim()=="")
			{
				MessageBox.Show(this, "You must enter a username.", "eBay Auction Desktop Search", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			eBayUser user = savedUsers.FindUser(cboUsername.Text);
			if(user!=null)
			{
				TimeSpan timeUntilExpiry = user.TokenExpires-DateTime.Now;
				// A token that expires in 36 hours gives 1.5 days and forces a new sign-in. An
				// already expired token gives a negative value and is caught the same way.
				if(timeUntilExpiry.TotalDays<2)
				{
					MessageBox.Show(this, "The agreement with eBay to allow this application to represent you has now expired.\n\nYou must now reconfirm this agreement to continue", "eBay Auction Desktop Search", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					StartLoginProcess();
					// The user is removed only from the in-memory collection; nothing is saved
					// here, so the file keeps the user until a later SaveToFile.
					savedUsers.Remove(user);
					return;
				}
				Settings.LoggedInUser = user;
				LoginSuccessful.Invoke();
			}
			else
			{
				StartLoginProcess();
			}
		}

		#region Get eBay Authorisation

		private void StartLoginProcess()
		{
			sid = Guid.NewGuid().ToString();
			try
			{
				MessageBox.Show(this, "You will now be sent to the eBay login page.\n\nOnce you have logged in please click continue below.", "eBay Auction Desktop Search", MessageBoxButtons.OK, MessageBoxIcon.Information);
				// By argument order, the format string takes Runame as {0} and sid as {1}. If
				// opening the page throws, the catch leaves the panels unchanged, because the swap
				// below only runs after the call succeeds.
				System.Diagnostics.Process.Start(string.Format(Settings.SignInURL,Settings.Runame, sid));
				panelWaiting.Visible = true;
				// The designer places the waiting and retrieving panels lower down (y 112 and
				// 184), so each one is moved onto the login panel's spot when shown.
				panelWaiting.Location = panelLogin.Location;
				panelLogin.Visible = false;
			}
			catch
			{
				MessageBox.Show(this, "An error has occured whilst attempting to open the eBay login page.\n\nPlease try again.", "eBay Auction Desktop Search", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
		}

		private void timerRetrieve_Tick(object sender, System.EventArgs e)
		{
			// The interval is 5000 ms, so the first fetch starts about five seconds after
			// Continue, not at once.
			if((Settings.LoggedInUser==null && retrieveThread==null) || !retrieveThread.IsAlive)
			{
				retrieveThread = new Thread(new ThreadStart(RetrieveToken));
				retrieveThread.Start();
			}
			// Animates the label by adding one dot per tick, and cuts three once five are shown.
			// The dot count therefore runs 1 to 5, then cycles 2, 3, 4, 5.
			if(lblRetrieving.Text.EndsWith("....."))
			{
				lblRetrieving.Text = lblRetrieving.Text.Substring(0,lblRetrieving.Text.Length-3);
			}
			else
			{
				lblRetrieving.Text+=".";
			}
		}

		/// <summary>
		/// Runs on the worker thread. A null result and an exception both count as a failed
		/// attempt, because the counter rises before the call and is only reset on success. With
		/// ticks five seconds apart and each fetch ending within a tick, failure is reported about
		/// fifteen seconds after Continue.
		/// </summary>
		private void RetrieveToken()
		{
			try
			{
				loginAttempts++;
				eBayUser user = eBay.GetToken(sid, cboUsername.Text);
				if(user!=null)
				{
					Settings.LoggedInUser = user;
					loginAttempts = 0;
					// Invoke blocks the worker until LoginSuccess returns, including while the
					// Yes/No box is open.
					this.Invoke(new basicDelegate(LoginSuccess));
				}
			}
			catch(Exception e)
			{
				// Errors are only written to the console; the user sees nothing until the third
				// failure.
				Console.WriteLine("Cannot Login: "+e.Message);
			}
			// A success has reset the count, so only three failed attempts end the process.
			if(loginAttempts >= 3)
			{
				loginAttempts = 0;
				// Any exception from Invoke, such as one raised once the control is disposed, is
				// swallowed here.
				try
				{
					this.Invoke(new basicDelegate(LoginFail));
					timerRetrieve.Enabled = false;
				}
				catch{}
			}
		}

		/// <summary>
		/// Runs on the UI thread through Invoke. It returns to the login panel by reusing the
		/// Cancel handler.
		/// </summary>
		private void LoginFail()
		{
			MessageBox.Show(this, "Login authentication with eBay has failed.\n\nPlease try again.", "Auction Desktop for eBay", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			btnCancel_Click(null, null);
		}

		#endregion

		#region Process results

		/// <summary>
		/// On Yes the logged-in user is added and the whole collection is saved. On No the login
		/// holds for this session only. Hiding the retrieving panel also stops the timer through
		/// VisibleChanged.
		/// </summary>
		private void LoginSuccess()
		{
			DialogResult d = MessageBox.Show(this, "Login successful.\n\nWould you like your details to be remembered to prevent you from needing to log on in future?", "eBay Auction Desktop Search", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
			if(d==DialogResult.Yes)
			{
				savedUsers.Add(Settings.LoggedInUser);
				savedUsers.SaveToFile();
			}
			panelRetrieving.Visible = false;
			panelLogin.Visible = true;
			LoginSuccessful.Invoke();
		}

		#endregion

		private void panelRetrieving_VisibleChanged(object sender, System.EventArgs e)
		{
			// The timer runs exactly while this panel is visible, so hiding the panel from any
			// path stops polling.
			if(panelRetrieving.Visible)
			{
				timerRetrieve.Enabled = true;
			}
			else
			{
				timerRetrieve.Enabled = false;
			}
		}

		#endregion

		#region Cancel Functions

		private void btnContinue_Click(object sender, System.EventArgs e)
		{
			// Cleared so the timer's check treats this as a fresh attempt, with three tries of its
			// own.
			Settings.LoggedInUser = null;
			loginAttempts = 0;
			panelRetrieving.Visible = true;
			panelRetrieving.Location = panelLogin.Location;
			panelWaiting.Visible = false;
		}

		/// <summary>
		/// Also aborts a fetch thread that is still running. Disabling the timer repeats what
		/// hiding the panel already does through VisibleChanged.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			panelRetrieving.Visible = false;
			panelLogin.Visible = true;
			timerRetrieve.Enabled = false;
			if(retrieveThread!=null && retrieveThread.IsAlive)
			{
				retrieveThread.Abort();
			}
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			// The sid is left in place. A later Login on a username that is not saved makes a new
			// one.
			panelLogin.Visible = true;
			panelWaiting.Visible = false;
		}

		#endregion
	}
}

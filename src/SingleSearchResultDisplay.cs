/*
 * A user control that shows one search result: a title link, price with bid count, a time-left
 * countdown, a buy-now badge and a photo. The constructor fills the text from the result, and Load
 * starts a background thread that downloads the picture and hands it back to the UI thread through
 * Invoke. A half-second timer keeps refreshing the time-left label. Clicking the title or photo
 * opens the listing in a browser, while the bid button or badge raises Bid with the result.
 */
using System;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Web;


namespace eBayDesktopAuction
{
	public class SingleSearchResultDisplay : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.LinkLabel lblTitle;

		private System.ComponentModel.IContainer components;

		private PictureBox picBox;
		private Label lblPrice;
		private Label lblTimeLeft;
		private System.Windows.Forms.Timer Timer_TimeLeftUpdate;
		private PictureBox picBuyItNow;
		private Button btnBid;

		/// <summary>
		/// The result this control shows; the picture thread also locks on it while downloading, so
		/// downloads on the same result run one at a time.
		/// </summary>
		private eBaySearchResult result;

		public delegate void BidDelegate(eBaySearchResult s);
		/// <summary>
		/// Raised only from btnBid_Click; with no handler attached, clicking the button or badge
		/// does nothing.
		/// </summary>
		public event BidDelegate Bid;

		private delegate void ShowPictureDelegate();

		Thread displayPictures = null;

		public SingleSearchResultDisplay(eBaySearchResult sr)
		{
			InitializeComponent();

			this.lblTitle.ForeColor = Color.FromArgb(49, 76, 254);
			this.lblTitle.LinkColor = this.lblTitle.ForeColor;

			result = sr;
			this.lblTitle.Text = result.Title;
			
			// Singular wording only for exactly one bid: 1 gives "(1 bid)", while 0 or 3 give "(0
			// bids)" or "(3 bids)".
			if (sr.Bids == 1)
				this.lblPrice.Text = string.Format("Current Price: {0} (1 bid)", result.PriceString);
			else
				this.lblPrice.Text = string.Format("Current Price: {0} ({1} bids)", result.PriceString, sr.Bids.ToString());

			this.lblTimeLeft.Text = "Time Left: " + result.TimeLeft;

			this.picBuyItNow.Visible = (result.IsBuyItNow);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Stops a pending download before the controls go away; GetPictures catches the
			// resulting ThreadAbortException.
			if (displayPictures != null && displayPictures.IsAlive) displayPictures.Abort();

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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SingleSearchResultDisplay));
			this.picBox = new System.Windows.Forms.PictureBox();
			this.lblTitle = new System.Windows.Forms.LinkLabel();
			this.lblPrice = new System.Windows.Forms.Label();
			this.lblTimeLeft = new System.Windows.Forms.Label();
			this.Timer_TimeLeftUpdate = new System.Windows.Forms.Timer(this.components);
			this.picBuyItNow = new System.Windows.Forms.PictureBox();
			this.btnBid = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// picBox
			// 
			this.picBox.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picBox.Location = new System.Drawing.Point(5, 5);
			this.picBox.Name = "picBox";
			this.picBox.Size = new System.Drawing.Size(80, 80);
			this.picBox.TabIndex = 0;
			this.picBox.TabStop = false;
			this.picBox.Click += new System.EventHandler(this.picBox_Click);
			// 
			// lblTitle
			// 
			this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblTitle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTitle.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lblTitle.Location = new System.Drawing.Point(96, 5);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(176, 30);
			this.lblTitle.TabIndex = 1;
			this.lblTitle.TabStop = true;
			this.lblTitle.Text = "Title";
			this.lblTitle.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblTitle_LinkClicked);
			// 
			// lblPrice
			// 
			this.lblPrice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblPrice.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblPrice.Location = new System.Drawing.Point(96, 64);
			this.lblPrice.Name = "lblPrice";
			this.lblPrice.Size = new System.Drawing.Size(184, 24);
			this.lblPrice.TabIndex = 2;
			this.lblPrice.Text = "£0,000.00 (0 bids)";
			// 
			// lblTimeLeft
			// 
			this.lblTimeLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblTimeLeft.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblTimeLeft.Location = new System.Drawing.Point(96, 40);
			this.lblTimeLeft.Name = "lblTimeLeft";
			this.lblTimeLeft.Size = new System.Drawing.Size(184, 24);
			this.lblTimeLeft.TabIndex = 3;
			this.lblTimeLeft.Text = "Time Left: 6d 23h 59m 59s";
			// 
			// Timer_TimeLeftUpdate
			// 
			this.Timer_TimeLeftUpdate.Enabled = true;
			this.Timer_TimeLeftUpdate.Interval = 500;
			this.Timer_TimeLeftUpdate.Tick += new System.EventHandler(this.Timer_TimeLeftUpdate_Tick);
			// 
			// picBuyItNow
			// 
			this.picBuyItNow.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picBuyItNow.Image = ((System.Drawing.Image)(resources.GetObject("picBuyItNow.Image")));
			this.picBuyItNow.Location = new System.Drawing.Point(96, 88);
			this.picBuyItNow.Name = "picBuyItNow";
			this.picBuyItNow.Size = new System.Drawing.Size(54, 15);
			this.picBuyItNow.TabIndex = 4;
			this.picBuyItNow.TabStop = false;
			this.picBuyItNow.Click += new System.EventHandler(this.picBuyItNow_Click);
			// 
			// btnBid
			// 
			this.btnBid.BackColor = System.Drawing.SystemColors.Control;
			this.btnBid.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnBid.Location = new System.Drawing.Point(216, 88);
			this.btnBid.Name = "btnBid";
			this.btnBid.Size = new System.Drawing.Size(64, 20);
			this.btnBid.TabIndex = 5;
			this.btnBid.Text = "Bid Now";
			this.btnBid.Click += new System.EventHandler(this.btnBid_Click);
			// 
			// SingleSearchResultDisplay
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnBid);
			this.Controls.Add(this.picBuyItNow);
			this.Controls.Add(this.lblTimeLeft);
			this.Controls.Add(this.lblPrice);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.picBox);
			this.Name = "SingleSearchResultDisplay";
			this.Size = new System.Drawing.Size(288, 112);
			this.Load += new System.EventHandler(this.SingleSearchResultDisplay_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.SingleSearchResultDisplay_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SingleSearchResultDisplay_MouseMove);
			this.ResumeLayout(false);

		}
		#endregion

		private void SingleSearchResultDisplay_Load(object sender, System.EventArgs e)
		{
			// Started on Load, so the control's handle already exists by the time GetPictures
			// calls Invoke.
			displayPictures = new Thread(new ThreadStart(GetPictures));
			displayPictures.Name = "GetItemPictureThread";
			// As a background thread, it does not keep the process alive if the app exits
			// mid-download.
			displayPictures.IsBackground = true;
			displayPictures.Start();
		}

		private void GetPictures()
		{
			try
			{
				lock(result)
				{
					result.DownloadPicture();
				}

				try 
				{
					// picBox must only be touched on the UI thread, so ShowPicture runs there; any
					// failure to invoke is swallowed and the photo stays blank.
					this.Invoke(new ShowPictureDelegate(ShowPicture));
				}
				catch
				{
				}
			}
			catch (ThreadAbortException)
			{

			}
		}

		private void ShowPicture()
		{
			try
			{
				// Scales the longer side down to 80 and keeps the aspect ratio. For example,
				// 200x100 becomes 80x40 and 100x200 becomes 40x80. A square image takes this
				// branch, and images that fit within 80x80 are shown at full size.
				if (result.Picture.Size.Width > 80 && result.Picture.Size.Width >= result.Picture.Size.Height)
				{
					this.picBox.Image = Utils.CreateThumbnail(result.Picture, 80, (int)(80.0/result.Picture.Size.Width*result.Picture.Size.Height), 100);
				}
				else if (result.Picture.Size.Height > 80 && result.Picture.Size.Height > result.Picture.Size.Width)
				{
					this.picBox.Image = Utils.CreateThumbnail(result.Picture, (int)(80.0/result.Picture.Size.Height*result.Picture.Size.Width), 80, 100);
				}
				else
				{
					this.picBox.Image = result.Picture;
				}


				this.picBox.Size = picBox.Image.Size;

				// Centres a narrow image in the 80-pixel slot that starts at x=5; a 40-wide image
				// lands at 5 + 20 = 25.
				if (this.picBox.Size.Width < 80)
					this.picBox.Location = new Point(5 + (80 - this.picBox.Size.Width) / 2, 5);
				else
					this.picBox.Location = new Point(5, 5);

				this.picBox.BorderStyle = BorderStyle.FixedSingle;
			}
			catch {}
		}

		private void SingleSearchResultDisplay_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Draws a separator along the bottom edge that stops 5 pixels short of the right side.
			e.Graphics.DrawLine(Pens.DarkGray, new Point(0, this.Height - 1), new Point(this.Width - 5, this.Height - 1));
		}

		private void lblTitle_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Only non-empty URLs that begin with "http" are opened; anything else is ignored.
			if (result.URL != null && result.URL != "" && result.URL.StartsWith("http"))
			{
				try
				{
					// w is the screen width left over beside the parent form. The browser is sized
					// to fill that space, and the form is moved to the right edge to sit beside
					// it.
					int w = Screen.PrimaryScreen.WorkingArea.Width - ParentForm.Width;
					int h = Screen.PrimaryScreen.WorkingArea.Height;

					System.Diagnostics.Process.Start("http://www.windowsizer.example/resize_window.asp?w=" + w.ToString() + "&h= " + h.ToString() + "&u=" + HttpUtility.UrlEncode(eBay.GetCommissionLink(result.URL)));
					Console.WriteLine(eBay.GetCommissionLink(result.URL));
					ParentForm.Location = new Point(w, 0);
				}
				catch
				{
					MessageBox.Show(this, "Error opening browser", "eBay Desktop Auction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		private void Timer_TimeLeftUpdate_Tick(object sender, System.EventArgs e)
		{
			// Time-left text of three characters or fewer is shown in red.
			if (result.TimeLeft.Length <= 3)
				this.lblTimeLeft.ForeColor = Color.Red;
			else
				this.lblTimeLeft.ForeColor = Color.Black;

			this.lblTimeLeft.Text = "Time Left: " + result.TimeLeft;

			// Once the listing has ended, bidding and buy-now are hidden, but the timer keeps
			// updating the label.
			if (result.TimeLeft == "ENDED")
			{
				this.btnBid.Visible = false;
				this.picBuyItNow.Visible = false;
			}
		}

		private void SingleSearchResultDisplay_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Focus();
		}

		private void picBox_Click(object sender, System.EventArgs e)
		{
			// Passing null is harmless because lblTitle_LinkClicked never reads its event
			// arguments.
			lblTitle_LinkClicked(sender, null);
		}

		private void picBuyItNow_Click(object sender, System.EventArgs e)
		{
			btnBid_Click(sender, e);
		}

		private void btnBid_Click(object sender, System.EventArgs e)
		{
			// The bid button and the buy-now badge hand this result to whoever listens, which
			// opens the bid panel. The photo opens the same listing page as the title.
			if (Bid != null)
				Bid(result);
		}

	}
}

/*
 * Shows the user's bids on active items as a scrolling list of item displays, and pops up a tray
 * reminder when one of those items is close to ending. UpdateDisplay clears the list, stops any
 * load still running and starts GetItems on a background thread. GetItems fetches the items and
 * uses Invoke to hand them to ShowResults, or an error message to GetFailed, on the UI thread. A
 * one-second timer reloads the list while the control is hidden and checks the loaded items
 * against the reminder intervals. A bid click on any item display is passed on to BidClicked
 * subscribers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace eBayDesktopAuction
{
	public class BidViewer : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.Label lblTotal;
		private System.Windows.Forms.Button btnRefresh;
		private System.Windows.Forms.Label lblLoading;
		private System.Windows.Forms.Timer timerLoading;
		private System.Windows.Forms.Timer timerRefreshAndRemind;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The single load thread, replaced on each UpdateDisplay call; a running one is aborted
		/// before a new one starts and on dispose.
		/// </summary>
		private Thread updateThread;
		private SingleSearchResultDisplay.BidDelegate bidClicked;
		/// <summary>
		/// The item list the reminder timer reads; it is null while loading, after a failure, or
		/// when no items came back.
		/// </summary>
		private eBaySearchResultCollection resultsColl = null;

		public BidViewer()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The load thread is aborted first so it cannot Invoke back into this control while
			// the control is being torn down.
			if(updateThread != null && updateThread.IsAlive)
				updateThread.Abort();

			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
			this.panel = new System.Windows.Forms.Panel();
			this.lblTotal = new System.Windows.Forms.Label();
			this.btnRefresh = new System.Windows.Forms.Button();
			this.lblLoading = new System.Windows.Forms.Label();
			this.timerLoading = new System.Windows.Forms.Timer(this.components);
			this.timerRefreshAndRemind = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.panel.AutoScroll = true;
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(304, 256);
			this.panel.TabIndex = 0;
			// 
			// lblTotal
			// 
			this.lblTotal.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.lblTotal.Location = new System.Drawing.Point(0, 256);
			this.lblTotal.Name = "lblTotal";
			this.lblTotal.Size = new System.Drawing.Size(168, 23);
			this.lblTotal.TabIndex = 1;
			this.lblTotal.Text = "Total Bidding: 10 items";
			this.lblTotal.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnRefresh.Location = new System.Drawing.Point(240, 258);
			this.btnRefresh.Name = "btnRefresh";
			this.btnRefresh.Size = new System.Drawing.Size(64, 20);
			this.btnRefresh.TabIndex = 2;
			this.btnRefresh.Text = "Refresh";
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// lblLoading
			// 
			this.lblLoading.Location = new System.Drawing.Point(56, 96);
			this.lblLoading.Name = "lblLoading";
			this.lblLoading.Size = new System.Drawing.Size(200, 80);
			this.lblLoading.TabIndex = 0;
			this.lblLoading.Text = "Loading....";
			this.lblLoading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// timerLoading
			// 
			this.timerLoading.Interval = 800;
			this.timerLoading.Tick += new System.EventHandler(this.timerLoading_Tick);
			// 
			// timerRefreshAndRemind
			// 
			this.timerRefreshAndRemind.Interval = 1000;
			this.timerRefreshAndRemind.Tick += new System.EventHandler(this.timerRefresh_Tick);
			// 
			// BidViewer
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblLoading);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.lblTotal);
			this.Controls.Add(this.panel);
			this.Name = "BidViewer";
			this.Size = new System.Drawing.Size(312, 280);
			this.Load += new System.EventHandler(this.BidViewer_Load);
			this.ResumeLayout(false);

		}
		#endregion

		public bool IsClear
		{
			// True when the panel holds no item displays, which includes after a load that
			// returned no items.
			get{return (panel.Controls.Count < 1);}
		}

		public void Clear()
		{
			// Each display is disposed, which takes it out of the panel and stops its picture
			// download.
			while(panel.Controls.Count > 0)
				panel.Controls[0].Dispose();
			lblTotal.Visible = false;
		}
		

		public void UpdateDisplay()
		{
			this.Clear();

			// Aborting the old load makes GetItems swallow the ThreadAbortException silently, so
			// its stale results are never shown.
			if(updateThread != null && updateThread.IsAlive)
			{
				updateThread.Abort();
				updateThread = null;
				Thread.Sleep(0);				
			}

			lblLoading.Visible = true;
			lblLoading.Text = "Loading";
			timerLoading.Enabled = true;
			// Resetting the list stops the reminder timer from checking old items while the new
			// load runs.
			resultsColl = null;

			updateThread = new Thread(new ThreadStart(this.GetItems));
			updateThread.Name = "updateBidsThread";
			updateThread.IsBackground = true;
			updateThread.Start();
		}

		private void GetItems()
		{
			try
			{
				eBaySearchResultCollection results = eBay.ActiveBidItems();
				// Invoke runs ShowResults on the UI thread, because the panel's controls can only
				// be changed there.
				this.Invoke(new showResultsDelegate(ShowResults), new object[] {results});
				
			}
			catch(ThreadAbortException)
			{
				//don't do anything;
			}
			catch(eBayException ex)
			{
				this.Invoke(new getFailedDelegate(GetFailed), new object[]{ex.Message});
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
				Console.WriteLine(ex.StackTrace);
				// An empty message tells GetFailed to show the generic error text instead of
				// eBay's.
				this.Invoke(new getFailedDelegate(GetFailed), new object[]{""});
			}
		}
		
		delegate void getFailedDelegate(string msg);
		private void GetFailed(string msg)
		{
			lblLoading.Visible = true;
			timerLoading.Enabled = false;
			if(msg == "")
				lblLoading.Text = "There was an error obtaining your bidding details";
			else
				lblLoading.Text = "eBay gave the following error:  " + msg;
		}

		delegate void showResultsDelegate(eBaySearchResultCollection results);
		private void ShowResults(eBaySearchResultCollection results)
		{		
			timerLoading.Enabled = false;

			// With no items, resultsColl stays null from UpdateDisplay, so no reminders are
			// checked.
			if(results.Count < 1)
			{
				lblLoading.Visible = true;
				lblLoading.Text = "You have no bids on active items.";
			}
			else
			{
				lblLoading.Visible = false;

				// Displays are stacked top to bottom; for example, heights of 60 place them at y =
				// 0, 60 and 120.
				int y = 0;
				resultsColl = results;

				lblTotal.Visible = true;
				lblTotal.Text = "Total Bidding: " + resultsColl.Count + " items";

				SingleSearchResultDisplay resultDisplay;
				foreach(eBaySearchResult sErb in resultsColl)
				{
					//create display
					resultDisplay = new SingleSearchResultDisplay(sErb);
					resultDisplay.MouseWheel += new MouseEventHandler(resultDisplay_MouseWheel);

					//set sizer
					resultDisplay.Width = this.Width;
					resultDisplay.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;

					resultDisplay.Location = new Point(0, y);	
					resultDisplay.Bid+=new SingleSearchResultDisplay.BidDelegate(resultDisplay_Bid);
						
					//increase y for next display
					y += resultDisplay.Height;
						
					//Add to panel
					panel.Controls.Add(resultDisplay);					
				}
			}			
		}

		private void resultDisplay_MouseWheel(object sender, MouseEventArgs e)
		{
			this.AutoScrollPosition = new Point(e.Delta * 10, this.AutoScrollPosition.Y);
		}

		public event SingleSearchResultDisplay.BidDelegate BidClicked
		{
			// Subscribers are kept in bidClicked, which resultDisplay_Bid calls for every item
			// display.
			add { bidClicked = (SingleSearchResultDisplay.BidDelegate) Delegate.Combine(bidClicked, value); }
			remove { bidClicked = (SingleSearchResultDisplay.BidDelegate) Delegate.Remove(bidClicked, value); }
		}
		private void resultDisplay_Bid(eBaySearchResult s)
		{
			bidClicked(s);
		}
			
		#region some updates

		private void timerLoading_Tick(object sender, System.EventArgs e)
		{
			// The text cycles every 800 ms through Loading, Loading., Loading.., Loading... and
			// Loading...., then starts again.
			if(lblLoading.Text == "Loading....")
				lblLoading.Text = "Loading";
			else
				lblLoading.Text = lblLoading.Text + ".";
		}

		private void btnRefresh_Click(object sender, System.EventArgs e)
		{
			UpdateDisplay();
		}

		private void BidViewer_Load(object sender, System.EventArgs e)
		{
			timerRefreshAndRemind.Enabled = true;
			UpdateDisplay();	
		}

		int callCount = 0;
		/// <summary>
		/// The timer ticks every 1000 ms; the first reload check passes on tick 31 and then every
		/// 30 ticks after that, and it reloads only when the control is hidden.
		/// </summary>
		private void timerRefresh_Tick(object sender, System.EventArgs e)
		{
			//every 30 time we are called, update (about 30 seconds)
			if(callCount >= 30)
			{
				callCount = 0;
				if(!this.Visible)
				{
					UpdateDisplay();
				}
			}
			
			callCount++;

			//check to see if we have to remind
			if(resultsColl != null)
			{
				string message;
				foreach(eBaySearchResult sErb in resultsColl)
				{					
					foreach(int i in Settings.BiddingReminderIntervals)
					{
						// The intervals run shortest first, so the break stops at the nearest
						// interval that the time left is under, and each tick an item is
						// checked against only that one.
						if(sErb.TotalMinutesLeft < i)
						{
							// The key joins the item ID and the interval, for example "123_60", so
							// each item is reminded at most once per interval, even across
							// reloads.
							if(Settings.MainSystemTray != null && !Settings.BiddingRemindersDisplayed.Contains(sErb.ID + "_" + i.ToString()))
							{
								message = "The Item \"";

								//trim the title if its too long
								if(sErb.Title.Length > 50)
									message += sErb.Title.Substring(0,47) + "...";
								else
									message += sErb.Title;

								message += "\" will end in " + sErb.TimeLeft + ". \n\n";
							
								// The reserve check comes first, so an unmet reserve hides the
								// bidder status.
								if(!sErb.ReserveMet)
									message += "The reserve has not yet been met.";
								else if(sErb.QtyBid == sErb.QtyWon)
									message += "You are currently the highest bidder.";
								else if(sErb.QtyWon < 1)
									message += "You are NOT currently the highest bidder.";
								else
									message += string.Format("You are the highest bidder for {0} of {1}.", sErb.QtyWon, sErb.QtyBid);

								message += "\n\n";
								message += "Current Price: " + sErb.PriceString;

								//show it
								Settings.MainSystemTray.ShowBalloonTip(message, NotifyIconBalloonIconFlags.NIIF_INFO, "Item Ending Soon");
								Settings.BiddingRemindersDisplayed.Add(sErb.ID + "_" + i.ToString());
							}
							break;
						}
					}
				}
			}
		}

		
		#endregion
	}
}

/*
 * A user control that takes one item through placing an offer. StartBiddingProcess checks the
 * listing type, shows the title and starts a background thread that refreshes the item's price
 * details. That thread returns to the UI thread with Invoke, calling RetrievingSuccessful to set
 * the currency, quantity limit and price rules, or RetrievingFailed on error. The bid button
 * checks the entered amount and quantity against the refreshed item, locks the inputs and starts a
 * second thread that sends the offer and reports through BidSuccess or BidFailed. The
 * CancelClicked event tells the host to close after a cancel or a successful offer.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace eBayDesktopAuction
{
	public class BidControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel panelBid;
		private System.Windows.Forms.TextBox txtPrice;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox txtQuantity;
		private System.Windows.Forms.Label lblCurrencyPrefix;
		private System.Windows.Forms.Label lblCurrencyPostfix;
		private System.Windows.Forms.Button btnBid;
		private System.Windows.Forms.PictureBox picBuyItNow;
		private System.Windows.Forms.ToolTip toolTip;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Runs GetItemDetails; aborted when a new item starts, on cancel and on dispose.
		/// </summary>
		private Thread getItemDetailsThread = null;
		/// <summary>
		/// Set by StartBiddingProcess before any worker starts; GetItemDetails and PlaceBid lock on
		/// it while updating or reading it.
		/// </summary>
		private eBaySearchResult item = null;
		/// <summary>
		/// Runs PlaceBid; a new bid click aborts any live one, so at most one is kept.
		/// </summary>
		private Thread placeBidThread = null;
		private System.Windows.Forms.Label lblMaxQuantity;
		
		public BidControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Stop the details fetch and the offer first, so neither can Invoke back into a control
			// that is being disposed.
			if( getItemDetailsThread != null && getItemDetailsThread.IsAlive)
			{
				getItemDetailsThread.Abort();
			}
			if( placeBidThread != null && placeBidThread.IsAlive)
			{
				placeBidThread.Abort();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BidControl));
			this.lblTitle = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.panelBid = new System.Windows.Forms.Panel();
			this.lblMaxQuantity = new System.Windows.Forms.Label();
			this.picBuyItNow = new System.Windows.Forms.PictureBox();
			this.txtPrice = new System.Windows.Forms.TextBox();
			this.lblCurrencyPostfix = new System.Windows.Forms.Label();
			this.lblCurrencyPrefix = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.txtQuantity = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnBid = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.panelBid.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTitle.Location = new System.Drawing.Point(7, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(312, 16);
			this.lblTitle.TabIndex = 2;
			this.lblTitle.Text = "Bid";
			// 
			// lblInfo
			// 
			this.lblInfo.Location = new System.Drawing.Point(8, 24);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(312, 24);
			this.lblInfo.TabIndex = 3;
			this.lblInfo.Text = "Retrieving item\'s details...";
			// 
			// btnCancel
			// 
			this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCancel.Location = new System.Drawing.Point(8, 108);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(96, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel Bidding";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// panelBid
			// 
			this.panelBid.Controls.Add(this.lblMaxQuantity);
			this.panelBid.Controls.Add(this.picBuyItNow);
			this.panelBid.Controls.Add(this.txtPrice);
			this.panelBid.Controls.Add(this.lblCurrencyPostfix);
			this.panelBid.Controls.Add(this.lblCurrencyPrefix);
			this.panelBid.Controls.Add(this.label5);
			this.panelBid.Controls.Add(this.txtQuantity);
			this.panelBid.Controls.Add(this.label1);
			this.panelBid.Location = new System.Drawing.Point(0, 48);
			this.panelBid.Name = "panelBid";
			this.panelBid.Size = new System.Drawing.Size(320, 56);
			this.panelBid.TabIndex = 5;
			// 
			// lblMaxQuantity
			// 
			this.lblMaxQuantity.Location = new System.Drawing.Point(128, 32);
			this.lblMaxQuantity.Name = "lblMaxQuantity";
			this.lblMaxQuantity.Size = new System.Drawing.Size(104, 23);
			this.lblMaxQuantity.TabIndex = 9;
			this.lblMaxQuantity.Text = "(max = 10)";
			this.lblMaxQuantity.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// picBuyItNow
			// 
			this.picBuyItNow.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picBuyItNow.Image = ((System.Drawing.Image)(resources.GetObject("picBuyItNow.Image")));
			this.picBuyItNow.Location = new System.Drawing.Point(176, 12);
			this.picBuyItNow.Name = "picBuyItNow";
			this.picBuyItNow.Size = new System.Drawing.Size(54, 15);
			this.picBuyItNow.TabIndex = 8;
			this.picBuyItNow.TabStop = false;
			this.picBuyItNow.Click += new System.EventHandler(this.picBuyItNow_Click);
			// 
			// txtPrice
			// 
			this.txtPrice.Location = new System.Drawing.Point(72, 8);
			this.txtPrice.Name = "txtPrice";
			this.txtPrice.Size = new System.Drawing.Size(56, 20);
			this.txtPrice.TabIndex = 1;
			this.txtPrice.Text = "";
			// 
			// lblCurrencyPostfix
			// 
			this.lblCurrencyPostfix.Location = new System.Drawing.Point(128, 8);
			this.lblCurrencyPostfix.Name = "lblCurrencyPostfix";
			this.lblCurrencyPostfix.Size = new System.Drawing.Size(48, 23);
			this.lblCurrencyPostfix.TabIndex = 6;
			this.lblCurrencyPostfix.Text = "GBP";
			this.lblCurrencyPostfix.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblCurrencyPrefix
			// 
			this.lblCurrencyPrefix.Location = new System.Drawing.Point(62, 8);
			this.lblCurrencyPrefix.Name = "lblCurrencyPrefix";
			this.lblCurrencyPrefix.Size = new System.Drawing.Size(16, 23);
			this.lblCurrencyPrefix.TabIndex = 5;
			this.lblCurrencyPrefix.Text = "£";
			this.lblCurrencyPrefix.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 32);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 23);
			this.label5.TabIndex = 4;
			this.label5.Text = "Quantity";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtQuantity
			// 
			this.txtQuantity.Location = new System.Drawing.Point(72, 32);
			this.txtQuantity.Name = "txtQuantity";
			this.txtQuantity.Size = new System.Drawing.Size(56, 20);
			this.txtQuantity.TabIndex = 3;
			this.txtQuantity.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "Amount";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnBid
			// 
			this.btnBid.BackColor = System.Drawing.SystemColors.Control;
			this.btnBid.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnBid.Location = new System.Drawing.Point(240, 108);
			this.btnBid.Name = "btnBid";
			this.btnBid.TabIndex = 8;
			this.btnBid.Text = "Bid Now >>>";
			this.btnBid.Click += new System.EventHandler(this.btnBid_Click);
			// 
			// BidControl
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.panelBid);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.btnBid);
			this.Name = "BidControl";
			this.Size = new System.Drawing.Size(326, 135);
			this.Load += new System.EventHandler(this.BidControl_Load);
			this.panelBid.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#region Form Load And Prepare

		private void BidControl_Load(object sender, System.EventArgs e)
		{
			// The title colour is set in code at load rather than in the designer block.
			lblTitle.ForeColor = Color.FromArgb(76,115,178);
		}

		/// <summary>
		/// Returns false without starting a fetch when the listing type cannot take an offer; the
		/// bid panel and button stay hidden until details arrive.
		/// </summary>
		public bool StartBiddingProcess(eBaySearchResult s)
		{
			lblInfo.Text = "Retrieving item's details...";
			panelBid.Visible = false;
			btnBid.Visible = false;			
			// The item is stored before the type check, so a rejected item still replaces the
			// previous one.
			item = s;
			//Forget about running another thread to get the item's details
			if(getItemDetailsThread != null && getItemDetailsThread.IsAlive)
			{
				getItemDetailsThread.Abort();
				getItemDetailsThread = null;
				// Sleep(0) gives up the rest of this time slice so the aborted thread can be
				// scheduled.
				Thread.Sleep(0);
			}

			//Currently, it is not possible to bid on an ad, half or personal offer
			if(s.ListingType == eBayListingType.AdType ||
				s.ListingType == eBayListingType.Half ||
				s.ListingType == eBayListingType.PersonalOffer ||
				s.ListingType == eBayListingType.Unknown )
			{
				MessageBox.Show(this,"It is not currently possible to place an offer on this item using this tool.","eBay Auction Desktop Search",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return false;
			}

			//Title
			if(item.Title.Length <= 30)
			{
				lblTitle.Text = "Bid - " + item.Title;
			}
			else
			{
				lblTitle.Text = "Bid - " + item.Title.Substring(0,30) + "...";
			}

			getItemDetailsThread = new Thread(new ThreadStart(GetItemDetails));
			// A background thread does not keep the process alive on exit.
			getItemDetailsThread.IsBackground = true;
			getItemDetailsThread.Name = "getItemDetailsThread";
			getItemDetailsThread.Start();
			return true;
		}

		#endregion
		#region Get Item's Details

		private delegate void basicDelegate();

		public  void GetItemDetails()
		{
			try
			{
				lock(this.item)
				{
					eBay.UpdateItemPrice(this.item);
				}
				// Controls may only be touched on the UI thread, so the result is applied through
				// Invoke, which waits until RetrievingSuccessful returns.
				this.Invoke(new basicDelegate(this.RetrievingSuccessful));
			}
			catch(ThreadAbortException){}
			catch(Exception exp)
			{
				Console.WriteLine(exp.Message);
				Console.WriteLine(exp.StackTrace);
				// The error text and stack trace go only to the console; the user just sees the
				// failure message.
				this.Invoke(new basicDelegate(this.RetrievingFailed));
			}
		}

		public void RetrievingSuccessful()
		{
			// Inputs are reset each time so values left by an earlier item do not carry over.
			this.txtQuantity.Text = "1";
			this.txtPrice.Text = "";
			this.lblMaxQuantity.Text = "(max = " + item.Quantity.ToString() + ")";
			// Both currency labels are cleared and then only one is filled: a symbol prefix for
			// USD, GBP or EUR, otherwise the currency code as a postfix.
			this.lblCurrencyPostfix.Text = "";
			this.lblCurrencyPrefix.Text = "";
			// Quantity can only be changed when more than one unit is listed.
			this.txtQuantity.Enabled = item.Quantity > 1;
			
			//Currency
			if(item.Currency == "USD")
				this.lblCurrencyPrefix.Text = "$";
			else if(item.Currency == "GBP")
				this.lblCurrencyPrefix.Text =  "£";
			else if(item.Currency == "EUR")
				this.lblCurrencyPrefix.Text = "€";
			else
				this.lblCurrencyPostfix.Text = item.Currency;

			//Fixed, Buy It Now, Auction Etc...
			picBuyItNow.Visible = item.IsBuyItNow;
			// The tooltip is set only for buy-it-now items, so other items keep whatever text an
			// earlier item set.
			if(item.IsBuyItNow)
				toolTip.SetToolTip(picBuyItNow,"BuyItNow for " + item.BuyItNowPriceString);

			//Display Correct Price/Bid Info
			if(item.ListingType == eBayListingType.Chinese ||
				item.ListingType == eBayListingType.Live ||
				item.ListingType == eBayListingType.Dutch ||
				item.ListingType == eBayListingType.Auction)
			{
				// Auction-style listings take any amount typed by the user, checked later in
				// btnBid_Click.
				lblInfo.Text = string.Format("The current price is {0}. You must place a minimum bid of {1}.",item.PriceString,item.MinimumToBidString);
				txtPrice.Enabled = true;
			}
			else if(item.ListingType == eBayListingType.FixedPriceItem)
			{
				lblInfo.Text = string.Format("This listing is a Fixed Price item for {0}.",item.PriceString);
				// With comma grouping, "N" turns 1234.5 into "1,234.50". Removing the culture's group
				// separators gives "1234.50", which parses back in PlaceBid.
				txtPrice.Text = item.Price.ToString("N").Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator,"");
				// Fixed price listings lock the amount to the listing price.
				txtPrice.Enabled = false;
			}

			// For listing types in neither branch, lblInfo keeps its retrieving text and txtPrice
			// keeps its earlier Enabled state.
			panelBid.Visible = true;
			btnBid.Visible = true;
			btnBid.Enabled = true;
		}

		public void RetrievingFailed()
		{
			lblInfo.Text = "Error Retrieving Item's Details.";
		}

		#endregion
		#region Cancel
		
		/// <summary>
		/// Raised by the cancel button and, with null sender and args, after a successful offer.
		/// </summary>
		public event System.EventHandler CancelClicked = null;
		
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Both workers are aborted before the event is raised, so neither calls Invoke after
			// the host reacts.
			if(getItemDetailsThread != null && getItemDetailsThread.IsAlive)
			{
				getItemDetailsThread.Abort();
				getItemDetailsThread = null;
				Thread.Sleep(0);
			}
			if(placeBidThread != null && placeBidThread.IsAlive)
			{
				placeBidThread.Abort();
				placeBidThread = null;
				Thread.Sleep(0);
			}
			if(CancelClicked != null)
			{
				CancelClicked(sender,e);
			}
		}

		#endregion
		#region Bid

		private void btnBid_Click(object sender, System.EventArgs e)
		{
			// TimeLeft is compared with the literal "ENDED"; an ended listing goes through the
			// cancel path, which closes the host.
			if(item.TimeLeft == "ENDED")
			{
				MessageBox.Show(this,"This item's listing has now ended, bids can no longer be placed.", "eBay Auction Desktop Search", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				btnCancel_Click(null,null);
				return;
			}
			// The text is checked before int.Parse and double.Parse below, so those parses do not
			// throw on bad input.
			if(!Utils.IsInt(txtQuantity.Text))
			{
				MessageBox.Show(this,"Invalid Quantity entered.","eBay Auction Desktop Search",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			if(!Utils.IsDouble(txtPrice.Text))
			{
				MessageBox.Show(this,"Invalid Bid Amount entered.","eBay Auction Desktop Search",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			int userQuantity = int.Parse(this.txtQuantity.Text);
			double userBid = double.Parse(this.txtPrice.Text);
			// Quantity must be from 1 to item.Quantity; with 3 listed, 0 and 4 are rejected.
			if(userQuantity <= 0 || userQuantity > item.Quantity)
			{
				MessageBox.Show(this,"Invalid Quantity entered.","eBay Auction Desktop Search",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			if(item.IsBuyItNow && userBid > item.BuyItNowPrice)
			{
				MessageBox.Show(this,"You have entered a bid amount that is greater that the buy it now price of " + item.BuyItNowPriceString,"eBay Auction Desktop Search",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			// An amount equal to the buy-it-now price passes even below the minimum: with a
			// minimum of 12 and a buy-it-now price of 10, entering 10 passes.
			if(userBid < item.MinimumToBid && userBid != item.BuyItNowPrice)
			{
				MessageBox.Show(this,"You must enter a bid of at least " + item.MinimumToBidString,"eBay Auction Desktop Search",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			// Reformatted with "N", so 12.5 becomes "12.50"; PlaceBid and BidSuccess parse this
			// text again.
			txtPrice.Text = double.Parse(txtPrice.Text).ToString("N");
			// The inputs stay disabled while the offer runs; BidFailed enables them again.
			txtPrice.Enabled = false;
			txtQuantity.Enabled = false;
			btnBid.Enabled = false;

			if(placeBidThread != null && placeBidThread.IsAlive)
			{
				placeBidThread.Abort();
				placeBidThread = null;
				Thread.Sleep(0);
			}
			placeBidThread = new Thread(new ThreadStart(PlaceBid));
			placeBidThread.IsBackground = true;
			placeBidThread.Name = "placeBidThread";
			placeBidThread.Start();
		}

		private void PlaceBid()
		{
			try
			{
				//Get Bid Parameters
				double bid;
				int quantity;
				string id,bidType;
				lock(this.txtPrice)
				{
					// double.Parse accepts group separators by default, so the "N" text, such as
					// "1,234.50", parses back.
					bid = double.Parse(this.txtPrice.Text);
				}
				lock(this.txtQuantity)
				{
					quantity = int.Parse(this.txtQuantity.Text);
				}
				lock(this.item)
				{
					id = item.ID;
					// Fixed price listings are sent as "Purchase" and every other type as "Bid".
					if(item.ListingType == eBayListingType.FixedPriceItem)
						bidType = "Purchase";
					else
						bidType = "Bid";
				}

				//Perform Bid
				eBayBidResponse response = eBay.PlaceOffer(id,bidType,bid,quantity);

				//Success
				this.Invoke(new bidSuccessDelegate(this.BidSuccess),new object[]{response});
			}
			catch(ThreadAbortException){}
			catch(eBayException exp)
			{
				//Handle eBay exception
				this.Invoke(new bidErrorDelegate(this.BidFailed), new object[] { "eBay returned the following error message:\n\n" + exp.Message });
			}
			catch(Exception exp)
			{
				//Handle generic exception
				this.Invoke(new bidErrorDelegate(this.BidFailed), new object[] { "An unexpected error occured:\n\n" + exp.Message });
			}
		}

		private delegate void bidSuccessDelegate(eBayBidResponse b);
		private void BidSuccess(eBayBidResponse b)
		{
			// The price and minimum returned by the offer are copied into the shared item so later
			// checks use them.
			item.Price = b.Price;
			item.MinimumToBid = b.MinimumToBid;
			
			//Show result message
			string message = "";
			// A fixed price listing, or an amount equal to the buy-it-now price on a buy-it-now
			// listing, is reported as a purchase.
			if(this.item.ListingType == eBayListingType.FixedPriceItem || (item.IsBuyItNow && double.Parse(this.txtPrice.Text) == item.BuyItNowPrice))
			{
				message = "You have now agreed to purchase this item.";
			}
			else
			{
				// Whether the user leads is decided by comparing the returned high bidder with the
				// logged-in username.
				if(b.HighBidder == Settings.LoggedInUser.Username)
				{
					message += "You are currently the high bidder.\n\n";
				}
				else
				{
					message += "You are NOT currently the high bidder.\n\n";
				}

				if(!b.ReserveMet)
				{
					message += "The reserve price for this item has NOT yet been met.\n\n";
				}
				
				// item.Price is formatted with the default double format, not as PriceString.
				message += string.Format("Current Price is {0}.\n\n",item.Price);
			}
			
			// After the box closes, CancelClicked is raised with null arguments so the host
			// closes.
			MessageBox.Show(this,message,"eBay Auction Desktop Search",MessageBoxButtons.OK,MessageBoxIcon.Information);
			
			//Inform Form to Close
			if(CancelClicked != null)CancelClicked(null,null);
		}

		private delegate void bidErrorDelegate(string message);
		/// <summary>
		/// Enables again what btnBid_Click disabled, following the same listing-type rules as
		/// RetrievingSuccessful; txtPrice keeps its reformatted text.
		/// </summary>
		private void BidFailed(string message)
		{
			MessageBox.Show(this,message,"eBay Auction Desktop Search",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			btnBid.Enabled = true;
			txtQuantity.Enabled = item.Quantity > 1;
			picBuyItNow.Visible = item.IsBuyItNow;
			if(item.IsBuyItNow)
				toolTip.SetToolTip(picBuyItNow,"BuyItNow for " + item.BuyItNowPriceString);

			//Fixed, Buy It Now, Auction Etc...
			if(item.ListingType == eBayListingType.Chinese ||
				item.ListingType == eBayListingType.Live ||
				item.ListingType == eBayListingType.Dutch ||
				item.ListingType == eBayListingType.Auction)
			{
				txtPrice.Enabled = true;
			}
			else if(item.ListingType == eBayListingType.FixedPriceItem)
			{
				txtPrice.Enabled = false;
			}
		}

		#endregion

		private void picBuyItNow_Click(object sender, System.EventArgs e)
		{
			// Uses the default double format, so 10 shows as "10"; that value then equals
			// BuyItNowPrice in btnBid_Click's minimum check.
			txtPrice.Text = item.BuyItNowPrice.ToString();
		}
	}
}

/*
 * Shows one page of search results as a vertical stack of per-result displays in a scrolling
 * panel, with previous, next and cancel links below it. DisplayResults clears the old displays,
 * keeps the result collection, sets which links show from the total count and page number, and
 * adds one display per result. The previous and next links change the kept collection's page
 * number and raise an event with the query and the new page. Bid clicks from each display are
 * passed on through BidClicked.
 */
namespace eBayDesktopAuction {
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using System.Xml.XPath;

  public class SearchResultsViewer : System.Windows.Forms.UserControl {
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.LinkLabel lblNext;
		private System.Windows.Forms.LinkLabel lblCancel;
		private System.Windows.Forms.LinkLabel lblPrevious;
		private System.Windows.Forms.Label lblInstruction;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
	
		/// <summary>
		/// Last collection shown; the paging handlers read its Query and change its PageNumber, so
		/// DisplayResults must run before either link is clicked.
		/// </summary>
		eBaySearchResultCollection res = null;
	
		public SearchResultsViewer() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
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
		private void InitializeComponent() {
      this.panel = new System.Windows.Forms.Panel();
      this.lblNext = new System.Windows.Forms.LinkLabel();
      this.lblCancel = new System.Windows.Forms.LinkLabel();
      this.lblPrevious = new System.Windows.Forms.LinkLabel();
      this.lblInstruction = new System.Windows.Forms.Label();
      this.SuspendLayout();
      //
      // panel
      //
      this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.panel.AutoScroll = true;
      this.panel.Location = new System.Drawing.Point(0, 0);
      this.panel.Name = "panel";
      this.panel.Size = new System.Drawing.Size(304, 256);
      this.panel.TabIndex = 0;
      //
      // lblNext
      //
      this.lblNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.lblNext.Location = new System.Drawing.Point(232, 264);
      this.lblNext.Name = "lblNext";
      this.lblNext.Size = new System.Drawing.Size(72, 23);
      this.lblNext.TabIndex = 1;
      this.lblNext.TabStop = true;
      this.lblNext.Text = "Next >>>";
      this.lblNext.TextAlign = System.Drawing.ContentAlignment.TopRight;
      this.lblNext.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lblNext_LinkClicked);
      //
      // lblCancel
      //
      this.lblCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lblCancel.Location = new System.Drawing.Point(16, 264);
      this.lblCancel.Name = "lblCancel";
      this.lblCancel.Size = new System.Drawing.Size(280, 16);
      this.lblCancel.TabIndex = 2;
      this.lblCancel.TabStop = true;
      this.lblCancel.Text = "Cancel Search";
      this.lblCancel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      this.lblCancel.Visible = false;
      this.lblCancel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lblCancel_LinkClicked);
      //
      // lblPrevious
      //
      this.lblPrevious.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.lblPrevious.Location = new System.Drawing.Point(0, 264);
      this.lblPrevious.Name = "lblPrevious";
      this.lblPrevious.Size = new System.Drawing.Size(72, 23);
      this.lblPrevious.TabIndex = 3;
      this.lblPrevious.TabStop = true;
      this.lblPrevious.Text = "<<< Previous";
      this.lblPrevious.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lblPrevious_LinkClicked);
      //
      // lblInstruction
      //
      this.lblInstruction.Location = new System.Drawing.Point(68, 88);
      this.lblInstruction.Name = "lblInstruction";
      this.lblInstruction.Size = new System.Drawing.Size(176, 32);
      this.lblInstruction.TabIndex = 0;
      this.lblInstruction.Text = "Enter your search in the box below.";
      this.lblInstruction.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      //
      // SearchResultsViewer
      //
      this.BackColor = Color.White;
      this.Controls.Add(this.lblInstruction);
      this.Controls.Add(this.lblPrevious);
      this.Controls.Add(this.lblNext);
      this.Controls.Add(this.panel);
      this.Controls.Add(this.lblCancel);
      this.Name = "SearchResultsViewer";
      this.Size = new System.Drawing.Size(312, 280);
      this.ResumeLayout(false);

    }
		#endregion
	
		public void ShowCancelButton(bool show) {
			// Mono's layout leaves a hidden anchored control where it was, so the link is put back
			// below the results here.
			lblCancel.Top = panel.Bottom + 8;
			// While a search runs, only the cancel link shows; the text is reset because
			// DisplayResults may have set it to the no-results message.
			lblCancel.Visible = show;
			lblCancel.Text = "Cancel Search";
			lblNext.Visible = !show;
			lblPrevious.Visible = !show;
		}

		public void Clear() {
			// Each display is disposed, which takes it out of the panel and stops its picture
			// download.
			while(panel.Controls.Count > 0)
				panel.Controls[0].Dispose();
			lblNext.Visible = false;
			lblPrevious.Visible = false;
		}
		public void DisplayResults(eBaySearchResultCollection results) {
			lblInstruction.Visible = false;
			// Clear hides both paging links; they are set again below from the new results.
			Clear();
			int y=0;
		
			res = results;
		
			lblCancel.Visible = results.TotalNumberOfResults < 1;
			if (results.TotalNumberOfResults < 1) {
			
				// display 'no results' message here.
				lblCancel.Text = "No results found.";
				lblInstruction.Visible = true;
			}
		
		
			// If MaxResults were 20, a total of 45 on page 2 gives 45 > 40, so Next shows;
			// Previous shows because page 2 is past the first.
			lblNext.Visible = results.TotalNumberOfResults > results.PageNumber * Settings.MaxResults;
			lblPrevious.Visible = results.PageNumber > 1;
		
		
			foreach(eBaySearchResult s in results) {
			
				SingleSearchResultDisplay resultDisplay = new SingleSearchResultDisplay(s);
				resultDisplay.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.resultDisplay_MouseWheel);
				resultDisplay.Width = this.Width;
				resultDisplay.Anchor = (AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right);
				resultDisplay.Location = new System.Drawing.Point(0, y);
				resultDisplay.Bid += new SingleSearchResultDisplay.BidDelegate(this.resultDisplay_Bid);
				// y grows by each display's height, so every display sits directly under the one
				// before it.
				y += resultDisplay.Height ;
				panel.Controls.Add(resultDisplay);
			
			}
			lblNext.Tag = results.Query;

		}


		public delegate void NextResultsHandler(string query, int pageNumber);
		public delegate void CancelSearchHandler();
	
		public event NextResultsHandler NextResultsEvent;

		void lblNext_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// Pre-increment stores the new page on the kept collection before the event gets it,
			// so page 2 raises page 3.
			NextResultsEvent(res.Query, ++res.PageNumber);
		}
		public event NextResultsHandler PreviousResultsEvent;
	
		void lblPrevious_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			PreviousResultsEvent(res.Query, --res.PageNumber);
		}

	
		void resultDisplay_MouseWheel(object sender, MouseEventArgs e) {

			this.AutoScrollPosition = new Point(e.Delta*10, this.AutoScrollPosition.Y);
		}
	
		public event CancelSearchHandler SearchCancelled;
	
		void lblCancel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// The link is hidden before SearchCancelled is raised.
			lblCancel.Visible = false;
			SearchCancelled();
		}

		public event SingleSearchResultDisplay.BidDelegate BidClicked;

		void resultDisplay_Bid(eBaySearchResult s) {
			BidClicked(s);
		
		}
	}
}

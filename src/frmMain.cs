/*
 * Builds the main window and drives the whole session from it. Settings are read from the
 * application config, and a login control fills the window until it reports success. It is then
 * swapped for search and my bids tabs, with a bid panel docked below them. Searches run one at a
 * time on a background thread that hands results or errors back to the UI thread through Invoke,
 * and a new search or a cancel aborts the running one first. The last results shown and their page
 * are kept, so a cancelled or failed search can put them back. A version check runs asynchronously
 * at load and stays silent unless the service answers.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace eBayDesktopAuction
{
	/// <summary>
	/// The main window. It holds the site chooser and the site's links, the login, and after
	/// login the search and my bids views with the bid panel below them.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panelTop;
		private System.Windows.Forms.Label lblSite;
		private System.Windows.Forms.ComboBox cboSite;
		private System.Windows.Forms.LinkLabel lnkMyeBay;
		private System.Windows.Forms.LinkLabel lnkBuy;
		private System.Windows.Forms.LinkLabel lnkSell;
		private eBayDesktopAuction.eBayLoginControl loginControl;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabSearch;
		private System.Windows.Forms.TabPage tabBids;
		private eBayDesktopAuction.SearchResultsViewer searchResultsViewer;
		private System.Windows.Forms.Panel panelSearch;
		private System.Windows.Forms.ComboBox cboQuery;
		private System.Windows.Forms.Button btnSearch;
		private eBayDesktopAuction.BidControl bidControl;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Made only after login, since it loads the logged-in user's bids when it loads.
		/// </summary>
		private BidViewer bidViewer = null;
		private VersionCheckService.Service versionCheck = null;
		/// <summary>
		/// Queries searched for, newest first, at most Settings.MaxSearchesToRemember.
		/// </summary>
		private ArrayList searches = new ArrayList();
		private string[] keywords = new string[0];
		private Thread searchThread = null;
		private string searchQuery = "";
		private int searchPage = 1;
		/// <summary>
		/// The results on show and their page, so a cancelled or failed search can put them back.
		/// </summary>
		private eBaySearchResultCollection shownResults = null;
		private int shownPage = 1;

		public frmMain()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// These run before anything reads Settings; a key missing from the config leaves its
			// setting null.
			Settings.DeveloperID = ConfigurationManager.AppSettings["DeveloperID"];
			Settings.ApplicationID = ConfigurationManager.AppSettings["ApplicationID"];
			Settings.CertificateID = ConfigurationManager.AppSettings["CertificateID"];
			Settings.ServerURL = ConfigurationManager.AppSettings["ServerURL"];
			Settings.SignInURL = ConfigurationManager.AppSettings["SignInURL"];
			Settings.Runame = ConfigurationManager.AppSettings["Runame"];
			Settings.PID = ConfigurationManager.AppSettings["PID"];
			Settings.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			// The tray icon is held in Settings rather than in a field here; Dispose releases it
			// and sets it back to null.
			Settings.MainSystemTray = new SysTray(this.Text, this.Icon);

			// Sorting Settings.AllSites in place orders the drop-down. Setting SelectedItem
			// afterwards fires cboSite_SelectedIndexChanged when the site is in the list, which
			// saves the current site again.
			Settings.AllSites.Sort();
			foreach(eBaySite site in Settings.AllSites)
			{
				cboSite.Items.Add(site);
			}
			cboSite.SelectedItem = Settings.CurrentSite;

			// No results yet, so no paging links.
			searchResultsViewer.Clear();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// This runs before base.Dispose, so a running search cannot go on to Invoke on a form
			// being torn down.
			if(searchThread != null && searchThread.IsAlive)
				searchThread.Abort();

			if( disposing )
			{
				if(Settings.MainSystemTray != null)
				{
					Settings.MainSystemTray.Dispose();
					Settings.MainSystemTray = null;
				}
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelTop = new System.Windows.Forms.Panel();
			this.lblSite = new System.Windows.Forms.Label();
			this.cboSite = new System.Windows.Forms.ComboBox();
			this.lnkMyeBay = new System.Windows.Forms.LinkLabel();
			this.lnkBuy = new System.Windows.Forms.LinkLabel();
			this.lnkSell = new System.Windows.Forms.LinkLabel();
			this.loginControl = new eBayDesktopAuction.eBayLoginControl();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabSearch = new System.Windows.Forms.TabPage();
			this.searchResultsViewer = new eBayDesktopAuction.SearchResultsViewer();
			this.panelSearch = new System.Windows.Forms.Panel();
			this.cboQuery = new System.Windows.Forms.ComboBox();
			this.btnSearch = new System.Windows.Forms.Button();
			this.tabBids = new System.Windows.Forms.TabPage();
			this.bidControl = new eBayDesktopAuction.BidControl();
			this.panelTop.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabSearch.SuspendLayout();
			this.panelSearch.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelTop
			// 
			this.panelTop.BackColor = System.Drawing.Color.White;
			this.panelTop.Controls.Add(this.lnkSell);
			this.panelTop.Controls.Add(this.lnkBuy);
			this.panelTop.Controls.Add(this.lnkMyeBay);
			this.panelTop.Controls.Add(this.cboSite);
			this.panelTop.Controls.Add(this.lblSite);
			this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelTop.Location = new System.Drawing.Point(0, 0);
			this.panelTop.Name = "panelTop";
			this.panelTop.Size = new System.Drawing.Size(330, 56);
			this.panelTop.TabIndex = 0;
			// 
			// lblSite
			// 
			this.lblSite.Location = new System.Drawing.Point(8, 8);
			this.lblSite.Name = "lblSite";
			this.lblSite.Size = new System.Drawing.Size(64, 21);
			this.lblSite.TabIndex = 0;
			this.lblSite.Text = "eBay Site";
			this.lblSite.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboSite
			// 
			this.cboSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboSite.Location = new System.Drawing.Point(72, 8);
			this.cboSite.Name = "cboSite";
			this.cboSite.Size = new System.Drawing.Size(176, 21);
			this.cboSite.TabIndex = 1;
			this.cboSite.SelectedIndexChanged += new System.EventHandler(this.cboSite_SelectedIndexChanged);
			// 
			// lnkMyeBay
			// 
			this.lnkMyeBay.Location = new System.Drawing.Point(8, 34);
			this.lnkMyeBay.Name = "lnkMyeBay";
			this.lnkMyeBay.Size = new System.Drawing.Size(64, 16);
			this.lnkMyeBay.TabIndex = 2;
			this.lnkMyeBay.TabStop = true;
			this.lnkMyeBay.Text = "My eBay";
			this.lnkMyeBay.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkMyeBay_LinkClicked);
			// 
			// lnkBuy
			// 
			this.lnkBuy.Location = new System.Drawing.Point(80, 34);
			this.lnkBuy.Name = "lnkBuy";
			this.lnkBuy.Size = new System.Drawing.Size(40, 16);
			this.lnkBuy.TabIndex = 3;
			this.lnkBuy.TabStop = true;
			this.lnkBuy.Text = "Buy";
			this.lnkBuy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkBuy_LinkClicked);
			// 
			// lnkSell
			// 
			this.lnkSell.Location = new System.Drawing.Point(128, 34);
			this.lnkSell.Name = "lnkSell";
			this.lnkSell.Size = new System.Drawing.Size(40, 16);
			this.lnkSell.TabIndex = 4;
			this.lnkSell.TabStop = true;
			this.lnkSell.Text = "Sell";
			this.lnkSell.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSell_LinkClicked);
			// 
			// loginControl
			// 
			this.loginControl.BackColor = System.Drawing.Color.White;
			this.loginControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.loginControl.Location = new System.Drawing.Point(0, 56);
			this.loginControl.Name = "loginControl";
			this.loginControl.Size = new System.Drawing.Size(330, 424);
			this.loginControl.TabIndex = 1;
			this.loginControl.LoginSuccessful += new eBayDesktopAuction.eBayLoginControl.basicDelegate(this.loginControl_LoginSuccessful);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabSearch);
			this.tabControl.Controls.Add(this.tabBids);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 56);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(330, 424);
			this.tabControl.TabIndex = 2;
			this.tabControl.Visible = false;
			// 
			// tabSearch
			// 
			this.tabSearch.BackColor = System.Drawing.Color.White;
			this.tabSearch.Controls.Add(this.searchResultsViewer);
			this.tabSearch.Controls.Add(this.panelSearch);
			this.tabSearch.Location = new System.Drawing.Point(4, 22);
			this.tabSearch.Name = "tabSearch";
			this.tabSearch.Size = new System.Drawing.Size(322, 398);
			this.tabSearch.TabIndex = 0;
			this.tabSearch.Text = "Search";
			// 
			// searchResultsViewer
			// 
			this.searchResultsViewer.BackColor = System.Drawing.Color.White;
			this.searchResultsViewer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.searchResultsViewer.Location = new System.Drawing.Point(0, 0);
			this.searchResultsViewer.Name = "searchResultsViewer";
			this.searchResultsViewer.Size = new System.Drawing.Size(322, 366);
			this.searchResultsViewer.TabIndex = 0;
			this.searchResultsViewer.NextResultsEvent += new eBayDesktopAuction.SearchResultsViewer.NextResultsHandler(this.searchResultsViewer_PageResultsEvent);
			this.searchResultsViewer.PreviousResultsEvent += new eBayDesktopAuction.SearchResultsViewer.NextResultsHandler(this.searchResultsViewer_PageResultsEvent);
			this.searchResultsViewer.SearchCancelled += new eBayDesktopAuction.SearchResultsViewer.CancelSearchHandler(this.searchResultsViewer_SearchCancelled);
			this.searchResultsViewer.BidClicked += new eBayDesktopAuction.SingleSearchResultDisplay.BidDelegate(this.viewer_BidClicked);
			// 
			// panelSearch
			// 
			this.panelSearch.Controls.Add(this.btnSearch);
			this.panelSearch.Controls.Add(this.cboQuery);
			this.panelSearch.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelSearch.Location = new System.Drawing.Point(0, 366);
			this.panelSearch.Name = "panelSearch";
			this.panelSearch.Size = new System.Drawing.Size(322, 32);
			this.panelSearch.TabIndex = 1;
			// 
			// cboQuery
			// 
			this.cboQuery.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cboQuery.Location = new System.Drawing.Point(8, 6);
			this.cboQuery.Name = "cboQuery";
			this.cboQuery.Size = new System.Drawing.Size(232, 21);
			this.cboQuery.TabIndex = 0;
			// 
			// btnSearch
			// 
			this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSearch.BackColor = System.Drawing.SystemColors.Control;
			this.btnSearch.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnSearch.Location = new System.Drawing.Point(248, 6);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(64, 21);
			this.btnSearch.TabIndex = 1;
			this.btnSearch.Text = "Search";
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// tabBids
			// 
			this.tabBids.BackColor = System.Drawing.Color.White;
			this.tabBids.Location = new System.Drawing.Point(4, 22);
			this.tabBids.Name = "tabBids";
			this.tabBids.Size = new System.Drawing.Size(322, 398);
			this.tabBids.TabIndex = 1;
			this.tabBids.Text = "My Bids";
			// 
			// bidControl
			// 
			this.bidControl.BackColor = System.Drawing.Color.White;
			this.bidControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bidControl.Location = new System.Drawing.Point(0, 345);
			this.bidControl.Name = "bidControl";
			this.bidControl.Size = new System.Drawing.Size(330, 135);
			this.bidControl.TabIndex = 3;
			this.bidControl.Visible = false;
			this.bidControl.CancelClicked += new System.EventHandler(this.bidControl_CancelClicked);
			// 
			// frmMain
			// 
			this.AcceptButton = this.btnSearch;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(330, 480);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.loginControl);
			this.Controls.Add(this.bidControl);
			this.Controls.Add(this.panelTop);
			this.Name = "frmMain";
			this.Text = "eBay Desktop Auction";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.panelTop.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.tabSearch.ResumeLayout(false);
			this.panelSearch.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Update Check

		private delegate void newVersionDelegate(string version);

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// The check runs off the UI thread; without an answer, such as when offline, nothing
			// is shown.
			try
			{
				versionCheck = new VersionCheckService.Service();
				versionCheck.Url = ConfigurationManager.AppSettings["VersionCheckURL"];
				// BeginCheckVersion returns at once and VersionChecked runs later on another
				// thread; a failure while setting up the call, such as a missing URL, is dropped
				// by the empty catch.
				versionCheck.BeginCheckVersion(Settings.Version, new AsyncCallback(this.VersionChecked), null);
			}
			catch {}
		}

		private void VersionChecked(IAsyncResult result)
		{
			try
			{
				string newest = versionCheck.EndCheckVersion(result);
				if(newest != Settings.Version)
				{
					// BeginInvoke moves the message box onto the UI thread without blocking this
					// callback thread.
					this.BeginInvoke(new newVersionDelegate(this.NewVersionAvailable), new object[]{newest});
				}
			}
			catch {}
		}

		private void NewVersionAvailable(string version)
		{
			MessageBox.Show(this, "A newer version (" + version + ") of this program is available.", "eBay Auction Desktop Search", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		#endregion

		#region Site and Links

		private void cboSite_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The cast relies on the combo holding only the eBaySite items added in the
			// constructor.
			Settings.CurrentSite = (eBaySite)cboSite.SelectedItem;
			Settings.SaveSelectedSite();
		}

		private void lnkMyeBay_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			OpenLink(Settings.CurrentSite.MyEBayURL);
		}

		private void lnkBuy_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			OpenLink(Settings.CurrentSite.BuyURL);
		}

		private void lnkSell_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			OpenLink(Settings.CurrentSite.SellURL);
		}

		private void OpenLink(string url)
		{
			try
			{
				// The URL is passed through eBay.GetCommissionLink before the browser is started,
				// and a failure in either step shows the warning below.
				Process.Start(eBay.GetCommissionLink(url));
			}
			catch
			{
				MessageBox.Show(this, "Error opening browser", "eBay Desktop Auction", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		#endregion

		#region Login

		private void loginControl_LoginSuccessful()
		{
			// The login control and the tab control both fill the area under the top panel, so one
			// is hidden as the other is shown.
			loginControl.Visible = false;
			tabControl.Visible = true;

			// My Bids shows first, so the viewer loads the bids and starts its reminders now.
			tabControl.SelectedTab = tabBids;
			bidViewer = new BidViewer();
			bidViewer.Dock = DockStyle.Fill;
			// Bids chosen in either the search results or my bids go to the same handler,
			// viewer_BidClicked.
			bidViewer.BidClicked += new SingleSearchResultDisplay.BidDelegate(this.viewer_BidClicked);
			tabBids.Controls.Add(bidViewer);

			try
			{
				// If the keyword call fails, keywords keeps its earlier value, empty at first, so
				// the list holds only past searches.
				keywords = eBay.GetTopKeywords(10);
			}
			catch {}
			FillQueryList();
		}

		#endregion

		#region Search

		private delegate void showResultsDelegate(eBaySearchResultCollection results);
		private delegate void searchFailedDelegate(string message);

		private void FillQueryList()
		{
			// The list is rebuilt from scratch each time: remembered searches first, newest first,
			// then top keywords that are neither empty nor already listed.
			cboQuery.Items.Clear();
			foreach(string query in searches)
			{
				cboQuery.Items.Add(query);
			}
			foreach(string word in keywords)
			{
				if(word != "" && !cboQuery.Items.Contains(word))
					cboQuery.Items.Add(word);
			}
		}

		private void btnSearch_Click(object sender, System.EventArgs e)
		{
			string query = cboQuery.Text.Trim();
			if(query != "")
			{
				// A repeated query moves to the front rather than appearing twice. For example,
				// with a maximum of 3 and searches [b, a, c], searching a gives [a, b, c];
				// searching d then gives [d, a, b, c], and the oldest is dropped to leave [d, a,
				// b].
				searches.Remove(query);
				searches.Insert(0, query);
				if(searches.Count > Settings.MaxSearchesToRemember)
					searches.RemoveAt(searches.Count - 1);
				FillQueryList();
				cboQuery.Text = query;
			}

			// An empty query still starts a search; it is only left out of the remembered list.
			StartSearch(query, 1);
		}

		private void searchResultsViewer_PageResultsEvent(string query, int pageNumber)
		{
			// Both the next and previous links arrive here, each carrying the query and the page
			// it wants.
			StartSearch(query, pageNumber);
		}

		private void StartSearch(string query, int page)
		{
			// The new thread reads searchQuery and searchPage, so the old search is stopped and
			// both fields are set before the thread starts.
			StopSearch();
			searchQuery = query;
			searchPage = page;
			searchResultsViewer.ShowCancelButton(true);

			searchThread = new Thread(new ThreadStart(this.Search));
			// As a background thread, a search still running does not keep the process alive after
			// the window closes.
			searchThread.IsBackground = true;
			searchThread.Name = "searchThread";
			searchThread.Start();
		}

		private void StopSearch()
		{
			if(searchThread != null && searchThread.IsAlive)
			{
				// Abort raises ThreadAbortException inside Search, which is caught silently there,
				// so an aborted search shows neither results nor an error.
				searchThread.Abort();
				searchThread = null;
				Thread.Sleep(0);
			}
		}

		private void Search()
		{
			try
			{
				eBaySearchResultCollection results = eBay.SearchListings(searchQuery, Settings.MaxResults, searchPage);
				// Invoke blocks this thread until ShowResults has run on the UI thread.
				this.Invoke(new showResultsDelegate(this.ShowResults), new object[]{results});
			}
			catch(ThreadAbortException){}
			catch(eBayException exp)
			{
				this.Invoke(new searchFailedDelegate(this.SearchFailed), new object[]{"eBay returned the following error message:\n\n" + exp.Message});
			}
			catch(Exception exp)
			{
				this.Invoke(new searchFailedDelegate(this.SearchFailed), new object[]{"An unexpected error occured:\n\n" + exp.Message});
			}
		}

		private void ShowResults(eBaySearchResultCollection results)
		{
			shownResults = results;
			// The page is stored apart because RestoreResults writes it back into the collection
			// before redisplaying it.
			shownPage = results.PageNumber;
			searchResultsViewer.DisplayResults(results);
		}

		private void SearchFailed(string message)
		{
			MessageBox.Show(this, message, "eBay Auction Desktop Search", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			// After a failure the previous results come back, and the cancel button is hidden.
			RestoreResults();
		}

		private void searchResultsViewer_SearchCancelled()
		{
			StopSearch();
			RestoreResults();
		}

		/// <summary>
		/// Puts back the results on show before the search started, with their paging links.
		/// </summary>
		private void RestoreResults()
		{
			searchResultsViewer.ShowCancelButton(false);
			// Before any search has succeeded there is nothing to put back, so the viewer is
			// cleared instead.
			if(shownResults == null)
			{
				searchResultsViewer.Clear();
			}
			else
			{
				shownResults.PageNumber = shownPage;
				searchResultsViewer.DisplayResults(shownResults);
			}
		}

		#endregion

		#region Bid

		private void viewer_BidClicked(eBaySearchResult s)
		{
			// Shown first, so the panel can take the item's details when they arrive.
			bidControl.Visible = true;
			// The panel is made visible before the call; if StartBiddingProcess returns false, it
			// is hidden again.
			if(!bidControl.StartBiddingProcess(s))
			{
				bidControl.Visible = false;
			}
		}

		private void bidControl_CancelClicked(object sender, System.EventArgs e)
		{
			bidControl.Visible = false;
		}

		#endregion
	}
}

/*
 * Drives the bidding panels against the server that Helpers starts in this process. Each test
 * signs in a fresh user and sets up bids through eBay calls. It then shows a BidViewer or
 * BidControl in a real form and pumps the message loop with WaitFor until labels, message boxes or
 * the server's recorded bids reach the expected state. ShowBids and StartBidding return only after
 * the first load has finished. Offer clicks Bid right after filling both inputs, so any reply must
 * be awaited afterwards. Settings is shared static state, so tests that change the culture, server
 * URL or tray put them back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace eBayDesktopAuction.Tests
{
	public class BidTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so this runs before every test. It resets the
		/// site to id 0 and its item page, which another test may have changed.
		/// </summary>
		public BidTests()
		{
			Helpers.UseSite(0, "http://cgi.ebay.com/ws/eBayISAPI.dll?ViewItem&item={0}");
		}

		/// <summary>
		/// Blocks until lblLoading is hidden or no longer starts with "Loading", meaning the bid
		/// list or an error has arrived. On timeout the assert fails with the label's current text.
		/// The form comes back through out so the caller can close it.
		/// </summary>
		private static BidViewer ShowBids(out Form form)
		{
			BidViewer viewer = new BidViewer();
			form = Helpers.Show(viewer);
			Label loading = Helpers.Find<Label>(viewer, "lblLoading");
			Assert.True(Helpers.WaitFor(() => !loading.Visible || !loading.Text.StartsWith("Loading")), loading.Text);
			return viewer;
		}

		[Fact]
		public void MyBidsListsTheUsersBidsAndRefreshes()
		{
			// The bid is placed straight through eBay.PlaceOffer as the signed-in user before the
			// viewer opens, so the first load must already count exactly one item.
			eBayUser user = Helpers.LogIn("bidder");
			eBay.PlaceOffer("110000000003", "Bid", 85, 1);
			Form form;
			BidViewer viewer = ShowBids(out form);
			Label total = Helpers.Find<Label>(viewer, "lblTotal");
			Assert.Equal("Total Bidding: 1 items", total.Text);
			Assert.Equal("Vintage Nikon F Camera with 50mm Lens", Helpers.Find<LinkLabel>(viewer, "lblTitle").Text);

			// A bid made after the viewer loaded only appears once Refresh reloads the list. The
			// wait checks Visible as well as the text, so a label that is not shown yet, or that
			// still has the old count, does not pass.
			eBay.PlaceOffer("110000000023", "Bid", 20, 1);
			Helpers.Find<Button>(viewer, "btnRefresh").PerformClick();
			Assert.True(Helpers.WaitFor(() => total.Visible && total.Text == "Total Bidding: 2 items"));
			form.Close();
		}

		[Fact]
		public void MyBidsShowsTheServersErrorText()
		{
			// The user is built locally with a token the server never issued, so the viewer must
			// put the server's code and both messages into lblLoading instead of a list.
			Settings.LoggedInUser = new eBayUser("stranger", DateTime.Now.AddDays(30), "unknown-token");
			Form form;
			BidViewer viewer = ShowBids(out form);
			Assert.Equal("eBay gave the following error:  931 : Auth token is invalid. - Validation of the authentication token in API request failed.", Helpers.Find<Label>(viewer, "lblLoading").Text);
			form.Close();
		}

		[Fact]
		public void ReminderShowsTheNearestIntervalOnceAfterAnEarlierOne()
		{
			Helpers.LogIn("reminded");
			eBay.PlaceOffer("110000000002", "Bid", 12, 1);
			// Marks the reminder for interval 60 on this item as already shown, using the item ID
			// and the interval joined by an underscore. The viewer should then add only interval
			// 10 and not repeat 60.
			Settings.BiddingRemindersDisplayed.Add("110000000002_60");
			// Reminders go through the tray, so the test creates one here and disposes and clears
			// it at the end.
			Settings.MainSystemTray = new SysTray("Reminders", SystemIcons.Application);
			Form form;
			ShowBids(out form);
			Assert.True(Helpers.WaitFor(() => Settings.BiddingRemindersDisplayed.Contains("110000000002_10"), 5000));
			// A condition that never holds turns WaitFor into a 2.5 second delay that still pumps
			// messages. A repeated reminder would have time to be added and push the count past 2.
			Helpers.WaitFor(() => false, 2500);
			Assert.Equal(2, Settings.BiddingRemindersDisplayed.Count);
			form.Close();
			Settings.MainSystemTray.Dispose();
			Settings.MainSystemTray = null;
		}

		/// <summary>
		/// StartBiddingProcess must return true. The wait ends when lblInfo stops starting with
		/// "Retrieving", meaning the current price has been fetched.
		/// </summary>
		private static BidControl StartBidding(eBaySearchResult item, out Form form)
		{
			BidControl bid = new BidControl();
			form = Helpers.Show(bid);
			Assert.True(bid.StartBiddingProcess(item));
			Label info = Helpers.Find<Label>(bid, "lblInfo");
			Assert.True(Helpers.WaitFor(() => !info.Text.StartsWith("Retrieving")), info.Text);
			return bid;
		}

		/// <summary>
		/// Both values go in as raw text, so parsing and checking them is left to the control.
		/// </summary>
		private static void Offer(BidControl bid, string amount, string quantity)
		{
			Helpers.Find<TextBox>(bid, "txtPrice").Text = amount;
			Helpers.Find<TextBox>(bid, "txtQuantity").Text = quantity;
			Helpers.Find<Button>(bid, "btnBid").PerformClick();
		}

		[Fact]
		public void BidIsPlacedAndAnsweredThenThePanelCloses()
		{
			Helpers.LogIn("winner");
			eBaySearchResult item = Helpers.Item("yashica", "110000000010");
			Form form;
			BidControl bid = StartBidding(item, out form);
			// Before any bid, the minimum equals the current price of $14.50.
			Assert.Equal("The current price is $14.50. You must place a minimum bid of $14.50.", Helpers.Find<Label>(bid, "lblInfo").Text);
			bool closed = false;
			// CancelClicked is the signal that the panel closed itself after the bid succeeded.
			bid.CancelClicked += delegate { closed = true; };
			// Boxes are caught and closed only inside the using block. boxes.All joins every text,
			// so an unexpected extra box changes the compared string.
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				Offer(bid, "20", "1");
				Assert.True(Helpers.WaitFor(() => closed), boxes.All);
				// The reply reports the current price as 14.5, not the bid of 20.
				Assert.Equal("You are currently the high bidder.\n\nCurrent Price is 14.5.\n\n", boxes.All);
			}
			Assert.Equal(1, eBay.ActiveBidItems().Count);
			form.Close();
		}

		[Fact]
		public void BidThatBecomesThePriceOfABuyItNowAuctionIsNotAPurchase()
		{
			Helpers.LogIn("opener");
			Form form;
			// A bid of 4.99 that becomes the price of a Buy It Now auction must still be answered
			// as a bid, not a purchase.
			BidControl bid = StartBidding(Helpers.Item("timex", "110000000025"), out form);
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				Offer(bid, "4.99", "1");
				Assert.True(Helpers.WaitFor(() => boxes.Texts.Count > 0));
				Assert.Equal("You are currently the high bidder.\n\nCurrent Price is 4.99.\n\n", boxes.All);
			}
			form.Close();
		}

		[Fact]
		public void PricesAndBidsKeepTheirValueUnderACommaDecimalCulture()
		{
			// The old culture is saved so finally can restore it. Both the current thread and the
			// default for new threads switch to de-DE, so threads the panels start also read a
			// comma as the decimal separator.
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				Helpers.LogIn("european");
				eBaySearchResult item = Helpers.Item("seiko", "110000000024");
				// The price must still come out as 4.99 under a culture whose decimal separator is
				// a comma.
				Assert.Equal(4.99, item.Price);
				Form form;
				BidControl bid = StartBidding(item, out form);
				Assert.Equal(4.99, item.MinimumToBid);
				using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
				{
					// The amount is typed the German way, and the stored maximum bid checked below
					// must be 5.5. That holds only if the amount reaches the server in a form it
					// reads as 5.5.
					Offer(bid, "5,50", "1");
					Assert.True(Helpers.WaitFor(() => boxes.Texts.Count > 0));
					Assert.StartsWith("You are currently the high bidder.", boxes.All);
				}
				form.Close();
				Assert.Equal(5.5, eBay.ActiveBidItems()[0].MaxBid);

				bid = StartBidding(Helpers.Item("ray-ban", "110000000029"), out form);
				// The price box shows the second listing's price formatted for the current
				// culture.
				Assert.Equal("49,00", Helpers.Find<TextBox>(bid, "txtPrice").Text);
				form.Close();
			}
			finally
			{
				// Clearing the default makes threads created after this test use the process
				// culture again.
				System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void DisposedPanelLetsGoOfAnOfferStillWaitingForItsAnswer()
		{
			Helpers.LogIn("leaving");
			Form form;
			BidControl bid = StartBidding(Helpers.Item("levi's", "110000000026"), out form);
			// Points the program at a listener that accepts connections but never answers, so the
			// offer request stays open. finally restores the normal server URL.
			System.Net.Sockets.TcpListener stalled = Helpers.UseSilentServer();
			try
			{
				Offer(bid, "2", "1");
				// Pending turns true once the offer's request has connected. Accepting it keeps
				// the connection open with nothing sent back.
				Assert.True(Helpers.WaitFor(() => stalled.Pending(), 5000));
				System.Net.Sockets.Socket offer = stalled.AcceptSocket();
				form.Close();
				// The offer's thread is stopped, so its request is dropped instead of waiting to
				// report back into the disposed panel.
				offer.ReceiveTimeout = 5000;
				byte[] buffer = new byte[4096];
				// Receive returns 0 once the client closes its end. If the request is never
				// dropped, the 5 second timeout makes Receive throw and the test fails.
				while (offer.Receive(buffer) > 0) {}
				offer.Close();
			}
			finally
			{
				Helpers.UseStandIn(stalled);
			}
		}

		[Fact]
		public void FixedPriceItemAndBuyItNowAuctionAreBought()
		{
			Helpers.LogIn("buyer");
			eBaySearchResult item = Helpers.Item("pentax", "110000000007");
			Form form;
			BidControl bid = StartBidding(item, out form);
			TextBox price = Helpers.Find<TextBox>(bid, "txtPrice");
			// The price box of a fixed-price item is disabled, so the offer reuses its shown text
			// and chooses only a quantity of 2.
			Assert.False(price.Enabled);
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				Offer(bid, price.Text, "2");
				Assert.True(Helpers.WaitFor(() => boxes.Texts.Count > 0));
				Assert.Equal("You have now agreed to purchase this item.", boxes.All);
			}
			eBay.UpdateItemPrice(item);
			// After buying 2, the reloaded item reports 8 left.
			Assert.Equal(8, item.Quantity);
			form.Close();

			eBaySearchResult auction = Helpers.Item("hammond", "110000000021");
			// Even with an existing bid of 199.50, buying through Buy It Now must succeed and then
			// leave the user no active bid.
			eBay.PlaceOffer(auction.ID, "Bid", 199.50, 1);
			bid = StartBidding(auction, out form);
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				// A PictureBox has no PerformClick, so the protected Control.OnClick is invoked
				// through reflection to raise its Click event. Its effect is seen only in the
				// purchase message asserted below.
				typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Helpers.Find<PictureBox>(bid, "picBuyItNow"), new object[] { EventArgs.Empty });
				Helpers.Find<Button>(bid, "btnBid").PerformClick();
				Assert.True(Helpers.WaitFor(() => boxes.Texts.Count > 0));
				Assert.Equal("You have now agreed to purchase this item.", boxes.All);
			}
			Assert.Equal(0, eBay.ActiveBidItems().Count);
			form.Close();
		}

		[Fact]
		public void AmountAndQuantityAreCheckedBeforeSending()
		{
			Helpers.LogIn("careless");
			eBaySearchResult item = Helpers.Item("olympus", "110000000008");
			Form form;
			BidControl bid = StartBidding(item, out form);
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				// Each bad input gets its own box, in this order: a non-numeric quantity, a
				// non-numeric amount, a quantity of 2 the listing refuses, and an amount under
				// $0.99. The active bid count of 0 below shows that none of them was sent.
				Offer(bid, "5", "one");
				Offer(bid, "five", "1");
				Offer(bid, "5", "2");
				Offer(bid, "0.50", "1");
				Assert.True(Helpers.WaitFor(() => boxes.Texts.Count == 4));
				Assert.Equal(new object[] { "Invalid Quantity entered.", "Invalid Bid Amount entered.", "Invalid Quantity entered.", "You must enter a bid of at least $0.99" }, boxes.Texts.ToArray());
			}
			Assert.Equal(0, eBay.ActiveBidItems().Count);
			form.Close();
		}

		[Fact]
		public void RefusedBidIsShownAndTheInputsComeBack()
		{
			Helpers.LogIn("late");
			eBaySearchResult item = Helpers.Item("marantz", "110000000016");
			Form form;
			BidControl bid = StartBidding(item, out form);
			// Another user bids 30 while the panel still holds the price it fetched earlier. The
			// late user is then put back, so the panel's bid of 1 goes out as that user and is
			// refused as too low.
			eBayUser late = Settings.LoggedInUser;
			Helpers.LogIn("early");
			eBay.PlaceOffer(item.ID, "Bid", 30, 1);
			Settings.LoggedInUser = late;
			TextBox price = Helpers.Find<TextBox>(bid, "txtPrice");
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				Offer(bid, "1", "1");
				// The wait needs both the error box and the price box enabled again, because the
				// inputs come back after the refusal.
				Assert.True(Helpers.WaitFor(() => boxes.Texts.Count > 0 && price.Enabled));
				Assert.StartsWith("eBay returned the following error message:\n\n12206 : Bid too low.", boxes.All);
			}
			Assert.True(Helpers.Find<Button>(bid, "btnBid").Enabled);
			form.Close();
		}

		[Fact]
		public void ListingThatTakesNoOffersIsRefused()
		{
			Helpers.LogIn("advertiser");
			eBaySearchResult ad = Helpers.Item("rca", "110000000013");
			// Checking the type first ties the refusal to an ad-type listing. StartBiddingProcess
			// returns false and explains in a box, so there is no lblInfo to wait for.
			Assert.Equal(eBayListingType.AdType, ad.ListingType);
			BidControl bid = new BidControl();
			Form form = Helpers.Show(bid);
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				Assert.False(bid.StartBiddingProcess(ad));
				Assert.Equal("It is not currently possible to place an offer on this item using this tool.", boxes.All);
			}
			form.Close();
		}

		[Fact]
		public void SetRuNamePrintsTheRuNameAndTheAnswer()
		{
			// Console output is captured and then restored in finally. The first line must parse
			// as a GUID and the second must hold the server's Success acknowledgement.
			System.IO.StringWriter output = new System.IO.StringWriter();
			System.IO.TextWriter console = Console.Out;
			Console.SetOut(output);
			try
			{
				eBay.SetRuName("developer", "secret");
			}
			finally
			{
				Console.SetOut(console);
			}
			string[] lines = output.ToString().Split('\n');
			Guid ruName;
			Assert.True(Guid.TryParse(lines[0].Trim(), out ruName));
			Assert.Contains("<Ack>Success</Ack>", lines[1]);
		}
	}
}

/*
 * Tests searching and how results are shown, against the server that Helpers starts.
 * SearchListings results are checked directly, then passed to SearchResultsViewer or
 * SingleSearchResultDisplay in a shown form to check paging links, labels, pictures and
 * BidClicked. The constructor resets the site and signs in a fresh user before each test, so a
 * site changed by an earlier test does not carry over. Tests that swap the server URL restore it
 * in finally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace eBayDesktopAuction.Tests
{
	public class SearchTests
	{
		public SearchTests()
		{
			Helpers.UseSite(0, "http://cgi.ebay.com/ws/eBayISAPI.dll?ViewItem&item={0}");
			Helpers.LogIn("searcher");
		}

		[Fact]
		public void SearchPagesThroughMatchingListings()
		{
			// The match ignores case, so "VINTAGE" and "vintage" page through the same set. With
			// 50 per page, page 2 holds the remaining TotalNumberOfResults minus 50.
			eBaySearchResultCollection page1 = eBay.SearchListings("VINTAGE", Settings.MaxResults, 1);
			Assert.Equal(50, page1.Count);
			Assert.True(page1.TotalNumberOfResults > 50);
			eBaySearchResultCollection page2 = eBay.SearchListings("vintage", Settings.MaxResults, 2);
			Assert.Equal(page1.TotalNumberOfResults - 50, page2.Count);
			Assert.Equal(2, page2.PageNumber);
			foreach (eBaySearchResult r in page2)
				Assert.Contains("vintage", r.Title.ToLower());

			SearchResultsViewer viewer = new SearchResultsViewer();
			Form form = Helpers.Show(viewer);
			viewer.DisplayResults(page1);
			// The first page shows only Next, and the last page shows only Previous.
			Assert.False(Helpers.Find<LinkLabel>(viewer, "lblPrevious").Visible);
			LinkLabel next = Helpers.Find<LinkLabel>(viewer, "lblNext");
			Assert.True(next.Visible);
			viewer.DisplayResults(page2);
			Assert.False(next.Visible);
			Assert.True(Helpers.Find<LinkLabel>(viewer, "lblPrevious").Visible);
			form.Close();
		}

		[Fact]
		public void NoMatchShowsNoResultsAndAnEmptyQueryIsRefused()
		{
			SearchResultsViewer viewer = new SearchResultsViewer();
			Form form = Helpers.Show(viewer);
			viewer.DisplayResults(eBay.SearchListings("unicorn", Settings.MaxResults, 1));
			LinkLabel notice = Helpers.Find<LinkLabel>(viewer, "lblCancel");
			Assert.True(notice.Visible);
			Assert.Equal("No results found.", notice.Text);
			form.Close();

			// An empty query is refused with code 37, raised as an eBayException whose message
			// starts with that code.
			eBayException refused = Assert.Throws<eBayException>(() => eBay.SearchListings("", Settings.MaxResults, 1));
			Assert.StartsWith("37 : ", refused.Message);
		}

		[Fact]
		public void ResultRowShowsPriceTimeBadgeAndScaledPicture()
		{
			eBaySearchResult tall = Helpers.Item("fender", "110000000018");
			SingleSearchResultDisplay row = new SingleSearchResultDisplay(tall);
			Form form = Helpers.Show(row);
			PictureBox picture = Helpers.Find<PictureBox>(row, "picBox");
			Assert.True(Helpers.WaitFor(() => picture.Image != null));
			// The scaled picture is 40 by 80, so it stays taller than it is wide.
			Assert.Equal(new Size(40, 80), picture.Size);
			Assert.Equal("Current Price: $9.99 (0 bids)", Helpers.Find<Label>(row, "lblPrice").Text);
			// Only the day count is fixed. Hours, minutes and seconds change while the test runs,
			// so they match any digits.
			Assert.Matches("^Time Left: 5d [0-9]+h [0-9]+m [0-9]+s$", Helpers.Find<Label>(row, "lblTimeLeft").Text);
			form.Close();

			eBaySearchResult none = Helpers.Item("rolleiflex", "110000000006");
			row = new SingleSearchResultDisplay(none);
			form = Helpers.Show(row);
			picture = Helpers.Find<PictureBox>(row, "picBox");
			Assert.True(Helpers.WaitFor(() => picture.Image != null));
			// Assert.Same requires the shared image object itself, not an equal copy.
			Assert.Same(Settings.NonGalleryPictureImage, picture.Image);
			form.Close();

			eBaySearchResult buyItNow = Helpers.Item("polaroid", "110000000001");
			Assert.Equal(196, buyItNow.BuyItNowPrice);
			row = new SingleSearchResultDisplay(buyItNow);
			form = Helpers.Show(row);
			Assert.True(Helpers.Find<PictureBox>(row, "picBuyItNow").Visible);
			form.Close();
		}

		[Fact]
		public void BidNowOnAResultRowRaisesBidClickedWithItsItem()
		{
			eBaySearchResultCollection results = eBay.SearchListings("yashica", Settings.MaxResults, 1);
			SearchResultsViewer viewer = new SearchResultsViewer();
			Form form = Helpers.Show(viewer);
			eBaySearchResult clicked = null;
			viewer.BidClicked += delegate(eBaySearchResult s) { clicked = s; };
			viewer.DisplayResults(results);
			using (new Helpers.MessageBoxes())
			{
				// MessageBoxes closes any box the click raises. clicked must be the very first
				// result object.
				Helpers.Find<Button>(viewer, "btnBid").PerformClick();
			}
			Assert.Same(results[0], clicked);
			form.Close();
		}

		[Fact]
		public void PopularKeywordsComeFromTheSitesTitles()
		{
			string[] words = eBay.GetTopKeywords(5);
			Assert.Equal(5, words.Length);
			// Five keywords come back, and "vintage" ranks first.
			Assert.Equal("vintage", words[0]);
		}

		[Fact]
		public void SearchGoesToTheChosenSiteAndLinksUseItsItemPage()
		{
			// Site 3's results are priced in GBP. URL fills the site's ViewItemURL with the item
			// ID in place of {0}. The US site is set back at the end.
			Helpers.UseSite(3, "http://cgi.ebay.co.uk/ws/eBayISAPI.dll?ViewItem&item={0}");
			eBaySearchResultCollection results = eBay.SearchListings("vintage", Settings.MaxResults, 1);
			Assert.NotEqual(0, results.Count);
			foreach (eBaySearchResult r in results)
				Assert.Equal("GBP", r.Currency);
			Assert.Equal("http://cgi.ebay.co.uk/ws/eBayISAPI.dll?ViewItem&item=" + results[0].ID, results[0].URL);
			Helpers.UseSite(0, "http://cgi.ebay.com/ws/eBayISAPI.dll?ViewItem&item={0}");
		}

		[Fact]
		public void CancelledSearchesLeaveConnectionsForTheNextRequest()
		{
			System.Net.Sockets.TcpListener stalled = Helpers.UseSilentServer();
			try
			{
				// The server never answers; each search is aborted as Cancel Search does. Two
				// connections per host are allowed, so a third request only connects if the
				// aborted ones were let go.
				for (int i = 0; i < 3; i++)
				{
					// Any exception, including the abort, is caught inside the thread, so it ends
					// without an unhandled error.
					System.Threading.Thread search = new System.Threading.Thread(delegate() { try { eBay.SearchListings("radio", 10, 1); } catch (Exception) {} });
					search.Start();
					Assert.True(Helpers.WaitFor(() => stalled.Pending(), 5000), "request " + (i + 1) + " never connected");
					stalled.AcceptSocket();
					search.Abort();
					// Join makes sure the aborted thread has ended before the next round connects.
					search.Join();
				}
			}
			finally
			{
				Helpers.UseStandIn(stalled);
			}
		}

		[Fact]
		public void CommissionLinkWrapsTheWholeUrlOnlyWhenTheSiteHasAnAid()
		{
			string url = "http://www.ebay.com/?a=1&b=2";
			// The constructor's UseSite made a site with no AID, so the URL comes back unchanged.
			Assert.Equal(url, eBay.GetCommissionLink(url));
			Settings.PID = "1234";
			Settings.CurrentSite.AID = "5678";
			// With PID and AID set, the whole URL is percent-encoded with lowercase hex into the
			// loc parameter, after both ids.
			Assert.Equal("http://www.anrdoezrs.net/click-1234-5678?loc=http%3a%2f%2fwww.ebay.com%2f%3fa%3d1%26b%3d2", eBay.GetCommissionLink(url));
		}
	}
}

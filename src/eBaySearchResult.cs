/*
 * Holds one listing's data, set by other code, and formats it for display. The formatting covers
 * currency strings, time remaining measured against the eBay clock, and a picture that is
 * downloaded on first read. Values are stored in plain fields with no checks; the formatting
 * happens only in the computed getters.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;


namespace eBayDesktopAuction
{
	/// <summary>
	/// Summary description for eBaySearchResult.
	/// </summary>
	public class eBaySearchResult
	{
		private string id = "";
		private string title = "";
		private string subTitle = "";
		private int quantity = 1;
		private string currency = "";

		private double price = 0;
		private double minimumToBid = 0;
		private int bids = 0;
		/// <summary>
		/// TimeLeft and TotalMinutesLeft compare this value with UtcNow shifted by
		/// Settings.EBayTimeOffset, so it must be set in that same clock.
		/// </summary>
		private DateTime endTime = DateTime.Now;

		private string pictureUrl = "";
		private Bitmap picture = null;

		private bool isBuyItNow = false;
		private bool reserveMet = true;
		private double buyItNowPrice = 0;
		private double maxBid = 0;

		private int qtyBid = 0;
		private int qtyWon = 0;

		private eBayListingType listingType = eBayListingType.Unknown;

		/// <summary>
		/// Cleared after a failed download, so Picture stops retrying on every read.
		/// </summary>
		private bool pictureExists = true;

		public eBaySearchResult(string ItemID)
		{
			id = ItemID;
		}

		// public properties to access all set data

		public string ID{get{return id;}}
		public string Title{get{return title;}set{title=value;}}
		public string SubTitle{get{return subTitle;}set{subTitle=value;}}
		
		/// <summary>
		/// The ID goes into {0} of the current site's ViewItemURL. The site is read each time, not
		/// when the result is made.
		/// </summary>
		public string URL{get{return string.Format(Settings.CurrentSite.ViewItemURL,this.ID);}}
		public int Quantity{get{return quantity;}set{quantity=value;}}
		
		public eBayListingType ListingType{ get{ return listingType; } set{ listingType=value; } }

		public string PriceString
		{
			get
			{
				// USD, GBP and EUR get a symbol in front; any other code is added after the
				// number. Under an en-US culture, 1234.5 USD gives "$1,234.50", and 12.5 CAD gives
				// "12.50 CAD". An empty currency leaves a trailing space.
				if(Currency=="USD")
				{
					return "$"+Price.ToString("N");
				}
				else if (Currency=="GBP")
				{
					return "£"+Price.ToString("N");
				}
				else if (Currency=="EUR")
				{
					return "€"+Price.ToString("N");
				}
				else
				{
					return Price.ToString("N")+" "+currency;
				}
			}
		}

		public double Price{get{return price;}set{price=value;}}

		/// <summary>
		/// Uses the same currency rule as PriceString.
		/// </summary>
		public string MinimumToBidString
		{
			get
			{
				if(Currency=="USD")
				{
					return "$"+MinimumToBid.ToString("N");
				}
				else if (Currency=="GBP")
				{
					return "£"+MinimumToBid.ToString("N");
				}
				else if (Currency=="EUR")
				{
					return "€"+MinimumToBid.ToString("N");
				}
				else
				{
					return MinimumToBid.ToString("N")+" "+currency;
				}
			}
		}

		public double MinimumToBid{get{return minimumToBid;}set{minimumToBid=value;}}

		public string Currency{get{return currency;}set{currency=value;}}

		public int Bids{get{return bids;}set{bids=value;}}
		public bool IsBuyItNow{get{return isBuyItNow;}set{isBuyItNow=value;}}
		public double BuyItNowPrice{get{return buyItNowPrice;}set{buyItNowPrice=value;}}

		public string BuyItNowPriceString
		{
			get
			{
				if(Currency=="USD")
				{
					return "$"+BuyItNowPrice.ToString("N");
				}
				else if (Currency=="GBP")
				{
					return "£"+BuyItNowPrice.ToString("N");
				}
				else if (Currency=="EUR")
				{
					return "€"+BuyItNowPrice.ToString("N");
				}
				else
				{
					return BuyItNowPrice.ToString("N")+" "+currency;
				}
			}
		}

		public double MaxBid{ get { return maxBid; } set { maxBid = value; } }

		/// <summary>
		/// Reads the field directly; the result matches formatting MaxBid.
		/// </summary>
		public string MaxBidString
		{
			get
			{
				if(Currency=="USD")
				{
					return "$"+maxBid.ToString("N");
				}
				else if(Currency=="GBP")
				{
					return "£"+maxBid.ToString("N");
				}
				else if(Currency=="EUR")
				{
					return "€"+maxBid.ToString("N");
				}
				else
				{
					return maxBid.ToString("N")+" "+currency;
				}
			}
		}

		public int TotalMinutesLeft
		{
			get
			{
				DateTime time = DateTime.UtcNow;
				time = time.AddTicks(Settings.EBayTimeOffset.Ticks);
				TimeSpan span = endTime-time;

				// Seconds are dropped. For example, 1 day 2 h 30 min 45 s gives (24+2)*60+30 =
				// 1590. After the end time the result turns negative.
				return ((span.Days*24)+span.Hours)*60+span.Minutes;
			}
		}

		public string TimeLeft
		{
			get
			{
				DateTime time = DateTime.UtcNow;
				time = time.AddTicks(Settings.EBayTimeOffset.Ticks);
				TimeSpan span = endTime-time;

				string str = "";

				// Once a larger unit is written, every smaller one follows even when zero, as in
				// "1d 0h 0m 5s". With 45 seconds left the result is just "45s".
				if(span.Days>0)
				{
					str+=span.Days.ToString()+"d ";
				}
				if(str!="" || span.Hours>=1)
				{
					str+=span.Hours.ToString()+"h ";
				}
				if(str!="" || span.Minutes>=1)
				{
					str+=span.Minutes.ToString()+"m ";
				}
				if(str!="" || span.Seconds>=1)
				{
					str+=span.Seconds.ToString()+"s";
				}
				else
				{
					// Reached when the span is zero or negative, because each negative component
					// fails its >= 1 test.
					str = "ENDED";
				}

				return str;
			}
		}


		public Bitmap Picture
		{
			get
			{
				// Downloads only if no earlier attempt failed, nothing is cached yet, and a URL is
				// set.
				if(pictureExists && picture==null && pictureUrl!=null && pictureUrl!="")
				{
					DownloadPicture();
				}
				if(picture==null)
				{
					// The placeholder is cached in picture. Later reads skip the download check,
					// and an item with no URL never downloads.
					picture = (Bitmap)Settings.NonGalleryPictureImage;
				}
				return picture;
			}
		}
		public string PictureURL{get{return pictureUrl;}set{pictureUrl=value;}}

		public DateTime EndTime{get{return endTime;}set{endTime=value;}}
		
		public int QtyBid{get{return qtyBid;}set{qtyBid=value;}}
		public int QtyWon{get{return qtyWon;}set{qtyWon = value;}}
		public bool ReserveMet{get{return reserveMet;}set{reserveMet=value;}}

		/// <summary>
		/// Public, so callers can load ahead of time. On failure picture stays null, and the next
		/// Picture read falls back to the placeholder.
		/// </summary>
		public void DownloadPicture()
		{
			try
			{
				WebClient web = new WebClient();
				// Synchronous network read on whatever thread reads Picture. The picture is read
				// whole, which frees the connection for the next request.
				picture = new Bitmap(new MemoryStream(web.DownloadData(pictureUrl)));
			}
			catch
			{
				picture = null;
				pictureExists = false;
			}
		}
	}
}

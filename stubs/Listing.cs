// A stand-in for the auction site's servers: one listing of listings.txt with its bids, and the
// rules by which bids and purchases change it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AuctionStandIn
{
	public class Bid
	{
		public string User;
		public double MaxBid;
		public int Quantity;
	}

	public class Listing
	{
		public string ItemID;
		public int SiteID;
		public string Title;
		public string ListingType;
		public string Currency;
		public double StartPrice;
		public double Reserve;
		public double BuyItNowPrice;
		public int Quantity;
		public DateTime EndTime;
		public int PictureWidth;
		public int PictureHeight;

		public double Price;
		public int BidCount;
		/// <summary>
		/// In the order placed; a user's later bid raises their earlier one.
		/// </summary>
		public List<Bid> Bids = new List<Bid>();

		/// <summary>
		/// Reads one tab-separated line: ItemID, SiteID, Title, ListingType, Currency, StartPrice,
		/// Reserve, BuyItNowPrice, Quantity, minutes from start to the end, picture WxH ("-" for
		/// none; 0 for no reserve or buy-it-now price).
		/// </summary>
		public static Listing Parse(string line, DateTime start)
		{
			string[] f = line.Split('\t');
			Listing l = new Listing();
			l.ItemID = f[0];
			l.SiteID = int.Parse(f[1]);
			l.Title = f[2];
			l.ListingType = f[3];
			l.Currency = f[4];
			l.StartPrice = double.Parse(f[5], CultureInfo.InvariantCulture);
			l.Reserve = double.Parse(f[6], CultureInfo.InvariantCulture);
			l.BuyItNowPrice = double.Parse(f[7], CultureInfo.InvariantCulture);
			l.Quantity = int.Parse(f[8]);
			l.EndTime = start.AddMinutes(int.Parse(f[9]));
			if (f[10] != "-")
			{
				string[] size = f[10].Split('x');
				l.PictureWidth = int.Parse(size[0]);
				l.PictureHeight = int.Parse(size[1]);
			}
			l.Price = l.StartPrice;
			return l;
		}

		public bool IsFixedPrice
		{
			get { return ListingType == "FixedPriceItem" || ListingType == "StoresFixedPrice"; }
		}

		public bool ReserveMet
		{
			get { return Price >= Reserve; }
		}

		public double MinimumToBid
		{
			get { return BidCount == 0 ? StartPrice : Price + Increment(Price); }
		}

		/// <summary>
		/// The step by which a bid must beat the price, rising with the price.
		/// </summary>
		public static double Increment(double price)
		{
			if (price < 1) return 0.05;
			if (price < 5) return 0.25;
			if (price < 25) return 0.5;
			if (price < 100) return 1;
			if (price < 250) return 2.5;
			if (price < 500) return 5;
			return 10;
		}

		/// <summary>
		/// The bids by maximum, highest first; of equal maximums the earlier leads.
		/// </summary>
		public List<Bid> Ranked
		{
			get { return Bids.OrderByDescending(b => b.MaxBid).ToList(); }
		}

		/// <summary>
		/// Places or raises the user's maximum bid. The highest maximum leads, and the price rises
		/// to one increment over the second-highest maximum, never above the leader's maximum,
		/// and to the reserve where the leader's maximum reaches it.
		/// </summary>
		public void PlaceBid(string user, double maxBid, int quantity)
		{
			Bid bid = Bids.FirstOrDefault(b => b.User == user);
			if (bid == null)
			{
				bid = new Bid();
				bid.User = user;
				Bids.Add(bid);
			}
			bid.MaxBid = maxBid;
			bid.Quantity = quantity;
			BidCount++;

			List<Bid> ranked = Ranked;
			double price = StartPrice;
			if (ranked.Count > 1)
				price = Math.Max(price, Math.Min(ranked[0].MaxBid, ranked[1].MaxBid + Increment(ranked[1].MaxBid)));
			if (Reserve > 0 && ranked[0].MaxBid >= Reserve)
				price = Math.Max(price, Reserve);
			Price = price;
		}

		/// <summary>
		/// The quantity the user is winning now: the bids by rank share out the listing's quantity.
		/// </summary>
		public int QuantityWon(string user)
		{
			int left = Quantity;
			foreach (Bid b in Ranked)
			{
				int won = Math.Min(b.Quantity, left);
				if (b.User == user)
					return won;
				left -= won;
			}
			return 0;
		}
	}
}

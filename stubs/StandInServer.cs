// A stand-in for the auction site's servers: the XML API calls the program makes, its sign-in
// page, the listings' gallery pictures and the update service, served on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace AuctionStandIn
{
	public class StandInServer
	{
		private const string ApiNamespace = "urn:ebay:apis:eBLBaseComponents";

		private HttpListener listener = new HttpListener();
		private List<Listing> listings = new List<Listing>();
		/// <summary>
		/// Token to user name, for every token handed out.
		/// </summary>
		private Dictionary<string, string> users = new Dictionary<string, string>();
		private Dictionary<string, string> ruNames = new Dictionary<string, string>();

		/// <summary>
		/// What the update service names as the newest version of the program.
		/// </summary>
		public string NewestVersion = "1.1.0.0";
		/// <summary>
		/// Each request is written here as a line: the method, the path and the call.
		/// </summary>
		public TextWriter Log = Console.Out;
		public string BaseUrl;

		public StandInServer(int port, string listingsFile)
		{
			BaseUrl = "http://127.0.0.1:" + port + "/";
			DateTime start = DateTime.UtcNow;
			foreach (string line in File.ReadAllLines(listingsFile))
			{
				if (line.Trim() != "" && !line.StartsWith("#"))
					listings.Add(Listing.Parse(line, start));
			}
		}

		public void Start()
		{
			listener.Prefixes.Add(BaseUrl);
			listener.Start();
			Thread thread = new Thread(Listen);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		private void Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate { Serve(context); });
			}
		}

		private void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			try
			{
				string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
				if (request.HttpMethod == "GET" && path.StartsWith("/pictures/"))
				{
					Log.WriteLine("GET " + path);
					Listing listing = Find(Path.GetFileNameWithoutExtension(path));
					if (listing == null || listing.PictureWidth == 0)
						Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("No such picture"));
					else
						Send(context, 200, "image/png", Picture(listing));
				}
				else if (request.HttpMethod == "GET" && path == "/signin")
				{
					Log.WriteLine("GET " + path + " " + request.Url.Query);
					// Every request to this path gets the same signed-in page, whatever its query.
					// Unlike the real site, no form asks for a user name or password.
					Send(context, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(
						"<html><head><title>Sign in</title></head><body><p>This session is signed in.</p>" +
						"<p>Go back to the program and press Continue.</p></body></html>"));
				}
				else if (request.HttpMethod == "POST" && path == "/VersionChecker/service.asmx")
				{
					Send(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(CheckVersion(body)));
				}
				else if (request.HttpMethod == "POST" && path == "/ws/api.dll")
				{
					// Only the call name and site ID headers are read. The developer, application
					// and certificate headers and the compatibility level, which the real API
					// requires, are ignored here, and a missing site ID is treated as 0.
					string call = request.Headers["X-EBAY-API-CALL-NAME"];
					int site = int.Parse(request.Headers["X-EBAY-API-SITEID"] ?? "0");
					Log.WriteLine("POST " + path + " " + call + " site " + site);
					Send(context, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(Api(call, site, body)));
				}
				else
				{
					Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
				}
			}
			catch (Exception e)
			{
				Log.WriteLine("Error: " + e.Message);
				// A client that went away mid-answer (a cancelled search) can be sent nothing more.
				try { Send(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
				catch (Exception) { context.Response.Abort(); }
			}
		}

		private static void Send(HttpListenerContext context, int status, string type, byte[] data)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
			context.Response.OutputStream.Close();
		}

		/// <summary>
		/// A blank picture of the listing's size.
		/// </summary>
		private static byte[] Picture(Listing listing)
		{
			using (Bitmap bitmap = new Bitmap(listing.PictureWidth, listing.PictureHeight))
			using (Graphics g = Graphics.FromImage(bitmap))
			using (MemoryStream stream = new MemoryStream())
			{
				g.Clear(Color.LightGray);
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The update service's SOAP 1.1 CheckVersion: answers the newest version.
		/// </summary>
		private string CheckVersion(string body)
		{
			XmlDocument request = new XmlDocument();
			request.LoadXml(body);
			XmlNode version = request.GetElementsByTagName("yourVersion", "http://tempuri.org/")[0];
			Log.WriteLine("POST /VersionChecker/service.asmx CheckVersion " + (version == null ? "" : version.InnerText));
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
				"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
				"<CheckVersionResponse xmlns=\"http://tempuri.org/\"><CheckVersionResult>" +
				System.Security.SecurityElement.Escape(NewestVersion) +
				"</CheckVersionResult></CheckVersionResponse></soap:Body></soap:Envelope>";
		}

		/// <summary>
		/// A refusal, answered as Errors with ErrorCode, ShortMessage and LongMessage.
		/// </summary>
		private class ApiError : Exception
		{
			public string Code;
			public string ShortMessage;

			public ApiError(string code, string shortMessage, string longMessage) : base(longMessage)
			{
				Code = code;
				ShortMessage = shortMessage;
			}
		}

		private string Api(string call, int site, string body)
		{
			XmlDocument request = new XmlDocument();
			request.LoadXml(body);
			XmlElement req = request.DocumentElement;

			XmlDocument doc = new XmlDocument();
			XmlElement resp = doc.CreateElement(call + "Response", ApiNamespace);
			doc.AppendChild(resp);
			Add(resp, "Timestamp", Time(DateTime.UtcNow));
			try
			{
				lock (this)
				{
					switch (call)
					{
						case "FetchToken": FetchToken(req, resp); break;
						case "GetSearchResults": GetSearchResults(req, resp, site); break;
						case "GetItem": GetItem(req, resp); break;
						case "PlaceOffer": PlaceOffer(req, resp); break;
						case "GetMyeBayBuying": GetMyeBayBuying(req, resp); break;
						case "GetPopularKeywords": GetPopularKeywords(req, resp, site); break;
						case "SetReturnURL": SetReturnURL(req, resp); break;
						default: throw new ApiError("2", "Unsupported API call.", "The API call \"" + call + "\" is invalid or not supported in this release.");
					}
				}
				resp.InsertAfter(Element(resp, "Ack", "Success"), resp.FirstChild);
			}
			catch (ApiError e)
			{
				resp.InsertAfter(Element(resp, "Ack", "Failure"), resp.FirstChild);
				XmlElement errors = Add(resp, "Errors", null);
				Add(errors, "ShortMessage", e.ShortMessage);
				Add(errors, "LongMessage", e.Message);
				Add(errors, "ErrorCode", e.Code);
				Add(errors, "SeverityCode", "Error");
			}
			return doc.OuterXml;
		}

		#region Calls

		private void FetchToken(XmlElement req, XmlElement resp)
		{
			string username = Text(req, "RequesterCredentials", "Username");
			// Any non-empty user name gets a fresh token here. No password, session or sign-in is
			// checked, unlike the real service.
			if (username == "")
				throw new ApiError("931", "Auth token is invalid.", "Validation of the authentication token in API request failed.");
			string token = "AgAAAA**" + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
			users[token] = username;
			Add(resp, "eBayAuthToken", token);
			Add(resp, "HardExpirationTime", Time(DateTime.UtcNow.AddMonths(6)));
		}

		/// <summary>
		/// The user whose token the request carries; an unknown token is refused.
		/// </summary>
		private string User(XmlElement req)
		{
			string username;
			if (!users.TryGetValue(Text(req, "RequesterCredentials", "eBayAuthToken"), out username))
				throw new ApiError("931", "Auth token is invalid.", "Validation of the authentication token in API request failed.");
			return username;
		}

		private void GetSearchResults(XmlElement req, XmlElement resp, int site)
		{
			User(req);
			string[] words = Text(req, "Query").ToLowerInvariant().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				throw new ApiError("37", "Input data is invalid.", "Input data for the tag <Query> is invalid or missing. Please check API documentation.");
			DateTime endFrom = Text(req, "EndTimeFrom") == "" ? DateTime.UtcNow : ParseTime(Text(req, "EndTimeFrom"));
			int perPage = Number(req, 100, "Pagination", "EntriesPerPage");
			int page = Number(req, 1, "Pagination", "PageNumber");

			List<Listing> found = listings
				.Where(l => l.SiteID == site && l.EndTime > endFrom && words.All(w => l.Title.ToLowerInvariant().Contains(w)))
				.OrderBy(l => l.EndTime).ToList();

			XmlElement array = Add(resp, "SearchResultItemArray", null);
			foreach (Listing l in found.Skip((page - 1) * perPage).Take(perPage))
			{
				XmlElement item = Add(Add(array, "SearchResultItem", null), "Item", null);
				Add(item, "ItemID", l.ItemID);
				Add(item, "Title", l.Title);
				XmlElement selling = Add(item, "SellingStatus", null);
				Price(selling, "CurrentPrice", l.Price, l.Currency);
				Add(selling, "BidCount", l.BidCount.ToString());
				Add(item, "ListingType", l.ListingType);
				ListingDetails(item, l);
			}
			XmlElement pagination = Add(resp, "PaginationResult", null);
			Add(pagination, "TotalNumberOfPages", ((found.Count + perPage - 1) / perPage).ToString());
			Add(pagination, "TotalNumberOfEntries", found.Count.ToString());
			Add(resp, "PageNumber", page.ToString());
		}

		private void GetItem(XmlElement req, XmlElement resp)
		{
			User(req);
			Listing l = Item(Text(req, "ItemID"));
			XmlElement item = Add(resp, "Item", null);
			Add(item, "ItemID", l.ItemID);
			Add(item, "Quantity", l.Quantity.ToString());
			XmlElement selling = Add(item, "SellingStatus", null);
			Price(selling, "CurrentPrice", l.Price, l.Currency);
			Price(selling, "MinimumToBid", l.MinimumToBid, l.Currency);
		}

		private void PlaceOffer(XmlElement req, XmlElement resp)
		{
			string user = User(req);
			Listing l = Item(Text(req, "ItemID"));
			string action = Text(req, "Offer", "Action");
			double amount = double.Parse(Text(req, "Offer", "MaxBid"), CultureInfo.InvariantCulture);
			int quantity = Number(req, 1, "Offer", "Quantity");

			if (l.EndTime <= DateTime.UtcNow)
				throw new ApiError("12201", "Auction ended.", "This listing has ended, so no more offers can be made.");
			if (quantity < 1 || quantity > l.Quantity)
				throw new ApiError("12215", "Invalid quantity.", "The quantity must be between 1 and the " + l.Quantity + " available.");

			string highBidder;
			if (action == "Purchase")
			{
				if (!l.IsFixedPrice && l.BuyItNowPrice == 0)
					throw new ApiError("12219", "Not a buy it now item.", "This listing can not be bought at a fixed price.");
				double price = l.IsFixedPrice ? l.StartPrice : l.BuyItNowPrice;
				l.Quantity -= quantity;
				l.Price = price;
				highBidder = user;
			}
			else if (action == "Bid")
			{
				if (l.IsFixedPrice)
					throw new ApiError("12218", "Not an auction.", "Bids can only be placed on auction listings.");
				if (l.BuyItNowPrice > 0 && amount >= l.BuyItNowPrice)
				{
					// A bid that reaches the buy-it-now price buys the listing at that price and ends it.
					l.Price = l.BuyItNowPrice;
					l.EndTime = DateTime.UtcNow;
					highBidder = user;
				}
				else
				{
					if (amount < l.MinimumToBid)
						throw new ApiError("12206", "Bid too low.", "Your bid must be at least " + Money(l.MinimumToBid) + " " + l.Currency + ".");
					l.PlaceBid(user, amount, quantity);
					highBidder = l.Ranked[0].User;
				}
			}
			else
			{
				throw new ApiError("12210", "Invalid action.", "The offer action \"" + action + "\" is not supported.");
			}

			XmlElement selling = Add(resp, "SellingStatus", null);
			Price(selling, "CurrentPrice", l.Price, l.Currency);
			Add(Add(selling, "HighBidder", null), "UserID", highBidder);
			Price(selling, "MinimumToBid", l.MinimumToBid, l.Currency);
			Add(selling, "ReserveMet", l.ReserveMet ? "true" : "false");
		}

		private void GetMyeBayBuying(XmlElement req, XmlElement resp)
		{
			string user = User(req);
			XmlElement array = Add(Add(resp, "BidList", null), "ItemArray", null);
			foreach (Listing l in listings.Where(x => x.EndTime > DateTime.UtcNow).OrderBy(x => x.EndTime))
			{
				Bid bid = l.Bids.FirstOrDefault(b => b.User == user);
				if (bid == null)
					continue;
				XmlElement item = Add(array, "Item", null);
				Add(item, "ItemID", l.ItemID);
				Add(item, "Title", l.Title);
				XmlElement selling = Add(item, "SellingStatus", null);
				Price(selling, "CurrentPrice", l.Price, l.Currency);
				Add(selling, "BidCount", l.BidCount.ToString());
				Add(selling, "ReserveMet", l.ReserveMet ? "true" : "false");
				ListingDetails(item, l);
				XmlElement details = Add(item, "BiddingDetails", null);
				Price(details, "MaxBid", bid.MaxBid, l.Currency);
				Add(details, "QuantityBid", bid.Quantity.ToString());
				Add(details, "QuantityWon", l.QuantityWon(user).ToString());
			}
		}

		/// <summary>
		/// The most frequent words in the titles of the site's listings, joined by ';'.
		/// </summary>
		private void GetPopularKeywords(XmlElement req, XmlElement resp, int site)
		{
			User(req);
			int max = Number(req, 10, "MaxKeywordsRetrieved");
			IEnumerable<string> words = listings.Where(l => l.SiteID == site)
				.SelectMany(l => l.Title.ToLowerInvariant().Split(' '))
				.Where(w => w.Length > 2 && w.All(char.IsLetter))
				.GroupBy(w => w).OrderByDescending(g => g.Count()).ThenBy(g => g.Key)
				.Take(max).Select(g => g.Key);
			XmlElement category = Add(Add(resp, "CategoryArray", null), "Category", null);
			Add(category, "Keywords", string.Join(";", words));
		}

		private void SetReturnURL(XmlElement req, XmlElement resp)
		{
			string username = Text(req, "RequesterCredentials", "Username");
			string ruName = Text(req, "AuthenticationEntry", "RuName");
			if (username == "" || ruName == "")
				throw new ApiError("37", "Input data is invalid.", "The user name and the RuName are required.");
			ruNames[ruName] = username;
		}

		#endregion

		#region XML

		private void ListingDetails(XmlElement item, Listing l)
		{
			Add(Add(item, "SearchDetails", null), "BuyItNowEnabled", l.BuyItNowPrice > 0 ? "true" : "false");
			if (l.BuyItNowPrice > 0)
				Price(item, "BuyItNowPrice", l.BuyItNowPrice, l.Currency);
			Add(Add(item, "ListingDetails", null), "EndTime", Time(l.EndTime));
			if (l.PictureWidth > 0)
				Add(Add(item, "PictureDetails", null), "GalleryURL", BaseUrl + "pictures/" + l.ItemID + ".png");
		}

		private Listing Find(string itemID)
		{
			return listings.FirstOrDefault(l => l.ItemID == itemID);
		}

		private Listing Item(string itemID)
		{
			Listing l = Find(itemID);
			if (l == null)
				throw new ApiError("17", "Item not found.", "This item cannot be accessed because the listing has been deleted or you are not the seller.");
			return l;
		}

		private static string Text(XmlElement parent, params string[] path)
		{
			XmlNode node = parent;
			foreach (string name in path)
			{
				node = node[name, ApiNamespace];
				if (node == null)
					return "";
			}
			return node.InnerText.Trim();
		}

		private static int Number(XmlElement parent, int missing, params string[] path)
		{
			string text = Text(parent, path);
			return text == "" ? missing : int.Parse(text);
		}

		private static XmlElement Element(XmlElement parent, string name, string text)
		{
			XmlElement e = parent.OwnerDocument.CreateElement(name, ApiNamespace);
			if (text != null)
				e.InnerText = text;
			return e;
		}

		private static XmlElement Add(XmlElement parent, string name, string text)
		{
			return (XmlElement)parent.AppendChild(Element(parent, name, text));
		}

		private static void Price(XmlElement parent, string name, double amount, string currency)
		{
			Add(parent, name, Money(amount)).SetAttribute("currencyID", currency);
		}

		private static string Money(double amount)
		{
			return amount.ToString("0.00", CultureInfo.InvariantCulture);
		}

		private static string Time(DateTime utc)
		{
			return utc.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
		}

		private static DateTime ParseTime(string text)
		{
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		#endregion
	}
}

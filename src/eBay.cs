/*
 * Wraps eBay's XML trading API for searching listings, reading the user's bids, placing offers,
 * refreshing an item and fetching tokens and popular keywords. Each public call builds its request
 * as a string and sends it through PerformEbayRequest with a matching call name. It then reads the
 * response element named after that call. Each method that parses a response checks for an Errors
 * element first and turns it into an eBayException. Shared state lives in Settings: the logged-in
 * user's token, the current site, header values, the timeout, and a clock offset that search and
 * keyword calls refresh and SearchListings reads.
 */
using System;
using System.Net;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Text;
using System.IO;

namespace eBayDesktopAuction
{
	/// <summary>
	/// Only static members and no instance state; every shared value is read from or written to
	/// Settings.
	/// </summary>
	public class eBay
	{
		/// <summary>
		/// Without a current site or an AID for it, the link is returned unchanged. Otherwise the
		/// whole URL is URL-encoded into the loc parameter, so its own query string survives.
		/// </summary>
		public static string GetCommissionLink(string url)
		{
			if (Settings.CurrentSite == null || Settings.CurrentSite.AID == null || Settings.CurrentSite.AID == "")
			{
				return url;
			}
			string encodedUrl = System.Web.HttpUtility.UrlEncode(url);
			// The two path segments are Settings.PID and the current site's AID, in that order.
			return string.Format("http://www.anrdoezrs.net/click-{0}-{1}?loc={2}", Settings.PID, Settings.CurrentSite.AID, encodedUrl);
		}

		/// <summary>
		/// Fetches one page of results for Query and limits it to listings ending after about 90
		/// seconds past the estimated server time. Each SearchResultItem becomes an
		/// eBaySearchResult. Optional fields that are missing or unparsable keep their defaults. A
		/// missing ItemID, Title, CurrentPrice, ListingType or EndTime throws and loses the whole
		/// page.
		/// </summary>
		public static eBaySearchResultCollection SearchListings(string Query, int ResultsPerPage, int PageNumber)
		{
			//Calculate the offset to ebays time due to bad computer clocks
			DateTime time;
			// Both branches give UtcNow + EBayTimeOffset + 90 s - (Now - UtcNow). This subtraction
			// removes the local zone offset that EBayTimeOffset carries (see below). Example at
			// UTC+2 with the server one minute fast: offset 2:01, UtcNow 10:00:00, so time = 10:00
			// + 2:01 + 1:30 - 2:00 = 10:02:30.
			if (DateTime.Now > DateTime.UtcNow)
			{
				time = (DateTime.UtcNow + Settings.EBayTimeOffset).AddMinutes(1.5) - (DateTime.Now - DateTime.UtcNow);
			}
			else
			{
				time = (DateTime.UtcNow + Settings.EBayTimeOffset).AddMinutes(1.5) + (DateTime.UtcNow - DateTime.Now);
			}

			string cmd = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
			cmd += "<GetSearchResultsRequest xmlns=\"urn:ebay:apis:eBLBaseComponents\">";
			cmd += "<RequesterCredentials>";
			// Settings.LoggedInUser must be set before this call; a null user throws
			// NullReferenceException before any request is sent.
			cmd += "  <eBayAuthToken>" + Settings.LoggedInUser.Token + "</eBayAuthToken>";
			cmd += "</RequesterCredentials>";
			cmd += "<Pagination>";
			cmd += "  <EntriesPerPage>" + ResultsPerPage.ToString() + "</EntriesPerPage>";
			cmd += "  <PageNumber>" + PageNumber.ToString() + "</PageNumber>";
			cmd += "</Pagination>";
			// Escape replaces XML-special characters, so a query such as "a<b & c" cannot break
			// the request document.
			cmd += "<Query>" + System.Security.SecurityElement.Escape(Query) + "</Query>";
			// The value is formatted as-is with a literal Z and zero milliseconds; no time zone
			// conversion happens here.
			cmd += "<EndTimeFrom>" + time.ToString("yyyy-MM-dd") + "T" + time.ToString("HH:mm:ss") + ".000Z</EndTimeFrom>";
			cmd += "</GetSearchResultsRequest>";

			XmlDocument doc = PerformEbayRequest(cmd, "GetSearchResults");
			XmlNode resp = doc["GetSearchResultsResponse"];

			//Calculate the offset to ebays time due to bad computer clocks
			DateTime TimeStamp;
			try
			{
				// If Timestamp ends in Z, DateTime.Parse returns it as local time. The stored
				// offset is then the server's clock error plus the local zone offset, which the
				// time calculation above removes again. A missing or unparsable Timestamp keeps
				// the previous offset. Only later searches use the new value.
				TimeStamp = DateTime.Parse(resp["Timestamp"].InnerText);
				Settings.EBayTimeOffset = TimeStamp - DateTime.UtcNow;

			}
			catch {}

			// Only the first Errors element is read. If it lacks ErrorCode, ShortMessage or
			// LongMessage, a NullReferenceException escapes instead of an eBayException.
			if (resp["Errors"] != null)
			{
				//An error occured.
				string ErrorCode = resp["Errors"]["ErrorCode"].InnerText;
				string ShortMessage = resp["Errors"]["ShortMessage"].InnerText;
				string LongMessage = resp["Errors"]["LongMessage"].InnerText;

				throw new eBayException( ErrorCode + " : " + ShortMessage + " - " + LongMessage);
			}

			eBaySearchResultCollection SearchResult = new eBaySearchResultCollection();
			SearchResult.Query = Query;
			XmlNode Items = resp["SearchResultItemArray"];
			try 
			{
				// When the count or page number is missing or not an integer, the collection keeps
				// its default for that field.
				SearchResult.TotalNumberOfResults = System.Int32.Parse(resp["PaginationResult"]["TotalNumberOfEntries"].InnerText);
			}
			catch {}
			try
			{
				SearchResult.PageNumber = System.Int32.Parse(resp["PageNumber"].InnerText);
			}
			catch {}

			if (Items != null) 
			{
				foreach (XmlNode sr in Items.ChildNodes)
				{
					// Children that are not SearchResultItem, or that have no Item element, are
					// skipped without error.
					XmlNode item = sr["Item"];
					if (sr.Name == "SearchResultItem" && item != null)
					{
						eBaySearchResult r = new eBaySearchResult(item["ItemID"].InnerText);
						r.Title = item["Title"].InnerText;

						XmlNode selling = item["SellingStatus"];
						// InvariantCulture makes "12.50" parse as 12.5 even when the user's locale
						// uses a comma decimal separator.
						r.Price = System.Convert.ToDouble(selling["CurrentPrice"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
						r.Currency = selling["CurrentPrice"].GetAttribute("currencyID");
					
						try
						{
							r.Bids = System.Convert.ToInt32(selling["BidCount"].InnerText);
						}
						catch{}
					
						// StoresFixedPrice is folded into FixedPriceItem. Any unrecognised type
						// leaves ListingType at its default.
						string listingType = item["ListingType"].InnerText;
						if (listingType == "Chinese")
						{
							r.ListingType = eBayListingType.Chinese;
						}
						else if (listingType == "Dutch")
						{
							r.ListingType = eBayListingType.Dutch;
						}
						else if (listingType == "Auction")
						{
							r.ListingType = eBayListingType.Auction;
						}
						else if (listingType == "Live")
						{
							r.ListingType = eBayListingType.Live;
						}
						else if (listingType == "AdType")
						{
							r.ListingType = eBayListingType.AdType;
						}
						else if (listingType == "PersonalOffer")
						{
							r.ListingType = eBayListingType.PersonalOffer;
						}
						else if (listingType == "FixedPriceItem" || listingType == "StoresFixedPrice")
						{
							r.ListingType = eBayListingType.FixedPriceItem;
						}
						else if (listingType == "Half")
						{
							r.ListingType = eBayListingType.Half;
						}

						try
						{
							// Convert.ToBoolean accepts "true" or "false" in any case. A missing
							// SearchDetails leaves IsBuyItNow at its default.
							r.IsBuyItNow = System.Convert.ToBoolean(item["SearchDetails"]["BuyItNowEnabled"].InnerText);			
						}
						catch{}
						// BuyItNowPrice is only read when Buy It Now is enabled, so it otherwise
						// keeps its default.
						if (r.IsBuyItNow)
						{
							try
							{
								r.BuyItNowPrice = System.Convert.ToDouble(item["BuyItNowPrice"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
							}
							catch{}
						}

						XmlNode listing = item["ListingDetails"];
						// EndTime has no try block; it is treated as required.
						r.EndTime = DateTime.Parse(listing["EndTime"].InnerText);

						try
						{
							r.PictureURL = item["PictureDetails"]["GalleryURL"].InnerText;
						}
						catch{}

						SearchResult.Add(r);
					}
				}
			}
			
			return SearchResult;
		}

		/// <summary>
		/// Reads the logged-in user's bid list through GetMyeBayBuying and maps each Item much as
		/// SearchListings does. It adds reserve status, the user's maximum bid and quantities bid
		/// and won. Every entry is marked Auction whatever its real listing type.
		/// </summary>
		public static eBaySearchResultCollection ActiveBidItems()
		{
			string cmd = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
			cmd += "<GetMyeBayBuyingRequest xmlns=\"urn:ebay:apis:eBLBaseComponents\">";
			cmd += "<RequesterCredentials>";
			cmd += "  <eBayAuthToken>" + Settings.LoggedInUser.Token + "</eBayAuthToken>";
			cmd += "</RequesterCredentials>";
			cmd += "<BidList>";
			cmd += "  <IncludeNotes>false</IncludeNotes>";
			cmd += "</BidList>";
			cmd += "</GetMyeBayBuyingRequest>";

			XmlDocument doc = PerformEbayRequest(cmd, "GetMyeBayBuying");
			XmlNode resp = doc["GetMyeBayBuyingResponse"];
			if (resp["Errors"] != null)
			{
				//An error occured.
				string ErrorCode = resp["Errors"]["ErrorCode"].InnerText;
				string ShortMessage = resp["Errors"]["ShortMessage"].InnerText;
				string LongMessage = resp["Errors"]["LongMessage"].InnerText;

				throw new eBayException( ErrorCode + " : " + ShortMessage + " - " + LongMessage);
			}

			eBaySearchResultCollection SearchResult = new eBaySearchResultCollection();
			
			// With no BidList or no ItemArray, an empty collection is returned rather than an
			// error.
			XmlNode BidList = resp["BidList"];
			if (BidList != null)
			{
				XmlNode Items = BidList["ItemArray"];
				if (Items != null) {
					foreach (XmlNode sr in Items.ChildNodes)
					{
						if (sr != null && sr.Name == "Item")
						{
							eBaySearchResult r = new eBaySearchResult(sr["ItemID"].InnerText);
							r.Title = sr["Title"].InnerText;

							XmlNode selling = sr["SellingStatus"];
							r.Price = System.Convert.ToDouble(selling["CurrentPrice"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
							r.Currency = selling["CurrentPrice"].GetAttribute("currencyID");
							try
							{
								r.Bids = System.Convert.ToInt32(selling["BidCount"].InnerText);
							}
							catch{}
							try
							{
								r.ReserveMet = System.Convert.ToBoolean(selling["ReserveMet"].InnerText);
							}
							catch{}
							try
							{
								r.IsBuyItNow = System.Convert.ToBoolean(sr["SearchDetails"]["BuyItNowEnabled"].InnerText);			
							}
							catch{}
							// Set unconditionally, because this response's ListingType is never
							// read.
							r.ListingType = eBayListingType.Auction;
							if (r.IsBuyItNow)
							{
								try
								{
									r.BuyItNowPrice = System.Convert.ToDouble(sr["BuyItNowPrice"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
								}
								catch{}
							}
					
							XmlNode listing = sr["ListingDetails"];
							r.EndTime = DateTime.Parse(listing["EndTime"].InnerText);
					
							try
							{
								r.PictureURL = sr["PictureDetails"]["GalleryURL"].InnerText;
							}
							catch{}
						
							// BiddingDetails may be null. The try blocks below then leave MaxBid,
							// QtyBid and QtyWon unchanged.
							XmlNode BiddingDetails = sr["BiddingDetails"];
							try
							{
								r.MaxBid = Double.Parse(BiddingDetails["MaxBid"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
							}
							catch {}
							try
							{
								r.QtyBid = Int32.Parse(BiddingDetails["QuantityBid"].InnerText);
							}
							catch {}
							try
							{
								r.QtyWon = Int32.Parse(BiddingDetails["QuantityWon"].InnerText);
							}
							catch {}

							SearchResult.Add(r);
						}
					}
				}
			}
			
			return SearchResult;
		}

		/// <summary>
		/// Sends one offer (action, maximum bid and quantity) for itemID and returns the item's
		/// selling status after the offer. Error responses and duplicate-invocation responses both
		/// become an eBayException.
		/// </summary>
		public static eBayBidResponse PlaceOffer(string itemID, string action, double amount, int quantity)
		{
			string cmd = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
			cmd += "<PlaceOfferRequest xmlns=\"urn:ebay:apis:eBLBaseComponents\">";
			cmd += "<RequesterCredentials>";
			cmd += "  <eBayAuthToken>" + Settings.LoggedInUser.Token + "</eBayAuthToken>";
			cmd += "</RequesterCredentials>";
			// A new GUID for each call means a retried call never reuses an InvocationID.
			cmd += "<InvocationID>" + Guid.NewGuid().ToString() + "</InvocationID>";
			cmd += "<ItemID>" + itemID + "</ItemID>";
			cmd += "<Offer>";
			cmd += "  <Action>" + action + "</Action>";
			// InvariantCulture writes 12.5 as "12.5" rather than "12,5" under comma-decimal
			// locales.
			cmd += "  <MaxBid>" + amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</MaxBid>";
			cmd += "  <Quantity>" + quantity.ToString() + "</Quantity>";
			cmd += "</Offer>";
			cmd += "</PlaceOfferRequest>";

			XmlDocument doc = PerformEbayRequest(cmd, "PlaceOffer");
			XmlNode resp = doc["PlaceOfferResponse"];
			if (resp["Errors"] != null)
			{
				//An error occured.
				string ErrorCode = resp["Errors"]["ErrorCode"].InnerText;
				string ShortMessage = resp["Errors"]["ShortMessage"].InnerText;
				string LongMessage = resp["Errors"]["LongMessage"].InnerText;

				throw new eBayException( ErrorCode + " : " + ShortMessage + " - " + LongMessage);
			}
			// A DuplicateInvocationDetails element is not parsed further; the caller only sees a
			// generic retry message.
			if (resp["DuplicateInvocationDetails"] != null)
			{
				//We seem to have dumped our bid to eBay twice
				throw new eBayException("Error placing bid, please try again.");
			}
			
			eBayBidResponse r = new eBayBidResponse();
			XmlNode selling = resp["SellingStatus"];
			r.Price = System.Convert.ToDouble(selling["CurrentPrice"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
			r.Currency = selling["CurrentPrice"].GetAttribute("currencyID");
			// HighBidder/UserID is required: a response without it throws NullReferenceException.
			// MinimumToBid and ReserveMet below are optional.
			r.HighBidder = selling["HighBidder"]["UserID"].InnerText;
			try
			{
				r.MinimumToBid = System.Convert.ToDouble(selling["MinimumToBid"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch{}
			try
			{
				r.ReserveMet = System.Convert.ToBoolean(selling["ReserveMet"].InnerText);
			}
			catch{}

			return r;
		}

		/// <summary>
		/// Updates an existing result in place from GetItem: price and currency, minimum to bid and
		/// quantity. Each group that is missing or unparsable keeps its old values. A missing Item
		/// element in the response throws.
		/// </summary>
		public static void UpdateItemPrice(eBaySearchResult r)
		{
			string cmd = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
			cmd += "<GetItemRequest xmlns=\"urn:ebay:apis:eBLBaseComponents\">";
			cmd += "<RequesterCredentials>";
			cmd += "  <eBayAuthToken>" + Settings.LoggedInUser.Token + "</eBayAuthToken>";
			cmd += "</RequesterCredentials>";
			cmd += "<ItemID>" + r.ID + "</ItemID>";
			cmd += "</GetItemRequest>";

			XmlDocument doc = PerformEbayRequest(cmd, "GetItem");
			XmlNode resp = doc["GetItemResponse"];
			if (resp["Errors"] != null)
			{
				//An error occured.
				string ErrorCode = resp["Errors"]["ErrorCode"].InnerText;
				string ShortMessage = resp["Errors"]["ShortMessage"].InnerText;
				string LongMessage = resp["Errors"]["LongMessage"].InnerText;

				throw new eBayException( ErrorCode + " : " + ShortMessage + " - " + LongMessage);
			}
			
			XmlNode Item = resp["Item"];

			XmlNode selling = Item["SellingStatus"];
			try
			{
				r.Price = System.Convert.ToDouble(selling["CurrentPrice"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
				r.Currency = selling["CurrentPrice"].GetAttribute("currencyID");
			}
			catch {}
			try
			{
				r.MinimumToBid = System.Convert.ToDouble(selling["MinimumToBid"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch{}

			try
			{
				r.Quantity = System.Convert.ToInt32(Item["Quantity"].InnerText);
			}
			catch{}

		}

		/// <summary>
		/// Registers a return-URL entry under a freshly generated GUID name, using username and
		/// password credentials. It returns nothing; the generated name and the raw response are
		/// only written to the console.
		/// </summary>
		public static void SetRuName(string uname, string pwd)
		{
			string ru = Guid.NewGuid().ToString();
			string cmd = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
			cmd += "<SetReturnURLRequest xmlns=\"urn:ebay:apis:eBLBaseComponents\"> ";

			cmd += "  <RequesterCredentials> ";
			cmd += "    <Username>" + uname + "</Username> ";
			cmd += "    <Password>" + pwd + "</Password> ";
			cmd += "  </RequesterCredentials> ";

			cmd += "  <AuthenticationEntry> ";
			cmd += "    <AcceptURL>https://checkout.example/form/client/success.htm</AcceptURL> ";
			cmd += "    <RejectURL>https://checkout.example/form/client/unsuccess.htm</RejectURL> ";
			cmd += "    <RuName>" + ru + "</RuName> ";
			cmd += "    <PrivacyPolicyURL>http://www.bidtools.example/eula.htm</PrivacyPolicyURL> ";
			cmd += "    <TokenReturnMethod>FetchToken</TokenReturnMethod> ";
			cmd += "  </AuthenticationEntry> ";
			cmd += "  <Action>Add</Action> ";

			cmd += "</SetReturnURLRequest> ";

			XmlDocument doc = PerformEbayRequest(cmd, "SetReturnURL");
			Console.WriteLine(ru);
			Console.WriteLine(doc.OuterXml);
		}

		/// <summary>
		/// Returns the first Category's Keywords text split on ';', so "ipod;laptop" gives two
		/// entries and an empty text gives one empty string. Like SearchListings, it also refreshes
		/// the server clock offset from the response Timestamp.
		/// </summary>
		public static string[] GetTopKeywords(int numToRetrieve)
		{
			string cmd = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
			cmd += "<GetPopularKeywordsRequest xmlns=\"urn:ebay:apis:eBLBaseComponents\">";
			cmd += "<RequesterCredentials>";
			cmd += "  <eBayAuthToken>" + Settings.LoggedInUser.Token + "</eBayAuthToken>";
			cmd += "</RequesterCredentials>";
			cmd += "<MaxKeywordsRetrieved>" + numToRetrieve + "</MaxKeywordsRetrieved>";
			cmd += "</GetPopularKeywordsRequest>";

			XmlDocument doc = PerformEbayRequest(cmd, "GetPopularKeywords");
			XmlNode resp = doc["GetPopularKeywordsResponse"];

			//Calculate the offset to ebays time due to bad computer clocks
			DateTime time;
			try
			{
				time = DateTime.Parse(resp["Timestamp"].InnerText);
				Settings.EBayTimeOffset = time - DateTime.UtcNow;

			}
			catch {}

			if (resp["Errors"] != null)
			{
				//An error occured.
				string ErrorCode = resp["Errors"]["ErrorCode"].InnerText;
				string ShortMessage = resp["Errors"]["ShortMessage"].InnerText;
				string LongMessage = resp["Errors"]["LongMessage"].InnerText;

				throw new eBayException( ErrorCode + " : " + ShortMessage + " - " + LongMessage);
			}

			// Only the first Category is read. A missing CategoryArray, Category or Keywords
			// element throws NullReferenceException.
			XmlNode Keywords = resp["CategoryArray"]["Category"]["Keywords"];
			string[] words = Keywords.InnerText.Split(';');
			return words;
		}

		/// <summary>
		/// Exchanges a secret ID for an auth token for username through FetchToken. It returns null
		/// rather than throwing when HardExpirationTime or eBayAuthToken is missing or unparsable.
		/// Callers must check for null.
		/// </summary>
		public static eBayUser GetToken(string sid, string username)
		{
			string cmd = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";
			cmd += "<FetchTokenRequest xmlns=\"urn:ebay:apis:eBLBaseComponents\">";
			cmd += "<RequesterCredentials>";
			cmd += "  <Username>" + username + "</Username>";
			cmd += "</RequesterCredentials>";
			cmd += "<SecretID>" + sid + "</SecretID>";
			cmd += "</FetchTokenRequest>";

			XmlDocument doc = PerformEbayRequest(cmd, "FetchToken");
			XmlNode resp = doc["FetchTokenResponse"];
			if (resp["Errors"] != null)
			{
				//An error occured.
				string ErrorCode = resp["Errors"]["ErrorCode"].InnerText;
				string ShortMessage = resp["Errors"]["ShortMessage"].InnerText;
				string LongMessage = resp["Errors"]["LongMessage"].InnerText;

				throw new eBayException( ErrorCode + " : " + ShortMessage + " - " + LongMessage);
			}
			
			eBayUser r = null;
			try
			{
				r = new eBayUser(username, DateTime.Parse(resp["HardExpirationTime"].InnerText), resp["eBayAuthToken"].InnerText);
			}
			catch {}

			return r;

		}

		/// <summary>
		/// Passes the document's InnerXml to the string overload, so both overloads share one
		/// transport path.
		/// </summary>
		private static XmlDocument PerformEbayRequest(XmlDocument RequestXmlDoc, string CallName)
		{
			return PerformEbayRequest(RequestXmlDoc.InnerXml, CallName);
		}

		/// <summary>
		/// Posts xml to Settings.ServerURL with the developer, application, certificate,
		/// compatibility, call-name and site headers, then parses the whole reply as one
		/// XmlDocument. Network, timeout, HTTP-status and XML load errors reach the caller after
		/// the request is aborted.
		/// </summary>
		public static XmlDocument PerformEbayRequest(string xml, string CallName)
		{
            //Convert to UTF-8 Byte String and Set Request Parameters
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			// The buffer is sized in UTF-8 bytes, not characters, so "é" takes two bytes and
			// ContentLength below matches exactly what is written.
			int length = encoding.GetByteCount(xml);
			byte[] RequestBytes = new byte[length];
			System.Text.Encoding.UTF8.GetBytes(xml, 0, xml.Length, RequestBytes, 0);

			//Build Request Header
			HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(Settings.ServerURL);
			httpReq.Method = "POST";
			httpReq.ContentType = "text/xml";
			httpReq.ContentLength = RequestBytes.Length;
			httpReq.Headers.Add("X-EBAY-API-DEV-NAME: " + Settings.DeveloperID);
			httpReq.Headers.Add("X-EBAY-API-APP-NAME: " + Settings.ApplicationID);
			httpReq.Headers.Add("X-EBAY-API-CERT-NAME: " + Settings.CertificateID);
			httpReq.Headers.Add("X-EBAY-API-COMPATIBILITY-LEVEL: " + Settings.CompatabilityLevel);
			httpReq.Headers.Add("X-EBAY-API-CALL-NAME: " + CallName);
			// With no current site selected, site ID 0 is sent.
			if (Settings.CurrentSite == null)
			{
				httpReq.Headers.Add("X-EBAY-API-SITEID: 0");
			}
			else
			{
				httpReq.Headers.Add("X-EBAY-API-SITEID: " + Settings.CurrentSite.SiteID.ToString());
			}
			// HttpWebRequest.Timeout is in milliseconds and applies to both GetRequestStream and
			// GetResponse.
			httpReq.Timeout = Settings.RequestTimeout;
			
			try
			{
				//Obtain the request/response streams
				Stream RequestStream = httpReq.GetRequestStream();
				WebResponse WebResp;
				//Write Request - Get Response!
				RequestStream.Write(RequestBytes,0,RequestBytes.Length);
				RequestStream.Close();
				// GetResponse throws a WebException on an HTTP error status, so such a reply
				// reaches the catch block rather than LoadXml.
				WebResp = httpReq.GetResponse();
			
				//Stream to read reply
				RequestStream = WebResp.GetResponseStream();
				// StreamReader defaults to UTF-8 and honours a byte-order mark if one is present.
				StreamReader sr = new StreamReader(RequestStream);
						
				//Convert to an XMLDocument
				XmlDocument resp = new XmlDocument();
				resp.LoadXml(sr.ReadToEnd());
				sr.Close();
				RequestStream.Close();

				return resp;
			}
			catch
			{
				// Under Mono a request whose thread is aborted, such as a cancelled search, keeps
				// its connection until the request itself is aborted, and the abort arrives wrapped
				// in a WebException; it is raised again so that callers ignore it as they ignore
				// ThreadAbortException.
				httpReq.Abort();
				if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
					System.Threading.Thread.CurrentThread.Abort();
				throw;
			}
		}

	}
	
	/// <summary>
	/// Holds a token, its expiry and a user name. ToString returns the raw token, so concatenating
	/// or formatting this object outputs the token itself.
	/// </summary>
	public class eBayAuthToken
	{
		private string token;
		private DateTime expires;
		private string username;
			
		public eBayAuthToken(string AuthToken, DateTime TokenExpires, string eBayUsername)
		{
			token = AuthToken;
			expires = TokenExpires;
			username = eBayUsername;
		}

		public string Token
		{
			get {return token;}
			set {token = value;}
		}

		public string Username
		{
			get {return username;}
			set {username = value;}
		}

		public DateTime Expires
		{
			get {return expires;}
			set {expires = value;}
		}

		public override string ToString()
		{
			return token;
		}
	}

	/// <summary>
	/// Result of PlaceOffer. Until set, price and minimum are 0, currency and high bidder are
	/// empty, and ReserveMet is true, so a response without ReserveMet reads as met.
	/// </summary>
	public class eBayBidResponse
	{
		private double price = 0;
		private string currency = "";
		private string highBidder = "";
		private bool reserveMet = true;
		private double minimumToBid = 0;
		
		public eBayBidResponse()
		{
		}

		public double Price
		{
			get {return price;}
			set {price = value;}
		}

		public string Currency
		{
			get {return currency;}
			set {currency = value;}
		}

		/// <summary>
		/// USD, GBP and EUR get a leading symbol; any other code is appended after a space. Format
		/// "N" uses the current culture with two decimals. Under en-US, 1234.5 USD gives
		/// "$1,234.50" and 1234.5 JPY gives "1,234.50 JPY". An empty currency leaves a trailing
		/// space.
		/// </summary>
		public string PriceString
		{
			get
			{
				if (Currency == "USD")
				{
					return "$" + Price.ToString("N");
				}
				else if (Currency == "GBP")
				{
					return "£" + Price.ToString("N");
				}
				else if (Currency == "EUR")
				{
					return "€" + Price.ToString("N");
				}
				else
				{
					return Price.ToString("N") + " " + currency;
				}
			}
		}

		/// <summary>
		/// Same symbol and format rules as PriceString, applied to MinimumToBid.
		/// </summary>
		public string MinimumToBidString
		{
			get
			{
				if (Currency == "USD")
				{
					return "$" + MinimumToBid.ToString("N");
				}
				else if (Currency == "GBP")
				{
					return "£" + MinimumToBid.ToString("N");
				}
				else if (Currency == "EUR")
				{
					return "€" + MinimumToBid.ToString("N");
				}
				else
				{
					return MinimumToBid.ToString("N") + " " + currency;
				}
			}
		}

		public double MinimumToBid
		{
			get {return minimumToBid;}
			set {minimumToBid = value;}
		}

		public bool ReserveMet
		{
			get {return reserveMet;}
			set {reserveMet = value;}
		}

		public string HighBidder
		{
			get {return highBidder;}
			set {highBidder = value;}
		}
	}

	/// <summary>
	/// Raised for errors reported in an API response, with the message "code : short - long", and
	/// for duplicate offers.
	/// </summary>
	public class eBayException : Exception
	{
		public eBayException(string message) : base(message)
		{
		}

		public eBayException()
		{
		}
	}
}

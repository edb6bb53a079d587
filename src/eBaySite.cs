/*
 * Describes one eBay site: its numeric ID, its display name, URL templates and an AID value.
 * ToString and CompareTo both use the name, so lists and sorts show and order sites by name.
 */
using System;

namespace eBayDesktopAuction
{
	/// <summary>
	/// Summary description for eBaySite.
	/// </summary>
	public class eBaySite : IComparable
	{
		private string name = "";
		private int id = 0;
		private string myeBayUrl = "";
		private string sellUrl = "";
		private string buyUrl = "";
		/// <summary>
		/// Used as a format string with the item ID in {0} by eBaySearchResult.URL.
		/// </summary>
		private string viewItemUrl = "";
		private string aid = "";

		public eBaySite(int eBaySiteID, string eBaySiteName)
		{
			id = eBaySiteID;
			name = eBaySiteName;
		}

		// public properties to access all set data

		public int SiteID{get{return id;}set{id=value;}}
		public string MyEBayURL{get{return myeBayUrl;}set{myeBayUrl=value;}}
		public string SellURL{get{return sellUrl;}set{sellUrl=value;}}
		public string ViewItemURL{get{return viewItemUrl;}set{viewItemUrl=value;}}
		public string BuyURL{get{return buyUrl;}set{buyUrl=value;}}
		public string Name{get{return name;}set{name=value;}}
		public string AID{get{return aid;}set{aid=value;}}

		// override to string for display

		public override string ToString()
		{
			return name;
		}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			// Compares the ToString text, which is the name, with culture-aware string ordering. A
			// null obj throws.
			return this.ToString().CompareTo( obj.ToString() );
		}

		#endregion
	}
}

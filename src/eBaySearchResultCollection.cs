/*
 * Keeps one page of search results in a typed wrapper over an ArrayList. It also carries the
 * paging data for that page: the overall result count, the page number and the query text. Items
 * are cast back to eBaySearchResult on read, and foreach works through GetEnumerator.
 */
using System;
using System.Collections;

namespace eBayDesktopAuction
{
	/// <summary>
	/// Summary description for eBaySearchResultCollection.
	/// </summary>
	public class eBaySearchResultCollection
	{
		private ArrayList list = new ArrayList();
		private int totalNumberOfResults = 0;
		/// <summary>
		/// Paging starts at 1, not 0.
		/// </summary>
		private int pageNumber = 1;
		private string query = "";

		public eBaySearchResultCollection(eBaySearchResult sr)
		{
			Add(sr);
		}

		public eBaySearchResultCollection(){}

		public eBaySearchResult this[ int index ]
		{
			get
			{
				// An index out of range makes ArrayList throw ArgumentOutOfRangeException.
				return (eBaySearchResult)(list[index]);
			}
			set
			{
				list[ index ] = value;
			}
		}

		public void RemoveAt( int index )
		{
			list.RemoveAt( index );
		}

		public void Insert( int index, eBaySearchResult value )
		{
			list.Insert( index, value );
		}

		public void Remove( eBaySearchResult value )
		{
			list.Remove( value );
		}

		public bool Contains( eBaySearchResult value )
		{
			// eBaySearchResult does not override Equals, so this matches the same instance, not an
			// equal item ID.
			return list.Contains( value );
		}

		public void Clear()
		{
			list.Clear();
		}

		public int IndexOf( eBaySearchResult value )
		{
			return list.IndexOf( value );
		}

		public int Add( eBaySearchResult value )
		{
			return list.Add( value );
		}

		public int TotalNumberOfResults{get{return totalNumberOfResults;}set{totalNumberOfResults = value;}}

		public int PageNumber{get{return pageNumber;}set{pageNumber=value;}}

		public string Query{get{return query;}set{query=value;}}

		public int Count 
		{
			get
			{
				return list.Count;
			}
		}

		/// <summary>
		/// Enough for foreach even though the class does not implement IEnumerable.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}

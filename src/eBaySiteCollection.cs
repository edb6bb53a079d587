/*
 * Builds the site list from an XML resource embedded in the entry assembly and wraps it in a typed
 * ArrayList. LoadFromFile reads the root eBaySites element, turns each child into an eBaySite from
 * its named elements, and appends it. Sort then orders the sites by name.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Reflection;

namespace eBayDesktopAuction
{
	/// <summary>
	/// Summary description for eBaySiteCollection.
	/// </summary>
	public class eBaySiteCollection
	{
		private ArrayList list = new ArrayList();
		private const string fileName = "eBaySites.xml";

		public eBaySiteCollection(eBaySite s)
		{
			Add(s);
		}

		public eBaySiteCollection(){}

		public void LoadFromFile()
		{
			// Clearing first means a reload replaces the list instead of adding to it.
			Clear();

			// Looks up the embedded resource by its full manifest name. If that name is missing
			// the stream is null, and doc.Load fails.
			Stream stream = Assembly.GetEntryAssembly().GetManifestResourceStream("eBayDesktopAuction.eBaySites.xml");
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			stream.Close();
			XmlNode root = doc["eBaySites"];
			// A missing root or a root with no children leaves the collection empty, with no
			// error.
			if(root!=null && root.ChildNodes.Count>0)
			{
				XmlNodeList sites = root.ChildNodes;
				foreach(XmlNode node in sites)
				{
					// Every child must contain all seven elements. A missing one makes the indexer
					// return null and throws on InnerText, and a SiteID that is not an integer
					// throws FormatException.
					eBaySite site = new eBaySite(int.Parse(node["SiteID"].InnerText), node["SiteName"].InnerText);
					site.MyEBayURL = node["MyeBayURL"].InnerText;
					site.BuyURL = node["BuyURL"].InnerText;
					site.SellURL = node["SellURL"].InnerText;
					site.AID = node["AID"].InnerText;
					site.ViewItemURL = node["ViewItemURL"].InnerText;
					this.Add(site);
				}
			}
		}

		public eBaySite this[ int index ]
		{
			get
			{
				return (eBaySite)(list[index]);
			}
			set
			{
				list[ index ] = value;
			}
		}

		public void Sort()
		{
			// Uses eBaySite.CompareTo, which orders by name.
			list.Sort();
		}

		public void RemoveAt( int index )
		{
			list.RemoveAt( index );
		}

		public void Insert( int index, eBaySite value )
		{
			list.Insert( index, value );
		}

		public void Remove( eBaySite value )
		{
			list.Remove( value );
		}

		public bool Contains( eBaySite value )
		{
			return list.Contains( value );
		}

		public void Clear()
		{
			list.Clear();
		}

		public int IndexOf( eBaySite value )
		{
			return list.IndexOf( value );
		}

		public int Add( eBaySite value )
		{
			return list.Add( value );
		}

		public int Count 
		{
			get
			{
				return list.Count;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}

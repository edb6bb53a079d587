/*
 * Keeps a list of eBayUser objects in memory and saves it as users.xml in the application's
 * startup folder. LoadFromFile clears the list and rebuilds it from the children of the Users
 * element. SaveToFile writes the same Username, Token and TokenExpires layout back, so the two
 * methods read and write one format.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace eBayDesktopAuction {
	public class eBayUserCollection {
		private const string fileName = "users.xml";
		private ArrayList list = new ArrayList();

		public eBayUserCollection(eBayUser u) {
			Add(u);
		}
		public eBayUserCollection() {}

		public void LoadFromFile() {
			Clear();
			// If the file is missing, the collection stays empty instead of throwing.
			if (File.Exists(Application.StartupPath+"\\"+fileName)) {
				XmlDocument doc = new XmlDocument();
				doc.Load(Application.StartupPath+"\\"+fileName);
				XmlNode node = doc["Users"];
				if (node!=null && node.ChildNodes.Count>0) {
					XmlNodeList list = node.ChildNodes;
					foreach(XmlNode c in list) {
						eBayUser nu = new eBayUser();
						nu.Username = c["Username"].InnerText;
						nu.TokenEncrypted = c["Token"].InnerText;
						// Dates are saved with DateTime's default culture-dependent string form
						// and parsed back here, so both sides depend on the current culture.
						nu.TokenExpires = DateTime.Parse(c["TokenExpires"].InnerText);
						Add(nu);
					}
				}
			}
		}

		public void SaveToFile() {
			StreamWriter sw = new StreamWriter(Application.StartupPath+"\\"+fileName);
			sw.WriteLine("<Users>");
			// foreach over this works through the public GetEnumerator method.
			foreach(eBayUser u in this) {
				sw.WriteLine("<User>");
				sw.WriteLine("<Username>{0}</Username>", u.Username);
				sw.WriteLine("<Token>{0}</Token>", u.TokenEncrypted);
				sw.WriteLine("<TokenExpires>{0}</TokenExpires>", u.TokenExpires);
				sw.WriteLine("</User>");
			}
			sw.WriteLine("</Users>");
			sw.Close();
		}

		public eBayUser this[int index] {
			get {
				return list[index] as eBayUser;
			}
			set {
				list[index] = value;
			}
		}

		// Find user
		public eBayUser FindUser(string username) {
			// Usernames are compared exactly and case-sensitively; the first match is returned, or
			// null if none matches.
			foreach(eBayUser u in this) {
				if (u.Username==username)
					return u;
			}
			return null;
		}

		#region AUTO COLLECTION CODE
		public void Sort() {list.Sort();}

		public void RemoveAt(int index) {list.RemoveAt(index);}
		public void Insert(int index, eBayUser value) {list.Insert(index, value);}
		public void Remove(eBayUser value) {list.Remove(value);}
		public bool Contains(eBayUser value) {return list.Contains(value);}
		public void Clear() {list.Clear();}
		public int IndexOf(eBayUser value) {return list.IndexOf(value);}
		public int Add(eBayUser value) {return list.Add(value);}
		public int Count {get {return list.Count;}}
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
		#endregion
	}
}

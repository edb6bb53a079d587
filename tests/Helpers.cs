using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AuctionStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eBayDesktopAuction.Tests
{
	/// <summary>
	/// Starts the stand-in server in this process on a free port, once for all tests, and points
	/// the program's settings at it as the main window does from App.config.
	/// </summary>
	public static class Helpers
	{
		public static readonly StandInServer Server;
		public static readonly StringWriter ServerLog = new StringWriter();
		public static readonly int Port;

		static Helpers()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			Server = new StandInServer(Port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "listings.txt"));
			Server.Log = TextWriter.Synchronized(ServerLog);
			Server.Start();
			Settings.ServerURL = Server.BaseUrl + "ws/api.dll";
			UseSite(0, "http://cgi.ebay.com/ws/eBayISAPI.dll?ViewItem&item={0}");
		}

		/// <summary>
		/// Points the program at a listener of the test's own that answers nothing, until
		/// UseStandIn.
		/// </summary>
		public static TcpListener UseSilentServer()
		{
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			Settings.ServerURL = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/ws/api.dll";
			return silent;
		}

		public static void UseStandIn(TcpListener silent)
		{
			Settings.ServerURL = Server.BaseUrl + "ws/api.dll";
			silent.Stop();
		}

		public static eBaySite UseSite(int id, string viewItemUrl)
		{
			eBaySite site = new eBaySite(id, "Site " + id);
			site.ViewItemURL = viewItemUrl;
			Settings.CurrentSite = site;
			return site;
		}

		/// <summary>
		/// Signs a new user in through FetchToken, as the login control does.
		/// </summary>
		public static eBayUser LogIn(string name)
		{
			Settings.LoggedInUser = eBay.GetToken(Guid.NewGuid().ToString(), name + Guid.NewGuid().ToString("N").Substring(0, 6));
			return Settings.LoggedInUser;
		}

		/// <summary>
		/// The listing as a search for the query finds it.
		/// </summary>
		public static eBaySearchResult Item(string query, string itemID)
		{
			foreach (eBaySearchResult r in eBay.SearchListings(query, Settings.MaxResults, 1))
			{
				if (r.ID == itemID)
					return r;
			}
			throw new InvalidOperationException(itemID + " not found");
		}

		/// <summary>
		/// A shown form holding the control, so its handle, Load event and timers run.
		/// </summary>
		public static Form Show(Control control)
		{
			Form form = new Form();
			form.ClientSize = new System.Drawing.Size(340, 400);
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			form.Show();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// Runs the message loop until the condition holds; false if it never does in time.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 15000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Answers each message box the program shows while this is in use with OK, and keeps its
		/// text.
		/// </summary>
		public class MessageBoxes : IDisposable
		{
			public readonly ArrayList Texts = new ArrayList();
			private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

			public MessageBoxes()
			{
				timer.Interval = 100;
				timer.Tick += delegate
				{
					foreach (Form f in new ArrayList(Application.OpenForms))
					{
						if (f.GetType().Name == "MessageBoxForm")
						{
							Texts.Add(f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
							f.Close();
						}
					}
				};
				timer.Start();
			}

			public string All
			{
				get { return string.Join("\n--\n", (string[])Texts.ToArray(typeof(string))); }
			}

			public void Dispose()
			{
				timer.Dispose();
			}
		}
	}
}

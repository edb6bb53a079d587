// A stand-in for the auction site's servers: starts the StandInServer on this machine.
using System;
using System.IO;
using System.Threading;

namespace AuctionStandIn
{
	public class Program
	{
		/// <summary>
		/// Arguments: the port (8642 by default, where the program's App.config points) and the
		/// newest version the update service names (1.1.0.0 by default).
		/// </summary>
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
			StandInServer server = new StandInServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "listings.txt"));
			if (args.Length > 1)
				server.NewestVersion = args[1];
			server.Start();
			Console.WriteLine("Auction site stand-in listening on " + server.BaseUrl);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}

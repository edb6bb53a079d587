/*
 * Tests the login control against the server that Helpers starts in this process. LogInAs types a
 * username, clicks Login and waits up to three seconds for either LoginSuccessful or a message
 * box, then reports whether the event came. Tests that save users write users.xml beside the
 * program and delete it in finally, so later tests start with no remembered users. Several tests
 * clear Settings.LoggedInUser first, so the assertions see only what the control set.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace eBayDesktopAuction.Tests
{
	public class LoginTests
	{
		/// <summary>
		/// The file SaveToFile writes, beside the program's executable, read back and deleted by
		/// the tests below.
		/// </summary>
		private static string UsersFile
		{
			get { return Path.Combine(Application.StartupPath, "users.xml"); }
		}

		private static bool LogInAs(eBayLoginControl login, string name, Helpers.MessageBoxes boxes)
		{
			bool loggedIn = false;
			login.LoginSuccessful += delegate { loggedIn = true; };
			Helpers.Find<ComboBox>(login, "cboUsername").Text = name;
			Helpers.Find<Button>(login, "btnLogin").PerformClick();
			// A refusal shows a box instead of raising LoginSuccessful, so a box ends the wait
			// early. WaitFor's result is ignored, so a timeout just returns false.
			Helpers.WaitFor(() => loggedIn || boxes.Texts.Count > 0, 3000);
			return loggedIn;
		}

		[Fact]
		public void RememberedUserLogsStraightInWithTheSavedToken()
		{
			eBayUser fetched = Helpers.LogIn("saved");
			string token = fetched.Token;
			eBayUserCollection users = new eBayUserCollection();
			users.Add(fetched);
			users.SaveToFile();
			Settings.LoggedInUser = null;
			try
			{
				// The saved file must not contain the token as plain text, yet the login below
				// must recover exactly that token.
				Assert.DoesNotContain(token, File.ReadAllText(UsersFile));

				eBayLoginControl login = new eBayLoginControl();
				Form form = Helpers.Show(login);
				using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
				{
					Assert.True(LogInAs(login, fetched.Username, boxes), boxes.All);
				}
				Assert.Equal(token, Settings.LoggedInUser.Token);
				// A call using the recovered token succeeds, and a new user has no active bids.
				Assert.Equal(0, eBay.ActiveBidItems().Count);
				form.Close();
			}
			finally
			{
				File.Delete(UsersFile);
			}
		}

		[Fact]
		public void TokenWithinTwoDaysOfExpiryAsksForANewSignIn()
		{
			eBayUserCollection users = new eBayUserCollection();
			// An expiry 36 hours away is inside the two-day window, so the control must report the
			// token as expired and leave no one signed in.
			users.Add(new eBayUser("expiring", DateTime.Now.AddHours(36), "old-token"));
			users.SaveToFile();
			try
			{
				Settings.LoggedInUser = null;
				eBayLoginControl login = new eBayLoginControl();
				Form form = Helpers.Show(login);
				using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
				{
					Assert.False(LogInAs(login, "expiring", boxes));
					Assert.Contains("has now expired", (string)boxes.Texts[0]);
				}
				Assert.Null(Settings.LoggedInUser);
				form.Close();
			}
			finally
			{
				File.Delete(UsersFile);
			}
		}

		[Fact]
		public void EmptyUsernameIsRefused()
		{
			eBayLoginControl login = new eBayLoginControl();
			Form form = Helpers.Show(login);
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				// A name made only of spaces counts as empty.
				Assert.False(LogInAs(login, "  ", boxes));
				Assert.Equal("You must enter a username.", boxes.All);
			}
			form.Close();
		}

		/// <summary>
		/// After the sign-in page (which this machine cannot open, so the test shows the waiting
		/// step itself), Continue polls FetchToken until the token comes.
		/// </summary>
		[Fact]
		public void ContinueAfterSignInFetchesTheToken()
		{
			Settings.LoggedInUser = null;
			eBayLoginControl login = new eBayLoginControl();
			bool loggedIn = false;
			login.LoginSuccessful += delegate { loggedIn = true; };
			Form form = Helpers.Show(login);
			Helpers.Find<ComboBox>(login, "cboUsername").Text = "newcomer";
			// Showing the waiting panel by hand puts the control in the state it reaches after the
			// sign-in page, which is where Continue is offered.
			Helpers.Find<Panel>(login, "panelWaiting").Visible = true;
			using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
			{
				Helpers.Find<Button>(login, "btnContinue").PerformClick();
				// Twenty seconds leaves room for several polls before the token arrives.
				Assert.True(Helpers.WaitFor(() => loggedIn, 20000));
				Assert.StartsWith("Login successful.", boxes.All);
			}
			Assert.Equal("newcomer", Settings.LoggedInUser.Username);
			Assert.Equal(0, eBay.ActiveBidItems().Count);
			form.Close();
		}

		[Fact]
		public void EachRoundHasThreeTriesAndNoFailureFollowsASuccess()
		{
			Settings.LoggedInUser = null;
			eBayLoginControl login = new eBayLoginControl();
			bool loggedIn = false;
			login.LoginSuccessful += delegate { loggedIn = true; };
			Form form = Helpers.Show(login);
			Helpers.Find<ComboBox>(login, "cboUsername").Text = "retrying";
			// Each fetch connects to this listener and is counted there. Its socket is closed at
			// once, so that fetch fails.
			System.Net.Sockets.TcpListener closing = Helpers.UseSilentServer();
			try
			{
				using (Helpers.MessageBoxes boxes = new Helpers.MessageBoxes())
				{
					// Two fetches fail and the round is cancelled; in the next round two fail
					// again and the third brings the token.
					for (int i = 0; i < 4; i++)
					{
						// When i is 0 or 2, a round starts over through Cancel then Continue. When
						// i is 1 or 3, the loop only accepts the next fetch of the same round,
						// giving two failures per round.
						if (i % 2 == 0)
						{
							Helpers.Find<Button>(login, "btnCancel").PerformClick();
							Helpers.Find<Panel>(login, "panelWaiting").Visible = true;
							Helpers.Find<Button>(login, "btnContinue").PerformClick();
						}
						Assert.True(Helpers.WaitFor(() => closing.Pending(), 10000), "fetch " + (i + 1) + " never came; " + boxes.All);
						closing.AcceptSocket().Close();
					}
					// The URL points back at the working server before the second round's third
					// try, which must bring the token.
					Settings.ServerURL = Helpers.Server.BaseUrl + "ws/api.dll";
					Assert.True(Helpers.WaitFor(() => loggedIn, 10000), boxes.All);
					// A late failure box gets two seconds to appear. Assert.Single then proves
					// that only the success box was shown.
					Helpers.WaitFor(() => boxes.Texts.Count > 1, 2000);
					Assert.StartsWith("Login successful.", (string)Assert.Single(boxes.Texts));
				}
			}
			finally
			{
				Helpers.UseStandIn(closing);
			}
			form.Close();
		}
	}
}

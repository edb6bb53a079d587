namespace eBayDesktopAuction
{
	using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using Microsoft.Win32;
    using System.Windows.Forms;
	
    public class Settings
	{
        private static string version;
        private static string pid;
        private static string appID;
        private static string certID;
        private static string devID;
        private static string runame;
        private static string serverUrl;
        private static string signInUrl;
        /// <summary>
        /// Checked against the time left before an auction ends, nearest first, so the first
        /// interval the time left is under is the one to remind of; each value is paired with an
        /// item in BiddingRemindersDisplayed so a reminder is shown once.
        /// </summary>
        private static int[] biddingReminderIntervals = new int[] { 5, 10, 30, 60 }; // In minutes
        /// <summary>
        /// Only the reference is read-only; callers add and remove entries through the getter, and
        /// ArrayList is not thread-safe.
        /// </summary>
        private static ArrayList biddingRemindersDisplayed = new ArrayList();
        private static eBayUser loggedInUser;
        private static eBaySite currentSite;
        private static eBaySiteCollection allSites;
        /// <summary>
        /// Fixed API version sent with requests; there is no setter, so changing it means changing
        /// this value.
        /// </summary>
        private static int compatabilityLevel = 373;
        /// <summary>
        /// In milliseconds, so 20000 is 20 seconds.
        /// </summary>
        private static int requestTimeout = 20000;
        private static int maxResults = 50;
        private static int maxSearchesToRemember = 100;
        private static Image noPictureImage;
        private static TimeSpan eBayTimeOffset;
        private static SysTray sysTray;
        private static RegistryKey rk;

        /// <summary>
        /// Standard main window SysTray for things like Outbid notifications.
        /// </summary>
        public static SysTray MainSystemTray
        {
            get
            {
                return sysTray;
            }
            set
            {
                sysTray = value;
            }
        }
        /// <summary>
        /// An array of the intervals of time before the end of the auction that we should notify the
        /// user that there is only X minutes left to bid on the item, shortest first.
        /// </summary>
        public static int[] BiddingReminderIntervals 
        { 
            get 
            {
                return biddingReminderIntervals;
            } 
        }
        /// <summary>
        /// A collection of bidding reminders that have been displayed to the user already.
        /// This needs to tracked so that we display the reminder only once for a specific interval.
        /// </summary>
        public static ArrayList BiddingRemindersDisplayed
        {
            get
            {
                return biddingRemindersDisplayed;
            }
        }
        /// <summary>
        /// The current version of the application.
        /// </summary>
        public static string Version
		{
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
		}
        /// <summary>
        /// The Profile ID for the eBay Developers Program.
        /// </summary>
        public static string PID
		{
			get
			{
                return pid;
			}
			set
			{
				pid = value;
			}
		}
        /// <summary>
        /// The eBay Developer application ID.
        /// </summary>
        public static string ApplicationID
		{
			get
			{
				return appID;
			}
			set
			{
				appID = value;
			}
		}
        /// <summary>
        /// The eBay Developer certificate ID.
        /// </summary>
        public static string CertificateID
		{
			get
			{
				return certID;
			}
			set
			{
				certID = value;
			}
		}
        /// <summary>
        /// The compatability level is which version of eBay's API you want
        /// to use.  Different versions of the API may add extra elements to
        /// the XML responses.
        /// </summary>
        public static int CompatabilityLevel
        {
            get
            {
                return compatabilityLevel;
            }
        }
        /// <summary>
        /// The eBay Developer ID.
        /// </summary>
        public static string DeveloperID
        {
            get
            {
                return devID;
            }
            set
            {
                devID = value;
            }
        }
        /// <summary>
        /// The OffSet of eBay time from local time.
        /// </summary>
        public static TimeSpan EBayTimeOffset
        {
            get
            {
                return eBayTimeOffset;
            }
            set
            {
                eBayTimeOffset = value;
            }
        }
        /// <summary>
        /// Encyrption key to use by the application.
        /// </summary>
        public static string EncryptionKey
        {
            get
            {
                // The registry key is opened once and held open for the rest of the process.
                if (null == rk)
                {
                    // Get the registry key for the software
                    rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\eBayDesktopAuction");
                }

                // On the first read a new GUID becomes the key; later reads return the stored
                // value, so the key stays the same across runs on this machine.
                if (rk.GetValue("EncryptionKey") == null)
                {
                    // first time running, create an encryption key
                    string guid = Guid.NewGuid().ToString();
                    // save it to the registry
                    rk.SetValue("EncryptionKey", guid);
                    return guid;
                }
                else
                {
                    return rk.GetValue("EncryptionKey").ToString();
                }
            }
        }
        /// <summary>
        /// The person designated as the logged in user.
        /// </summary>
        public static eBayUser LoggedInUser
		{
			get
			{
                return loggedInUser;
			}
			set
			{
				loggedInUser = value;
			}
		}
        /// <summary>
        /// The maximum number of results to retrieve from a search.
        /// </summary>
        public static int MaxResults
        {
            get
            {
                return maxResults;
            }
            set
            {
                maxResults = value;
            }
        }
        /// <summary>
        /// The maximum number of queries the app remebers at a time.
        /// </summary>
        public static int MaxSearchesToRemember
        {
            get
            {
                return maxSearchesToRemember;
            }
            set
            {
                maxSearchesToRemember = value;
            }
        }
        /// <summary>
        /// The generic non-gallery picture to display.
        /// </summary>
        public static System.Drawing.Image NonGalleryPictureImage
		{
			get
			{
                // The image is loaded from embedded resources on first use and the same instance
                // is shared by all callers.
                if (noPictureImage == null)
                {
                    noPictureImage = Utils.GetEmbeddedImage("camera.gif");
                }
                return noPictureImage;
			}
		}
        /// <summary>
        /// The request timeout for the web service communication.
        /// </summary>
        public static int RequestTimeout
        {
            get
            {
                return requestTimeout;
            }
            set
            {
                requestTimeout = value;
            }
        }
        /// <summary>
        /// The eBay RUName.
        /// </summary>
        public static string Runame
        {
            get
            {
                return runame;
            }
            set
            {
                runame = value;
            }
        }
        /// <summary>
        /// The server URL to use for the eBay web service.
        /// </summary>
        public static string ServerURL
		{
			get
			{
				return serverUrl;
			}
			set
			{
				serverUrl = value;
			}
		}
        public static string SignInURL
        {
            get
            {
                return signInUrl;
            }
            set
            {
                signInUrl = value;
            }
        }
        /// <summary>
        /// The currentSite, the one we display in messages separated from other sites
        /// such as the search results box.
        /// </summary>
        public static eBaySite CurrentSite
        {
            get
            {
                // The saved site is read only once; after that the cached value is returned until
                // the setter replaces it.
                if (currentSite == null)
                {
                    int siteId = -1;
                    // Try to read site setting from the file
                    try
                    {
                        // A missing file, empty first line or non-numeric text throws here and is
                        // swallowed below, leaving siteId at -1.
                        StreamReader sr = new StreamReader(Application.StartupPath + "\\site.txt");
                        // ReadLine returns null on an empty file, so Trim throws and the default
                        // site is used.
                        siteId = int.Parse(sr.ReadLine().Trim());
                        sr.Close();
                    }
                    catch { }
                    // Any failed or negative read falls back to site ID 0.
                    if (siteId < 0) siteId = 0;
                    // Get the site back from the eBaySiteCollection
                    foreach (eBaySite aSite in AllSites)
                    {
                        if (aSite.SiteID == siteId)
                        {
                            // The loop does not stop at the first match, so if IDs repeat the last
                            // matching site wins.
                            currentSite = aSite;
                        }
                    }
                }
                return currentSite;
            }
            set
            {
                currentSite = value;
            }
        }
        /// <summary>
        /// Saves the selected site to a text file.
        /// </summary>
        public static void SaveSelectedSite()
        {
            // Nothing is written until a site has been chosen or loaded, so an existing file is
            // kept as it is.
            if (currentSite != null)
            {
                // Try to save site preference
                try
                {
                    // The false argument overwrites the file, so it only ever holds one site ID on
                    // its first line.
                    StreamWriter sw = new StreamWriter(Application.StartupPath + "\\site.txt", false);
                    sw.WriteLine(currentSite.SiteID.ToString());
                    sw.Close();
                }
                catch { }
            }
        }
        /// <summary>
        /// Get the current eBay sites.  By default this will
        /// get the sites from a file.
        /// </summary>
        public static eBaySiteCollection AllSites
        {
            get
            {
                // The site list is loaded from its file only once; later reads use the cached
                // collection.
                if (allSites == null)
                {
                    allSites = new eBaySiteCollection();
                    allSites.LoadFromFile();
                }
                return allSites;
            }
        }
	}
}

/*
 * Holds a username, the token's expiry time and the token, which is stored only in encrypted form.
 * Token encrypts on set and decrypts on each get through Utils with Settings.EncryptionKey;
 * TokenEncrypted reads and writes the stored text as it is.
 */
using System;

namespace eBayDesktopAuction
{
	/// <summary>
	/// Summary description for eBayUser.
	/// </summary>
	public class eBayUser : IComparable
	{
		private string username;
		private DateTime tokenExpires;
		private string encryptedToken;

		public eBayUser()
		{
			username = "";
			// An expiry of now makes the login control treat this user as under two days from
			// expiry.
			tokenExpires = DateTime.Now;
			encryptedToken = "";
		}

		public eBayUser(string eBayUsername, DateTime UserTokenExpires, string UserToken)
		{
			username = eBayUsername;
			tokenExpires = UserTokenExpires;
			// The plain token passed in is encrypted at once; only the encoded text is kept.
			encryptedToken = Utils.TripleDESEncode(UserToken,Settings.EncryptionKey);
		}

		#region Public properties
		public string Username{get{return username;}set{username=value;}}
		public DateTime TokenExpires{get{return tokenExpires;}set{tokenExpires=value;}}
		public string Token{get{return Utils.TripleDESDecode(encryptedToken, Settings.EncryptionKey);}set{encryptedToken = Utils.TripleDESEncode(value,Settings.EncryptionKey);}}
		/// <summary>
		/// The setter stores its value unchanged, so it must already be encoded with the same key
		/// for Token to decode it.
		/// </summary>
		public string TokenEncrypted{get{return encryptedToken;}set{encryptedToken=value;}}
		#endregion

		// override to string for display

		public override string ToString()
		{
			return Username;
		}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			// Orders users by username, which is what ToString returns.
			return this.ToString().CompareTo( obj.ToString() );
		}

		#endregion
	}
}

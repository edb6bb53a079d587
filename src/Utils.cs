using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace eBayDesktopAuction
{
	/// <summary>
	/// Summary description for Utils.
	/// </summary>
	public class Utils
	{
		/// <summary>
		/// True when int.Parse would accept the text.
		/// </summary>
		public static bool IsInt(string text)
		{
			int value;
			return int.TryParse(text, out value);
		}

		/// <summary>
		/// True when double.Parse would accept the text.
		/// </summary>
		public static bool IsDouble(string text)
		{
			double value;
			return double.TryParse(text, out value);
		}

		/// <summary>
		/// An image embedded in the program under its file name, such as "camera.gif".
		/// </summary>
		public static Image GetEmbeddedImage(string name)
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("eBayDesktopAuction." + name);
			return new Bitmap(stream);
		}

		/// <summary>
		/// A copy of the picture scaled to width x height, stored as a JPEG of the given quality
		/// (0 to 100).
		/// </summary>
		public static Image CreateThumbnail(Image picture, int width, int height, int quality)
		{
			Bitmap scaled = new Bitmap(width, height);
			Graphics g = Graphics.FromImage(scaled);
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.DrawImage(picture, 0, 0, width, height);
			g.Dispose();

			ImageCodecInfo jpeg = null;
			foreach(ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
			{
				if(codec.MimeType == "image/jpeg")
					jpeg = codec;
			}
			EncoderParameters parameters = new EncoderParameters(1);
			parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
			MemoryStream stream = new MemoryStream();
			scaled.Save(stream, jpeg, parameters);
			scaled.Dispose();
			return new Bitmap(stream);
		}

		/// <summary>
		/// Encrypts the text with TripleDES under a key derived from the given key text, and
		/// returns it as Base64.
		/// </summary>
		public static string TripleDESEncode(string text, string key)
		{
			byte[] plain = Encoding.UTF8.GetBytes(text);
			ICryptoTransform encryptor = CreateTripleDES(key).CreateEncryptor();
			return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
		}

		/// <summary>
		/// Reverses TripleDESEncode with the same key text.
		/// </summary>
		public static string TripleDESDecode(string text, string key)
		{
			byte[] cipher = Convert.FromBase64String(text);
			ICryptoTransform decryptor = CreateTripleDES(key).CreateDecryptor();
			return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
		}

		private static TripleDES CreateTripleDES(string key)
		{
			TripleDES des = new TripleDESCryptoServiceProvider();
			des.Key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(key));
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.PKCS7;
			return des;
		}
	}
}

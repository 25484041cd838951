using System;
using System.Security.Cryptography;
using System.Text;

namespace GAlarm
{
	/// <summary>
	/// The stored PIN is Base64 text of TripleDES in ECB mode with zero padding. The key is the MD5
	/// hash of the key text (UTF-8); an empty key text stands for the program's own.
	/// </summary>
	public static class Crypto
	{
		private const string OwnKey = "syvarel G-Alarm";

		/// <summary>
		/// The padding zeros stay on the result.
		/// </summary>
		public static string decrypt3des(string cipher, string key)
		{
			if (key.Length == 0) key = OwnKey;
			byte[] data = Convert.FromBase64String(cipher);
			using (TripleDES des = TripleDES.Create())
			using (MD5 md5 = MD5.Create())
			{
				des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
				des.Mode = CipherMode.ECB;
				des.Padding = PaddingMode.None;
				using (ICryptoTransform t = des.CreateDecryptor())
					return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
			}
		}
	}
}

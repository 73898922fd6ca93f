/*
 * Hashes a string with MD5 after encoding it in a named charset and returns 32 lowercase hex
 * characters.
 */
using System;
using System.Text;
using com.norvirex.mall.Services;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.KdApiSearchMD5))]

namespace com.norvirex.mall.Droid.Services
{
	public class KdApiSearchMD5 : iKdApiSearchMD5
	{
		public string KdApiMD5(string str, string charset)
		{
			// An unknown charset name throws here, before the try.
			Byte[] stro = Encoding.GetEncoding(charset).GetBytes(str);
			try
			{
				System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
				byte[] result = md5.ComputeHash(stro);
				string ret = "";
				foreach (Byte res in result)
				{
					if (res < 16)
					{
						// Bytes below 16 get a leading zero, so 0x0A becomes "0A", and ToLower
						// then turns it into "0a".
						ret += "0" + res.ToString("X");
					}
					else
					{
						ret += res.ToString("X");
					}

				}
				return ret.ToLower();
			}
			catch
			{
				throw;
			}
		}
	}
}

/*
 * Computes MD5 digests of text and returns them as hexadecimal strings for the shared
 * iCryptProvider interface. CreateMD5 reuses one static hasher and gives lowercase hex. GetMD5
 * creates its own hasher on each call and gives uppercase hex.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using com.norvirex.mall.Services;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.CryptProvider))]

namespace com.norvirex.mall.Droid.Services
{
    public class CryptProvider : iCryptProvider
    {
        private static readonly MD5 md5Hasher = MD5.Create();

        public string CreateMD5(string text)
        {
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(text));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so the 16-byte digest becomes
                // 32 characters.
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }
		
		/// <summary>
		/// 大写加密
		/// </summary>
		/// <returns>The MD5.</returns>
		/// <param name="encypStr">Encyp string.</param>
		public string GetMD5(string encypStr)
		{
			char[] chars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
			try
			{
				byte[] bytes = Encoding.Default.GetBytes(encypStr);
				System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
				md5.ComputeHash(bytes);
				byte[] result = md5.Hash;
				int length = result.Length;
				char[] v = new char[length * 2];

				int k = 0;
				for (int i = 0; i < length; i++)
				{
					byte t = result[i];
					// The high nibble and then the low nibble index the table, so byte 0xAB gives
					// chars[10] and chars[11], that is "AB".
					v[k++] = chars[(t >> 4) & 0x0f];
					v[k++] = chars[t & 0x0f];
				}
				return new string(v);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.StackTrace);
				// Any exception, such as a null input, is written to the error stream and returned
				// as null instead of thrown.
				return null;
			}
		}
    }
}

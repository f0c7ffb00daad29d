/*
 * Builds a request signature. Non-empty parameters are sorted by key with the default string
 * comparer and joined as key=value pairs with "&", then "&key=" and the secret are added. The
 * UTF-8 bytes of that text are hashed with MD5 into 32 uppercase hex characters.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 参数签名：按键升序拼接非空参数，追加密钥后计算MD5（大写十六进制）
    /// </summary>
    public class SignUtil
    {
        public static string SignRequest(IDictionary<string, string> parameters, string secret)
        {
            IEnumerator<KeyValuePair<string, string>> dem = (new SortedDictionary<string, string>(parameters))
                .GetEnumerator();
            StringBuilder query = new StringBuilder();
            while (dem.MoveNext())
            {
                string key = dem.Current.Key;
                string value = dem.Current.Value;
                // Pairs with an empty key or value are dropped; for example, {b=2, a=1, c=""} with
                // secret S gives "a=1&b=2&key=S".
                if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                {
                    if (query.Length != 0)
                    {
                        query.Append("&");
                    }

                    query.Append(key).Append("=").Append(value);
                }
            }

            // Appended even when no pair survives, so the text is then "&key=" followed by the
            // secret.
            query.Append("&key=").Append(secret);

            MD5 md5 = new MD5CryptoServiceProvider();
            string content = query.ToString();
            byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(content));

            StringBuilder result = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                string hex = bytes[i].ToString("X").PadLeft(2, '0');
                if (hex.Length == 1)
                    result.Append("0");

                result.Append(hex);
            }

            return result.ToString();
        }
    }
}

/*
 * App-wide constants and shared helpers: the product type and assembly name, one process-wide
 * queue of MqttMsg items, and the hashing and decryption used for settings. MD5Decrypt derives its
 * DES key and IV from the ASCII of Md5's uppercase hex output, so changing Md5's casing or text
 * encoding would change the key and stored passwords would no longer decrypt.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Model.Enums;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// 全局常量
    /// </summary>
    public class Global
    {
        /// <summary>
        /// 业务云接口签名密钥
        /// </summary>
        public const string SignKey = "YOUR_SIGN_KEY";

        /// <summary>
        /// 称重商品的单位
        /// </summary>
        public const string WeightUnit = "千克,公斤,克,斤,两,kg,g,500g";
    }

    /// <summary>
    /// 产品类型
    /// </summary>
    public class PUtil
    {
        public static PTYPE TYPE => PTYPE.CCTOOL;
    }

    /// <summary>
    /// 产品名称（升级时的软件编码）
    /// </summary>
    public class PNameUtil
    {
        public static string GetPName()
        {
            // GetExecutingAssembly is the assembly holding this class, not necessarily the started
            // exe.
            return Assembly.GetExecutingAssembly().GetName().Name;
        }
    }

    /// <summary>
    /// 待处理的 MQTT 改价消息
    /// </summary>
    public class QueueUtil
    {
        public static ConcurrentQueue<MqttMsg> mqttMsgs = new ConcurrentQueue<MqttMsg>();
    }

    /// <summary>
    /// 加密
    /// </summary>
    public class EncryptUtil
    {
        /// <summary>
        /// 设置中密码的 DES 密钥
        /// </summary>
        private const string DesKey = "JalriMex";

        /// <summary>
        /// MD5（大写十六进制）
        /// </summary>
        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                // Null text hashes as empty; the 16-byte hash always becomes 32 uppercase hex
                // characters.
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")))
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 解密设置中保存的密码（DES-CBC，十六进制密文，密钥与向量取 DesKey 的 MD5 前 8 位）
        /// </summary>
        public static string MD5Decrypt(string text)
        {
            // Two hex digits per byte, so "0A1B" gives {0x0A, 0x1B}; an odd last digit is ignored,
            // null text throws, and a non-hex pair makes Convert.ToByte throw FormatException.
            var data = new byte[text.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = System.Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            using (var des = new DESCryptoServiceProvider())
            {
                des.Key = des.IV = Encoding.ASCII.GetBytes(Md5(DesKey).Substring(0, 8));
                using (var decryptor = des.CreateDecryptor())
                {
                    // TransformFinalBlock strips the padding (PKCS7 by default) and throws
                    // CryptographicException when data and key do not match.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }
    }
}

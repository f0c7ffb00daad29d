/*
 * Runs the Python head-office stub as a child process and redirects BaseBLL.ApiUrl to it for as
 * long as the object lives. The stub keeps its state in a temp JSON file, which Store parses again
 * on every access, so assertions see the latest writes. The port and URL are fixed at
 * construction, before Start, and Dispose undoes both.
 */
using BLL;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace JalriMex.Tests.Pos.Members
{
    /// <summary>
    /// stubs/headoffice 的总部：本机空闲端口上，库从 seed（JSON，单引号代双引号）开始；BaseBLL.ApiUrl 指向它（Start 之前连不上）
    /// </summary>
    public sealed class HeadOffice : IDisposable
    {
        private readonly string store = Path.Combine(Path.GetTempPath(), "headoffice-" + Guid.NewGuid().ToString("N") + ".json");
        /// <summary>
        /// Captured by the field initialiser, before the constructor replaces the URL, so that
        /// Dispose can restore it.
        /// </summary>
        private readonly string apiUrl = BaseBLL.ApiUrl;
        private Process process;

        public HeadOffice(string seed)
        {
            File.WriteAllText(store, seed.Replace('\'', '"'));
            BaseBLL.ApiUrl = "http://127.0.0.1:" + Print.PrintStore.FreePort() + "/";
        }

        public void Start()
        {
            string port = new Uri(BaseBLL.ApiUrl).Port.ToString();
            // Shell execution is off so that stdout can be redirected and read.
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Print.PrintStore.Stub("headoffice/headoffice.py")}\" --port {port} --store \"{store}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the stub prints its first line; anything other than ready fails the
            // test.
            Assert.Equal("ready", process.StandardOutput.ReadLine());
        }

        /// <summary>
        /// 总部的库
        /// </summary>
        public JObject Store => JObject.Parse(File.ReadAllText(store));

        /// <summary>
        /// 测试自己向总部提交（如 billing/markpaid）
        /// </summary>
        public void Post(string api, string json)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // Matches the exact text, including the single space after the colon.
                Assert.Contains("\"success\": true", client.UploadString(BaseBLL.ApiUrl + api, json.Replace('\'', '"')));
            }
        }

        public void Dispose()
        {
            BaseBLL.ApiUrl = apiUrl;
            // Safe to run when Start was never called, since process is then null.
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            File.Delete(store);
        }
    }
}

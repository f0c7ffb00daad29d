/*
 * Runs stubs/cloud/cloud.py under python3 as a local HTTP server whose state is a JSON file, so
 * tests can call the real BLL code against it. The constructor writes the store, reserves a
 * loopback port, waits for the child's "ready" line, then points four ini URLs at Address and
 * clears BaseBLL's cached _Url. Tests inspect what the tool sent through Read. Dispose undoes the
 * ini values and the cache, and deletes the store.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using JalriMex.CcTool.BLL;
using JalriMex.CcTool.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalriMex.Tests.CcTool.Cloud
{
  /// <summary>
  /// Starts the cloud stand-in (stubs/cloud/cloud.py) on a free port with the given store and
  /// points the tool's settings at it; Dispose stops it and clears those settings.
  /// </summary>
  public sealed class CloudStandIn : IDisposable
  {
    private static readonly string[,] Settings = { { "PRODUCT", "URL", "" }, { "REMEMBER", "BUSIN_URL", "" }, { "ESLSETTING", "DOMAIN", "/vendor/esl" }, { "UPDATE", "URL", "/esb.axd/upgrade" } };
    public readonly string Store = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid() + ".json");
    public readonly string Address;
    private readonly Process process;

    public CloudStandIn(object store, string feedHost = null)
    {
      // The anonymous object's property names become the store's top-level keys, such as users,
      // feed or updates.
      File.WriteAllText(Store, Newtonsoft.Json.JsonConvert.SerializeObject(store));
      // Binding port 0 lets the OS choose a free port. The listener is stopped right away so the
      // python process can bind that port.
      var tcp = new TcpListener(IPAddress.Loopback, 0);
      tcp.Start();
      int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
      tcp.Stop();
      var dir = AppDomain.CurrentDomain.BaseDirectory;
      // Walks up from the test binaries' folder until a parent holds the script.
      while (!File.Exists(Path.Combine(dir, "stubs/cloud/cloud.py")))
      {
        // TrimEnd removes a trailing slash, so that GetDirectoryName moves up a level instead of
        // only dropping the slash.
        dir = Path.GetDirectoryName(dir.TrimEnd('/'));
      }
      var args = $"\"{dir}/stubs/cloud/cloud.py\" --port {port} --store \"{Store}\"" + (feedHost == null ? "" : " --feed-host " + feedHost);
      process = Process.Start(new ProcessStartInfo("python3", args) { UseShellExecute = false, RedirectStandardOutput = true });
      // Blocks until the child prints its first line, and fails the test unless that line is
      // "ready", so no request is sent before the server listens.
      Assert.Equal("ready", process.StandardOutput.ReadLine());
      Address = $"http://127.0.0.1:{port}";
      for (int i = 0; i < Settings.GetLength(0); i++)
      {
        BaseUtil.ini.SetValue(Settings[i, 0], Settings[i, 1], Address + Settings[i, 2]);
      }
      // BaseBLL keeps the address it read from the ini, so the cache must be cleared after the ini
      // changes.
      ForgetUrl();
    }

    /// <summary>BaseBLL keeps the e-label cloud's address once read.</summary>
    private static void ForgetUrl() => typeof(BaseBLL).GetField("_Url", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");

    /// <summary>
    /// Parses the file again on every call, so it shows the server's latest writes.
    /// </summary>
    public JObject Read() => JObject.Parse(File.ReadAllText(Store));

    public void Dispose()
    {
      process.Kill();
      // Waiting for exit ensures the process has stopped before the store it writes is deleted.
      process.WaitForExit();
      for (int i = 0; i < Settings.GetLength(0); i++)
      {
        BaseUtil.ini.SetValue(Settings[i, 0], Settings[i, 1], null);
      }
      ForgetUrl();
      File.Delete(Store);
    }
  }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace JalriMex.Tests.AI
{
  /// <summary>
  /// A serial line made by socat: the component opens <see cref="Port"/> (a pty), the test is the
  /// scale at the other end (socat's stdin/stdout).
  /// </summary>
  public sealed class ScaleLine : IDisposable
  {
    private readonly Process socat;

    public string Port { get; }

    public ScaleLine()
    {
      socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 STDIO")
      {
        UseShellExecute = false,
        RedirectStandardInput = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
      });
      string line;
      while ((line = socat.StandardError.ReadLine()) != null && !line.Contains("PTY is "))
      {
      }
      Port = line?.Substring(line.IndexOf("PTY is ") + 7).Trim() ?? throw new IOException("socat gave no pty");
    }

    public void Send(string frame)
    {
      var bytes = Encoding.ASCII.GetBytes(frame);
      socat.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
      socat.StandardInput.BaseStream.Flush();
    }

    /// <summary>What the component wrote to the line, waiting up to 5 s for <paramref name="count"/> bytes.</summary>
    public string Receive(int count)
    {
      var buffer = new byte[count];
      var read = 0;
      while (read < count)
      {
        var task = socat.StandardOutput.BaseStream.ReadAsync(buffer, read, count - read);
        if (!task.Wait(5000) || task.Result == 0)
        {
          break;
        }
        read += task.Result;
      }
      return Encoding.ASCII.GetString(buffer, 0, read);
    }

    public void Dispose()
    {
      try
      {
        socat.Kill();
      }
      catch (InvalidOperationException)
      {
      }
      socat.Dispose();
    }
  }
}

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JalriMex.Tests.AI
{
  /// <summary>
  /// The AI engine stand-in (stubs/ai/ai.py) on a free port, what it has learned kept in a file;
  /// plus the goods store and the picture in front of the stand-in camera.
  /// </summary>
  public sealed class AiEngine : IDisposable
  {
    /// <summary>The one camera (stubs/AForge) shows this file; FrmMain keeps its camera for the process.</summary>
    public static readonly string Camera = Path.Combine(Path.GetTempPath(), "jalrimex-ai-camera.png");

    private readonly Process engine;
    private readonly string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

    public string Host { get; }

    static AiEngine()
    {
      Environment.SetEnvironmentVariable("CAMERA_IMAGE", Camera);
    }

    public AiEngine()
    {
      engine = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ai.py")}\" 0 \"{store}\"")
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
      });
      Host = "127.0.0.1:" + engine.StandardOutput.ReadLine().Split(' ')[1];
    }

    /// <summary>Each sample the engine keeps: "name how" (add or reinforce).</summary>
    public List<string> Samples() =>
      File.Exists(store) ? JArray.Parse(File.ReadAllText(store)).Select(t => $"{t["name"]} {t["how"]}").ToList() : new List<string>();

    public void Dispose()
    {
      try
      {
        engine.Kill();
        engine.WaitForExit();
      }
      catch (InvalidOperationException)
      {
      }
      engine.Dispose();
      File.Delete(store);
    }

    /// <summary>Puts a picture of vertical colour bands (percent of the width each) before the camera.</summary>
    public static void Picture(params (Color color, int percent)[] bands)
    {
      using (var bitmap = new Bitmap(200, 150))
      using (var g = Graphics.FromImage(bitmap))
      {
        var x = 0;
        foreach (var (color, percent) in bands)
        {
          using (var brush = new SolidBrush(color))
          {
            g.FillRectangle(brush, x, 0, percent * 2, 150);
          }
          x += percent * 2;
        }
        bitmap.Save(Camera, ImageFormat.Png);
      }
    }

    /// <summary>A goods store (tb_shopsp as the point of sale keeps it) holding these names, ids 1, 2, ...</summary>
    public static string Goods(params string[] names)
    {
      var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
      Sql(file, "create table tb_shopsp (id varchar(40) not null, mc nvarchar(100) null, dj_ls decimal(28, 7) null default 0, constraint PK_TB_SHOPSP primary key (id))");
      for (var i = 0; i < names.Length; i++)
      {
        Sql(file, "insert into tb_shopsp (id, mc) values (@p0, @p1)", (i + 1).ToString(), names[i]);
      }
      return file;
    }

    /// <summary>Runs the SQL with the values as its parameters @p0, @p1, ...</summary>
    public static object Sql(string file, string sql, params object[] values)
    {
      using (var conn = new SQLiteConnection("Data Source=" + file))
      using (var cmd = conn.CreateCommand())
      {
        conn.Open();
        cmd.CommandText = sql;
        for (var i = 0; i < values.Length; i++)
        {
          cmd.Parameters.AddWithValue("@p" + i, values[i]);
        }
        return cmd.ExecuteScalar();
      }
    }
  }
}

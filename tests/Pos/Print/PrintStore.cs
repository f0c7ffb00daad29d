/*
 * Sets up a local store for printing tests and gives them two ways to see what was printed. A
 * receipt printer without a driver is simulated by a Python script on a free loopback port. The
 * script writes each job it receives as job-n.txt in a jobs folder, and Job and HasJob read those
 * files. Driver printing is checked through the PDF files that cups-pdf writes under $HOME/PDF,
 * read back with pdftotext. A test points a template row at the address RawPrinter returns, and
 * Dispose stops the script.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace JalriMex.Tests.Pos.Print
{
    /// <summary>
    /// 打印测试的本机库：用户、支付方式、门店，开启收款后打印；
    /// 无驱打印送到 stubs/rawprinter（本机随机端口），驱动打印送到 cups-pdf 的 PDF 打印机
    /// </summary>
    public abstract class PrintStore : PosStore, IDisposable
    {
        /// <summary>
        /// Script process started by RawPrinter; it stays null until then, so Dispose only stops it
        /// when a test called RawPrinter.
        /// </summary>
        private Process rawPrinter;
        /// <summary>
        /// Folder the script writes its jobs into; RawPrinter sets it, so Job and HasJob need
        /// RawPrinter to have run first.
        /// </summary>
        private string jobs;
        /// <summary>
        /// Lower bound for PDF write times in Pdf, so PDFs from earlier runs are skipped; going two
        /// seconds back also admits a file stamped just before this instance was built.
        /// </summary>
        private readonly DateTime start = DateTime.Now.AddSeconds(-2);

        protected PrintStore()
        {
            // Turns printing on; one test sets it back to "0" and expects nothing to print.
            Local("print", "1");
            // A cashier, two payment methods and a shop for the printed slips to refer to, such as
            // the shop name on the handover list.
            Sql("insert into tb_user (id, code, name) values ('user1', '1001', '收银员')");
            Sql("insert into tb_pay (id, mc, flag_type) values ('cash', '现金', 1), ('czk', '储值卡', 3)");
            Sql("insert into tb_shop (id, mc, bm) values ('shop1', '一号店', 'S01')");
        }

        public new virtual void Dispose()
        {
            if (rawPrinter != null && !rawPrinter.HasExited)
            {
                // Kills the script and waits for it to exit before the base cleanup runs.
                rawPrinter.Kill();
                rawPrinter.WaitForExit();
            }
            base.Dispose();
        }

        /// <summary>
        /// 模板的打印方式、打印机与端口
        /// </summary>
        protected static void Template(string id, string style, string printName = "", string param = "")
        {
            // Style picks the print path; these tests use 0 for no print, 1 for a driver printer
            // named in PrintName and 2 for a raw host:port held in Param.
            Sql("update ts_print_template set Style=@style, PrintName=@printName, Param=@param where id=@id", new { id, style, printName, param });
        }

        /// <summary>
        /// 本机一个无人监听的端口
        /// </summary>
        internal static int FreePort()
        {
            // Port 0 lets the system pick an unused port. Stopping the listener leaves the port
            // unbound, so tests use it both for the stub and as an address nobody answers.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// 起一台网口小票机，返回其地址 127.0.0.1:端口
        /// </summary>
        protected string RawPrinter()
        {
            int port = FreePort();
            jobs = Path.Combine(folder, "jobs");
            // Passes the port and the quoted jobs folder as arguments; stdout is redirected so the
            // handshake below can be read.
            rawPrinter = Process.Start(new ProcessStartInfo("python3", $"\"{Stub("rawprinter/rawprinter.py")}\" {port} \"{jobs}\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            // Blocks until the script prints its first line; any line other than ready fails the
            // test, so no print is sent before the port is listening.
            Assert.Equal("ready", rawPrinter.StandardOutput.ReadLine());
            return "127.0.0.1:" + port;
        }

        /// <summary>
        /// 小票机收到的第 n 张（人读到的文字）
        /// </summary>
        protected string Job(int n = 1)
        {
            string path = Path.Combine(jobs, $"job-{n}.txt");
            // Polls up to 150 times at 100 ms, about 15 seconds; if the file never appears,
            // ReadAllText throws and the test fails.
            for (int i = 0; i < 150 && !File.Exists(path); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllText(path);
        }

        protected bool HasJob(int n = 1)
        {
            // Waits half a second once and then checks, so false means nothing arrived in that
            // time; tests use it to assert that a print was not sent.
            Thread.Sleep(500);
            return File.Exists(Path.Combine(jobs, $"job-{n}.txt"));
        }

        /// <summary>
        /// cups-pdf 打出的 PDF 中含 marker 的那一份的文字
        /// </summary>
        protected string Pdf(string marker)
        {
            // Each pass lists the PDFs written since start and returns the first whose text holds
            // the marker, retrying up to 300 times at 100 ms, about 30 seconds.
            string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", "PDF");
            for (int i = 0; i < 300; i++)
            {
                if (Directory.Exists(dir))
                {
                    foreach (var file in new DirectoryInfo(dir).GetFiles("*.pdf").Where(f => f.LastWriteTime >= start))
                    {
                        string text = PdfText(file.FullName);
                        if (text.Contains(marker))
                        {
                            return text;
                        }
                    }
                }
                Thread.Sleep(100);
            }
            throw new Exception("没有含 " + marker + " 的 PDF");
        }

        private static string PdfText(string file)
        {
            // -raw keeps the text in content order and the trailing - sends it to stdout, which is
            // read to the end before WaitForExit.
            var p = Process.Start(new ProcessStartInfo("pdftotext", $"-raw \"{file}\" -") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        internal static string Stub(string name)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder to the first ancestor that holds stubs/name.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", name)))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "stubs", name);
        }
    }
}

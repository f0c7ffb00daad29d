/*
 * Reads and writes the product database and runs the settings channel. Every query opens its own
 * SQLite connection through Open, which also creates this component's two tables when absent.
 * SaveSale records sales, and GetNotSold reads them back for cleanup. GetListByName narrows
 * recognition results to products that exist and are not excluded from learning. HttpListener
 * blocks its thread serving requests, and a static lock keeps one listener at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using JalriMex.CcTool.DAL;
using Newtonsoft.Json.Linq;

namespace JalriMex.AI
{
    /// <summary>
    /// 商品：商品库（Setting.ini 的 db_path，相对路径以程序目录为准，默认为收银库 Data\pos.db）的 tb_shopsp；
    /// 销售时间记在 saleshopspai，不学习（不展示）的商品记在 notstudyshopspai。
    /// 另有通道（listen_host，默认 127.0.0.1:5100）接收宿主的消息（见 FrmMain 的类注释）
    /// </summary>
    public class SPBLL : ISPBLL
    {
        /// <summary>
        /// Year-first, fixed-width timestamps make a text comparison of rq_sale follow time order,
        /// which GetNotSold relies on.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private static readonly object locker = new object();

        /// <summary>
        /// The single active channel listener, shared by every SPBLL instance and replaced when the
        /// address changes.
        /// </summary>
        private static HttpListener listener;

        /// <summary>打开商品库（库须已存在），建好本组件的表
        /// 
        /// </summary>
        private static SQLiteConnection Open()
        {
            var path = Global.Ini.GetValue(Global.IniKey, "db_path");
            // Path.Combine returns an absolute db_path unchanged; a relative path or the empty
            // default is resolved under the program directory.
            path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.IsNullOrEmpty(path) ? Path.Combine("Data", "pos.db") : path);
            // FailIfMissing makes Open throw instead of creating an empty database; Default
            // Timeout sets a 30-second default command timeout.
            SQLiteConnection conn = new SQLiteConnection($"Data Source={path};FailIfMissing=True;Default Timeout=30");
            conn.Open();
            // Because of if not exists, running these statements on every open does no harm, and
            // the tables exist before any query.
            conn.Execute(@"create table if not exists saleshopspai (id varchar(40) not null, rq_sale varchar(40) null, constraint PK_saleshopspai primary key (id));
create table if not exists notstudyshopspai (id varchar(40) not null, constraint PK_notstudyshopspai primary key (id));");
            return conn;
        }

        private static List<T> Query<T>(string sql, Dictionary<string, object> args) where T : new()
        {
            using (SQLiteConnection conn = Open())
            {
                return conn.Query<T>(sql, args);
            }
        }

        /// <summary>不学习的商品（一页；table 为查询条件，暂无）存入缓存 NotStudyModel
        /// 
        /// </summary>
        public void GetPageByNotStudy(PageParameters pager, Hashtable table)
        {
            List<NotStudyModel> list = new List<NotStudyModel>();
            try
            {
                // PageIndex is zero-based: index 2 with size 20 skips 40 rows and returns rows 41
                // to 60, ordered by name.
                list = Query<NotStudyModel>("select s.id, s.mc from notstudyshopspai n join tb_shopsp s on s.id = n.id order by s.mc limit @size offset @start",
                    new Dictionary<string, object> { { "size", pager.PageSize }, { "start", pager.PageIndex * pager.PageSize } });
            }
            catch (Exception ex)
            {
                Log.Info("GetPageByNotStudy=>Exception=>" + ex.Message);
            }
            // On failure an empty list is cached, replacing any earlier page.
            CacheUtil.AddCache("NotStudyModel", list);
        }

        /// <summary>识别到的名称中在商品库里的商品（不含不学习商品），保持识别顺序及置信度
        /// 
        /// </summary>
        public AIResult GetListByName(AIModel model)
        {
            AIResult result = new AIResult();
            try
            {
                // Results follow the order of ctg; a name without a matching top5 entry or product
                // row is dropped.
                foreach (var name in model.ctg)
                {
                    // Each top5 entry pairs a confidence at index 0 with a name at index 1.
                    var top = model.top5.FirstOrDefault(t => t[1] == name);
                    var goods = Query<GoodsModel>("select mc from tb_shopsp s where mc = @mc and not exists (select 1 from notstudyshopspai n where n.id = s.id) limit 1",
                        new Dictionary<string, object> { { "mc", name.Split('♪').Last() } });
                    if (top != null && goods.Count > 0)
                    {
                        result.items.Add(new AIItem { name = name, sim = Convert.ToDecimal(top[0], CultureInfo.InvariantCulture) });
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception midway returns the items gathered so far.
                Log.Info("GetListByName=>Exception=>" + ex.Message);
            }
            return result;
        }

        /// <summary>记下商品的销售时间
        /// 
        /// </summary>
        public void SaveSale(string name)
        {
            try
            {
                using (SQLiteConnection conn = Open())
                using (SQLiteCommand cmd = new SQLiteCommand("insert or replace into saleshopspai (id, rq_sale) select id, @rq from tb_shopsp where mc = @mc", conn))
                {
                    cmd.Parameters.AddWithValue("@rq", DateTime.Now.ToString(DateFormat));
                    cmd.Parameters.AddWithValue("@mc", name);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Info("SaveSale=>Exception=>" + ex.Message);
            }
        }

        /// <summary>某时间后未再销售的商品名称
        /// 
        /// </summary>
        internal static List<string> GetNotSold(DateTime time)
        {
            try
            {
                // Products never sold have no saleshopspai row and are never returned.
                return Query<GoodsModel>("select s.mc from saleshopspai a join tb_shopsp s on s.id = a.id where a.rq_sale < @rq",
                    new Dictionary<string, object> { { "rq", time.ToString(DateFormat) } }).Select(t => t.mc).ToList();
            }
            catch (Exception ex)
            {
                Log.Info("GetNotSold=>Exception=>" + ex.Message);
                // Errors yield an empty list, so DeleteAI then posts an empty product list.
                return new List<string>();
            }
        }

        /// <summary>最近一次识别的图片存为销售商品的图片（AI\Picture\名称\，更新图片时可选）
        /// 
        /// </summary>
        public void SavePicture(AIResult model)
        {
            try
            {
                // The newest capture is the last by name, because FrmReinforce names captures by
                // timestamp; Temp.jpg is skipped.
                var last = new DirectoryInfo(Global.AIImageDirectory).GetFiles("*.jpg").Where(t => t.Name != "Temp.jpg").OrderBy(t => t.Name).LastOrDefault();
                if (last == null || string.IsNullOrEmpty(model.sales_name))
                {
                    return;
                }
                var dir = Path.Combine(Global.AIPictureDirectory, model.sales_name);
                Directory.CreateDirectory(dir);
                last.CopyTo(Path.Combine(dir, last.Name), true);
            }
            catch (Exception ex)
            {
                Log.Info("SavePicture=>Exception=>" + ex.Message);
            }
        }

        /// <summary>通道：收宿主的消息直至地址改变；SetAbility 的 param.ai.comm（ParameterModel 的键）写入参数，重新加载参数后生效
        /// 
        /// </summary>
        public void HttpListener()
        {
            var listen_host = Global.Ini.GetValue(Global.IniKey, "listen_host");
            var prefix = $"http://{(string.IsNullOrEmpty(listen_host) ? "127.0.0.1:5100" : listen_host)}/";
            HttpListener http;
            try
            {
                lock (locker)
                {
                    // A repeat call with the same address returns at once and leaves the running
                    // loop in place.
                    if (listener != null && listener.Prefixes.Contains(prefix))
                    {
                        return;
                    }
                    // Closing the previous listener makes its blocked GetContext throw, which ends
                    // that earlier loop through the catch below.
                    listener?.Close();
                    listener = http = new HttpListener();
                    http.Prefixes.Add(prefix);
                    http.Start();
                }
                Log.Info("通道已启动：" + prefix);
                // The loop never returns on its own, so this method needs a thread of its own.
                while (true)
                {
                    HttpListenerContext context = http.GetContext();
                    // The body is read as UTF-8, and every reply, success or not, is the
                    // serialized object from Receive.
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Receive(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd())));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception outside Receive ends this loop, including the one raised when the
                // listener is closed.
                Log.Info("HttpListener=>Exception=>" + ex.Message);
            }
        }

        private static object Receive(string body)
        {
            try
            {
                JObject jo = JObject.Parse(body);
                // Any message other than SetAbility with an object at param.ai.comm is refused
                // with code 1, echoing order_id.
                if ((string)jo["method"] != "SetAbility" || !(jo.SelectToken("param.ai.comm") is JObject comm))
                {
                    return new { code = 1, msg = "不支持的消息", order_id = (string)jo["order_id"] };
                }
                // Going through ParameterModel converts each value to its property type before it
                // is written back as text.
                ParameterModel pm = comm.ToObject<ParameterModel>();
                foreach (var p in comm.Properties())
                {
                    // Keys are matched case-sensitively to ParameterModel properties; unknown keys
                    // and Rectangle properties are not written.
                    var prop = typeof(ParameterModel).GetProperty(p.Name);
                    if (prop != null && prop.PropertyType != typeof(Rectangle))
                    {
                        Global.Ini.SetValue(Global.IniKey, p.Name, Convert.ToString(prop.GetValue(pm), CultureInfo.InvariantCulture));
                    }
                }
                Log.Info("通道设置参数：" + comm.ToString(Newtonsoft.Json.Formatting.None));
                return new { code = 0, msg = "设置成功", order_id = (string)jo["order_id"] };
            }
            catch (Exception ex)
            {
                // Malformed JSON lands here, and the reply then carries no order_id.
                return new { code = 1, msg = ex.Message };
            }
        }
    }
}

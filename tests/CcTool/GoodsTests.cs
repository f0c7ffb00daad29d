/*
 * Tests Tb_ShopspBLL against the StoreTest database: item, category and promotion queries on
 * imported data; special-price bills from the business cloud; and how AddRang and AddESL merge
 * goods and queue labels. Import seeds two categories, four goods and a promotion active around
 * now. Items fills paging defaults before GetItemData. One test serves the business cloud's two
 * routes from a local HttpListener, reached through REMEMBER/BUSIN_URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JalriMex.CcTool.BLL;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Utility;
using Xunit;

namespace JalriMex.Tests.CcTool
{
  public class GoodsTests : StoreTest
  {
    private readonly Tb_ShopspBLL bll = new Tb_ShopspBLL();

    /// <summary>
    /// bm equals the barcode, and flag_state defaults to 1 (active).
    /// </summary>
    private static Tb_Shopsp Sp(string barcode, string mc, string dw, byte czfs, decimal price, int state = 1) =>
      new Tb_Shopsp { barcode = barcode, bm = barcode, mc = mc, dw = dw, flag_czfs = czfs, dj_ls = price, flag_state = state };

    /// <summary>
    /// bm is "B" plus the barcode, so a search by bm is told apart from one by barcode. mc_spfl is
    /// "code-name".
    /// </summary>
    private static Tb_Shopsp Item(string id, string barcode, string mc, byte czfs, decimal price, string spfl, string zjm = null) =>
      new Tb_Shopsp { id = id, id_sp = id, barcode = barcode, bm = "B" + barcode, mc = mc, zjm = zjm, dw = "千克", flag_czfs = czfs, dj_ls = price, mc_spfl = spfl, flag_state = 1 };

    /// <summary>Categories and goods of the point of sale, one goods on an active special price.</summary>
    private void Import()
    {
      // Only 01 and 0101 are added here. The goods name categories 03 and 04 through mc_spfl, and
      // those later appear in GetCategoryData too.
      bll.AddCategory(new List<Tb_Spfl>
      {
        new Tb_Spfl { id = "01", bm = "01", mc = "水果", id_parent = "0", fl_path = "/01/" },
        new Tb_Spfl { id = "0101", bm = "0101", mc = "苹果类", id_parent = "01", fl_path = "/01/0101/" },
      });
      bll.AddItems(new List<Tb_Shopsp>
      {
        Item("a1", "2000001", "红富士苹果", 1, 12.8m, "0101-苹果类", "HFSPG"),
        Item("b1", "2000002", "香蕉", 1, 6.5m, "01-水果", "XJ"),
        Item("c1", "2000003", "鸡蛋", 2, 1.2m, "03-蛋品", "JD"),
        Item("d1", "6900001", "矿泉水", 0, 2m, "04-饮料", "KQS"),
      });
      // The bill runs from a day before now to a day after, so the promotion on a1 is active.
      // tb_promote_shop and tb_user supply its shop and its maker's name.
      string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
      Exec(@"insert into tb_promote (id_bill, dh, rule_name, style, preferential, id_object, result_1, day_b, day_e, flag_stop, flag_delete, id_create, rq_create)
        values ('p1', 'CX001', '周末特价', 'dp', 'tj', 'a1', 9.9, ?, ?, 0, 0, 'u1', ?);
        insert into tb_promote_shop values ('p1', '0'); insert into tb_user values ('u1', '张三');",
        DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"), now);
    }

    private BaseResult Items(Hashtable ht)
    {
      // Page is zero-based. Page 0 with size 10 returns every match when there are few goods.
      ht["page"] = ht["page"] ?? 0;
      ht["pageSize"] = ht["pageSize"] ?? 10;
      return bll.GetItemData(ht);
    }

    private static List<string> Barcodes(BaseResult result) => ((IEnumerable<Tb_Shopsp>)result.Data).Select(t => t.barcode).ToList();

    [Fact]
    public void ImportedGoodsArePagedFilteredAndSearched()
    {
      Import();

      var page = Items(new Hashtable { { "page", 1 }, { "pageSize", 2 } });
      // Message holds the total, 3 and not 4, because d1 with flag_czfs 0 is not listed. Page 1 of
      // size 2 therefore holds only the third good.
      Assert.Equal("3", page.Message.Single());
      Assert.Equal(new[] { "2000003" }, Barcodes(page));

      var all = (List<Tb_Shopsp>)Items(new Hashtable()).Data;
      var apple = all.Single(t => t.barcode == "2000001");
      Assert.Equal(12.8m, apple.dj_ls);
      // dj_tj is taken from the active promotion, while dj_ls keeps the list price.
      Assert.Equal(9.9m, apple.dj_tj);
      Assert.Equal("称重", apple.mc_czfs);
      Assert.Equal("计件", all.Single(t => t.barcode == "2000003").mc_czfs);

      // Filtering by 01 includes goods of its child 0101.
      Assert.Equal(new[] { "2000001", "2000002" }, Barcodes(Items(new Hashtable { { "id_spfl", "01" } })));
      Assert.Equal(new[] { "2000001" }, Barcodes(Items(new Hashtable { { "id_spfl", "0101" } })));
      Assert.Equal(new[] { "2000003" }, Barcodes(Items(new Hashtable { { "id_spfl", "03" } })));
      // compoundquery matches zjm regardless of case ("xj" finds XJ), as well as bm and part of
      // the name.
      Assert.Equal(new[] { "2000002" }, Barcodes(Items(new Hashtable { { "compoundquery", "xj" } })));
      Assert.Equal(new[] { "2000001" }, Barcodes(Items(new Hashtable { { "compoundquery", "B2000001" } })));
      Assert.Equal(new[] { "2000003" }, Barcodes(Items(new Hashtable { { "compoundquery", "鸡" } })));

      var categories = ((IEnumerable<Tb_Spfl>)bll.GetCategoryData(new Hashtable()).Data).ToList();
      Assert.Equal(new[] { "01", "0101", "03", "04" }, categories.Select(t => t.id).OrderBy(t => t));
      Assert.Equal("01", categories.Single(t => t.id == "0101").id_parent);
      // GetCategoryIdList leaves out 04, whose only good is d1.
      Assert.Equal(new[] { "01", "0101", "03" }, bll.GetCategoryIdList().Select(t => t.id).OrderBy(t => t));
    }

    [Fact]
    public void PromotionBillsAreListedAndGiveTheirGoods()
    {
      Import();
      // GetBillTitle returns the titles as a JSON string.
      var title = Newtonsoft.Json.JsonConvert.DeserializeObject<List<KeyValue>>((string)bll.GetBillTitle(null).Data);
      Assert.Contains(title, t => t.bm == "BTNCXD" && t.mc == "促销单");

      // bm_prog is given in lower case, and the date range covers the bill's creation time.
      var bills = bll.GetBillQuery(new Hashtable { { "bm_prog", "btncxd" }, { "rq_b", DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd") }, { "rq_e", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") }, { "page", 0 }, { "pageSize", 10 } });
      var bill = ((List<Td_Bill_Head_Cxd>)bills.Data).Single();
      Assert.Equal("1", bills.Message.Single());
      Assert.Equal(("CX001", "生效", "张三", "周末特价"), (bill.dh, bill.state, bill.mc_zdr, bill.bz));

      // GetItemBill ticks the bill's goods and sets dj_cx to the promotion price.
      var goods = ((IEnumerable<Tb_Shopsp>)bll.GetItemBill(new Hashtable { { "bill_type", "BTNCXD" }, { "dh", "CX001" } }).Data).Single();
      Assert.Equal(("2000001", 9.9m, true), (goods.barcode, goods.dj_cx, goods.check));
    }

    [Fact]
    public void SpecialPriceBillsComeFromTheBusinessCloudWithItsPrices()
    {
      Import();
      var routes = new Dictionary<string, string>
      {
        { "/businessservice/getsptjlist", "{\"State\":1,\"Data\":{\"TotalCount\":2,\"Data\":[{\"dh\":\"TJ001\",\"rq\":\"2025-01-02 10:00:00\",\"name_create\":\"李四\"},{\"dh\":\"TJ002\",\"rq\":\"2025-01-03T09:00:00\",\"name_create\":\"王五\"}]}}" },
        { "/businessservice/getshopsptjlist", "{\"State\":1,\"Data\":[{\"id\":\"a1\",\"dj_ls\":13.5,\"dj_hy\":12}]}" },
      };
      var tcp = new TcpListener(IPAddress.Loopback, 0);
      tcp.Start();
      int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
      tcp.Stop();
      var cloud = new HttpListener();
      cloud.Prefixes.Add($"http://127.0.0.1:{port}/");
      cloud.Start();
      // Serves until cloud.Close in the finally block stops the listener.
      Task.Run(() =>
      {
        while (cloud.IsListening)
        {
          var ctx = cloud.GetContext();
          // The response is chosen by the lower-cased path.
          var body = Encoding.UTF8.GetBytes(routes[ctx.Request.Url.AbsolutePath.ToLower()]);
          ctx.Response.OutputStream.Write(body, 0, body.Length);
          ctx.Response.Close();
        }
      });
      // BUSIN_URL is given without a scheme.
      BaseUtil.ini.SetValue("REMEMBER", "BUSIN_URL", $"127.0.0.1:{port}");
      BaseUtil.ini.SetValue("REMEMBER", "STOREID", "1");
      try
      {
        var bills = bll.GetBillQuery(new Hashtable { { "bm_prog", "BTNTJD" }, { "dh", "TJ002" }, { "page", 0 }, { "pageSize", 10 } });
        var bill = ((List<Td_Bill_Head>)bills.Data).Single();
        // Only TJ002 comes back, with count 1, and its date is rewritten to the space-separated
        // form. mc_shop equals REMEMBER/STOREID.
        Assert.Equal(("TJ002", "2025-01-03 09:00:00", "王五", "1", "1"), (bill.dh, bill.rq, bill.mc_zdr, bill.mc_shop, bills.Message.Single()));

        var goods = ((List<Tb_Shopsp>)bll.GetItemBill(new Hashtable { { "bill_type", "BTNTJD" }, { "dh", "TJ002" } }).Data).Single();
        // dj_ls and dj_yj come from the cloud's 13.5 and dj_hy from its 12; dj_cx 9.9 comes from
        // the local promotion.
        Assert.Equal(("2000001", 13.5m, 13.5m, 12m, 9.9m, true), (goods.barcode, goods.dj_ls, goods.dj_yj, goods.dj_hy, goods.dj_cx, goods.check));
      }
      finally
      {
        cloud.Close();
        BaseUtil.ini.SetValue("REMEMBER", "BUSIN_URL", null);
        BaseUtil.ini.SetValue("REMEMBER", "STOREID", null);
      }
    }

    [Fact]
    public void MergeInsertsNewUpdatesChangedAndQueuesLabels()
    {
      // Each input shows one merge rule. "123" is padded to five digits as 00123. flag_czfs 9
      // becomes 1 for 千克 and 2 for 个. 12.345 rounds to 12.35. zjm PG is derived from the name. The
      // inactive copy of 20003 loses to the active one. 20004, with an empty name, is not stored.
      bll.AddRang(new List<Tb_Shopsp>
      {
        Sp("123", "苹果", "千克", 9, 12.345m),
        Sp("20002", "面包", "个", 9, 5m),
        Sp("20003", "香蕉", "千克", 1, 6m, 0),
        Sp("20003", "香蕉", "千克", 1, 6.5m),
        Sp("20004", "", "千克", 1, 3m),
      });
      var rows = bll.GetList().ToDictionary(t => t.barcode);
      Assert.Equal(new[] { "00123", "20002", "20003" }, rows.Keys.OrderBy(t => t));
      Assert.Equal((1, "PG", 12.35m, "00123"), (rows["00123"].flag_czfs, rows["00123"].zjm, rows["00123"].dj_ls, rows["00123"].bm));
      Assert.Equal((2, 5m), (rows["20002"].flag_czfs, rows["20002"].dj_tj));
      Assert.Equal(6.5m, rows["20003"].dj_ls);
      // One label is queued per stored good: 3.
      Assert.Equal(3, Count("tb_shopsp_esl"));

      // 00123 is repriced, 20002 is unchanged and 20005 is new. That gives 4 goods, and 5 labels
      // because the unchanged good queues nothing new.
      bll.AddRang(new List<Tb_Shopsp> { Sp("00123", "苹果", "千克", 1, 13.8m), Sp("20002", "面包", "个", 9, 5m), Sp("20005", "西瓜", "千克", 1, 3m) });
      var apple = bll.GetList(new Hashtable { { "barcode", "00123" } }).Single();
      // The update keeps the existing row's id.
      Assert.Equal((13.8m, rows["00123"].id), (apple.dj_ls, apple.id));
      Assert.Equal(4, bll.GetList().Count);
      Assert.Equal(5, Count("tb_shopsp_esl"));

      // a price pushed by MQTT counts only when it is newer than the stored row
      DateTime stored = Convert.ToDateTime(apple.rq_create);
      Tb_Shopsp Pushed(decimal price, DateTime rq) { var t = Sp("00123", "苹果", "千克", 1, price); t.id = "mqtt"; t.rq_create = rq.ToString("yyyy-MM-dd HH:mm:ss"); return t; }
      bll.AddRang(new List<Tb_Shopsp> { Pushed(15m, stored.AddDays(-1)) });
      Assert.Equal(13.8m, bll.GetList(new Hashtable { { "barcode", "00123" } }).Single().dj_ls);
      bll.AddRang(new List<Tb_Shopsp> { Pushed(15m, stored.AddMinutes(1)) });
      Assert.Equal(15m, bll.GetList(new Hashtable { { "barcode", "00123" } }).Single().dj_ls);
      // The accepted push changed the price but queued no label: still 5.
      Assert.Equal(5, Count("tb_shopsp_esl"));

      // Deleting by barcode also removes that good's label, leaving 3 goods and 4 labels. Passing
      // null deletes all goods and labels.
      bll.BatchDelete(new List<Tb_Shopsp> { new Tb_Shopsp { barcode = "20002" } });
      Assert.Equal((3, 4), (bll.GetList().Count, Count("tb_shopsp_esl")));
      bll.BatchDelete(null);
      Assert.Equal((0, 0), (bll.GetList().Count, Count("tb_shopsp_esl")));
    }

    [Fact]
    public void LabelQueueRejectsBadFieldsAndSkipsInactiveGoods()
    {
      // The & in the name is rejected with an error naming the barcode. The inactive good is
      // skipped without an error, so only 30003 reaches the queue.
      var bad = Sp("30001", "A&B", "千克", 1, 1m);
      var errors = bll.AddESL(new List<Tb_Shopsp> { bad, Sp("30002", "停用", "千克", 1, 1m, 0), Sp("30003", "好", "千克", 1, 1m) });
      Assert.Equal(("30001", "名称数据格式错误"), (errors.Single().barcode, errors.Single().error));
      Assert.Equal("30003", new JalriMex.CcTool.DAL.BaseDAL().QueryList<ThirdItem>().Single().barcode);
    }
  }
}

/*
 * Defines models for the price-label side. ThirdItem maps pending label goods to tb_shopsp_esl,
 * and CyESLModel adds a per-item error text. HanshowEslModel and HanshowEslItem shape a batch
 * request, and HanshowResult its reply. MqttMsg is one queued price-change message; FrmMain's
 * timer drains the queue and passes the batch to the MQTT business code. No renaming attributes
 * are present, so each property name is itself the column or JSON key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalriMex.CcTool.Model
{
    /// <summary>
    /// 待同步价签的商品（tb_shopsp_esl，已同步的复制到 tb_shopsp_esl_tmp）
    /// </summary>
    [Table("tb_shopsp_esl")]
    public class ThirdItem
    {
        public string id { get; set; }

        public string id_sp { get; set; }

        public string id_shop { get; set; }

        public string barcode { get; set; }

        public string bm { get; set; }

        public string mc { get; set; }

        public string dw { get; set; }

        public string gg { get; set; }

        public string cd { get; set; }

        public string bzq { get; set; }

        public string brand { get; set; }

        public string bz { get; set; }

        public string qrcode { get; set; }

        public string level { get; set; }

        /// <summary>
        /// The three prices are nullable, so an absent price stays distinct from 0.
        /// </summary>
        public decimal? dj_ls { get; set; }

        public decimal? dj_cx { get; set; }

        public decimal? dj_hy { get; set; }

        public int flag_czfs { get; set; }

        public int flag_state { get; set; }

        public string cx_start { get; set; }

        public string cx_end { get; set; }

        public string cx_time_b { get; set; }

        public string cx_time_e { get; set; }

        /// <summary>
        /// A DateTime here, whereas Tb_Shopsp keeps rq_create as a string.
        /// </summary>
        public DateTime rq_create { get; set; }

        public string ip { get; set; }

        public string mac { get; set; }

        public string ip_local { get; set; }

        public int flag_nosyncprice { get; set; }

        public int flag_source { get; set; }
    }

    /// <summary>
    /// 价签商品校验结果（error 为不合格原因）
    /// </summary>
    public class CyESLModel : ThirdItem
    {
        public string error { get; set; }
    }

    /// <summary>
    /// 价签系统门店
    /// </summary>
    public class ThirdShop
    {
        public string id { get; set; }

        public string bm { get; set; }

        public string mc { get; set; }

        public int flag_master { get; set; }

        public int flag_state { get; set; }
    }

    /// <summary>
    /// 价签系统签名密钥
    /// </summary>
    public class AppIdModel
    {
        public string AppID { get; set; }

        public string AppSecret { get; set; }
    }

    /// <summary>
    /// 汉朔价签商品
    /// </summary>
    public class HanshowEslItem
    {
        public string sku { get; set; }

        public string itemName { get; set; }

        public string itemShortName { get; set; }

        public string itemStatus { get; set; }

        /// <summary>
        /// Non-nullable, unlike ThirdItem's prices, so a null source price must be resolved before
        /// these are filled.
        /// </summary>
        public decimal price1 { get; set; }

        public decimal price2 { get; set; }

        public decimal price3 { get; set; }

        public string saleMode { get; set; }

        public string brand { get; set; }

        public string unit { get; set; }

        public string grade { get; set; }

        public int level1CategoryCode { get; set; }

        public string level1CategoryName { get; set; }
    }

    /// <summary>
    /// 汉朔价签批量请求
    /// </summary>
    public class HanshowEslModel
    {
        public string storeCode { get; set; }

        public string customerStoreCode { get; set; }

        public string batchNo { get; set; }

        /// <summary>
        /// A string, not a number, so the count must be formatted when the request is built.
        /// </summary>
        public string batchSize { get; set; }

        /// <summary>
        /// Not initialised, so it stays null until a list is assigned.
        /// </summary>
        public List<HanshowEslItem> items { get; set; }
    }

    /// <summary>
    /// 汉朔价签返回（1001 为成功）
    /// </summary>
    public class HanshowResult
    {
        public int resultCode { get; set; }

        public string message { get; set; }
    }

    /// <summary>
    /// MQTT 推送的商品改价消息
    /// </summary>
    public class MqttMsg
    {
        public string action { get; set; }

        public string barcode { get; set; }

        public string bm { get; set; }

        public string mc { get; set; }

        public string dw { get; set; }

        /// <summary>
        /// Prices, weighing mode and dates arrive as strings, and the consumer must parse them.
        /// </summary>
        public string dj_ls { get; set; }

        public string dj_cx { get; set; }

        public string flag_czfs { get; set; }

        public string cx_start { get; set; }

        public string cx_end { get; set; }

        public string rq_edit { get; set; }
    }
}

/*
 * Contracts between the tool's forms and its business layer. They cover a status-message delegate,
 * an empty marker interface for services, the scale-sending contract that ScaleModelDhBLL
 * implements, and service interfaces for items, sending, settings, updates and MQTT. Several
 * methods take a Hashtable of named options instead of typed parameters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using JalriMex.CcTool.Model;

namespace JalriMex.CcTool.IBLL
{
    /// <summary>
    /// 下传进度消息
    /// </summary>
    public delegate void MessagedHandle(string message);

    /// <summary>
    /// No members; every service interface derives from it, so one type can refer to any of them.
    /// </summary>
    public interface IBaseBLL
    {
    }

    /// <summary>
    /// 秤驱动：按 ht["ips"]、ht["items"]（及 dzc_bs、export）下传或导出
    /// </summary>
    public interface IScaleModelBaseBLL
    {
        /// <summary>
        /// In ScaleModelDhBLL this carries user-facing status text such as "下传成功" or "连接不成功".
        /// </summary>
        event MessagedHandle MessageChange;

        /// <summary>
        /// Returns a BaseResult whose Success and Message describe the outcome; on export, Data
        /// holds the file path.
        /// </summary>
        BaseResult Send(Hashtable ht);
    }

    public interface ITb_ShopspBLL : IBaseBLL
    {
        void AddRang(List<Tb_Shopsp> list, bool update_price = true, bool only_update_fields = false);

        List<CyESLModel> AddESL(List<Tb_Shopsp> listNeedUpdate);

        List<Tb_Shopsp> GetList(Hashtable ht = null);

        List<Tb_Spfl> GetCategoryIdList();

        void BatchDelete(List<Tb_Shopsp> list);

        BaseResult GetItemData(Hashtable ht);

        BaseResult GetCategoryData(Hashtable ht);

        BaseResult Async(string ip);

        void AddItems(List<Tb_Shopsp> list);

        void AddCategory(List<Tb_Spfl> list);

        BaseResult GetBillTitle(Hashtable ht);

        BaseResult GetBillQuery(Hashtable ht);

        BaseResult GetItemBill(Hashtable ht);

        void Download(string url, string filename);
    }

    public interface ISendBLL : IBaseBLL
    {
        BaseResult Async();

        BaseResult Check();

        BaseResult CheckShop(AppIdModel obj);

        BaseResult CheckService();

        /// <summary>
        /// Every parameter has a default, so callers pass only the parts they have.
        /// </summary>
        BaseResult Send(List<Tb_Shopsp> items = null, List<Ts_IpAddress> ips = null, bool flag_group = false, string group_no = "", DataGridView dgv = null);

        BaseResult GetConfig();

        BaseResult SetConfig();

        BaseResult DeleteAsyncData();
    }

    public interface ISettingBLL : IBaseBLL
    {
        BaseResult GetPlatform(Hashtable ht);

        void SetNetPosInitData();
    }

    public interface ISysUpdateBLL : IBaseBLL
    {
        bool ExecUpdate(byte[] bytes);
    }

    /// <summary>
    /// Extends the item service, so an MQTT service also offers every item operation along with
    /// connection control.
    /// </summary>
    public interface IMQTTBLL : ITb_ShopspBLL
    {
        BaseResult Post();

        void UpdateItems(List<MqttMsg> listMqtt);

        void Connect();

        void DisconnectAsync();
    }
}

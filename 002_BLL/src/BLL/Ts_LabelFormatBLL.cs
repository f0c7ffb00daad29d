/*
 * Loads label formats by id and turns a label field name into the text printed for a product.
 */
using DAL;
using Model;
using System;
using Utility;

namespace BLL
{
    /// <summary>
    /// 标签格式
    /// </summary>
    public class Ts_LabelFormatBLL : BaseBLL
    {
        public Ts_LabelFormat GetItemById(string id)
        {
            return new Ts_LabelFormatDAL(dbType).GetItem(new { id });
        }

        /// <summary>
        /// 标签字段的文字：商品的同名字段（dj_ls 按单价小数位），mc_shop 门店，bm_user 操作员，rq 打印日期
        /// </summary>
        public string ConvertFormat(string field, Tb_Shopsp_Query item, ParameterModel local)
        {
            switch (field)
            {
                case "dj_ls":
                    // The price is passed through Digit with the configured dj_digit before it
                    // becomes text.
                    return item.dj_ls.Digit(local.dj_digit).ToString();
                case "mc_shop":
                    return local.mc_shop;
                case "bm_user":
                    return local.bm_user;
                case "rq":
                    // rq is the date at the moment of conversion, not a product value.
                    return DateTime.Now.ToString("yyyy-MM-dd");
                default:
                    // Any other field is read from the Tb_Shopsp_Query property of exactly that
                    // name. The match is case-sensitive. An unknown field or a null value gives
                    // "".
                    return typeof(Tb_Shopsp_Query).GetProperty(field)?.GetValue(item)?.ToString() ?? "";
            }
        }
    }
}

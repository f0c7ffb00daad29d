/*
 * Online order page built on ListPage; it adds a computed status column and an accept button to
 * the inherited toolbar. After each data binding, every row's status is set by IsBill on its order
 * number. Accepting saves the order and its lines as an online bill under a new GUID. It transfers
 * that bill only if the save succeeded, logs the result and reloads the list.
 */
using BLL;
using Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    /// <summary>
    /// 订单：本机收到的线上订单，“接单”把选中的订单转成零售单
    /// </summary>
    public class FrmOrderList : ListPage<Td_Ls_Dd_1>
    {
        public FrmOrderList() : base("线上订单", "dh:单号", "rq:时间", "bm_djlx:类型", "je_ys:应收", "je_pay:实付", "je_fy_ps:配送费", "bz:备注")
        {
            // Unbound column with no DataPropertyName, so its values are set after each binding
            // and are rebuilt on every rebind.
            grid.Columns.Add("status", "状态");
            grid.DataBindingComplete += (s, e) =>
            {
                // Runs after every RefreshData rebind, so statuses reflect the database at that
                // moment.
                Td_Ls_DdBLL bll = new Td_Ls_DdBLL();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    row.Cells["status"].Value = bll.IsBill(((Td_Ls_Dd_1)row.DataBoundItem).dh) ? "已接单" : "未接单";
                }
            };
            Button btnAccept = new Button { Name = "btnAccept", Text = "接单", Font = txtSearch.Font, Size = new Size(80, 30) };
            btnAccept.Click += btnAccept_Click;
            toolbar.Controls.Add(btnAccept);
        }

        protected override IEnumerable<Td_Ls_Dd_1> Rows()
        {
            return new Td_Ls_DdBLL().GetList();
        }

        /// <summary>
        /// 订单转成零售单（SaveOnline 保存到 td_pos_*，再转入 td_ls_*）
        /// </summary>
        public BaseResult Accept(Td_Ls_Dd_1 order)
        {
            // The same id links the SaveOnline record to the Transfer call.
            string id = Guid.NewGuid().ToString();
            SaveBillBLL bll = new SaveBillBLL();
            BaseResult br = bll.SaveOnline(order, new Td_Ls_DdBLL().GetLines(order.id), id);
            if (br.Success)
            {
                // br is replaced by the transfer result, so a failed transfer's messages are what
                // get logged and returned.
                br = bll.Transfer(id);
            }
            Log.Info("接单 " + order.dh + (br.Success ? " 成功" : " 失败:" + string.Join(";", br.Message)));
            // Runs on failure too, so the status column is rechecked either way.
            RefreshData();
            return br;
        }

        private void btnAccept_Click(object sender, EventArgs e)
        {
            // Nothing happens when no row is current.
            if (grid.CurrentRow?.DataBoundItem is Td_Ls_Dd_1 order)
            {
                BaseResult br = Accept(order);
                using (Messages msg = new Messages(br.Success ? "已接单：" + order.dh : string.Join("\r\n", br.Message)))
                {
                    msg.ShowDialog(this);
                }
            }
        }
    }
}

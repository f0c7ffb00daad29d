/*
 * Handles the face-pay and automatic label-printing parts of the general settings form. Ticking
 * the face-pay box shows the device, merchant, MAC and model panels and grows their container. The
 * verify button posts these values to the registration logic on a worker thread and writes any
 * returned data into the device serial box. The label-printing box shows a button that loads the
 * saved product list and an all-products flag, lets the user choose in a product dialog, and saves
 * the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BLL;
using Model;
using Utility;

namespace UI
{
    public partial class FrmSettingGeneral : FormBase
    {
        /// <summary>
        /// Each branch sets the image, the container height and the visibility of all four detail
        /// panels, so the checked height of 195 and the unchecked height of 130 must match the
        /// panels shown.
        /// </summary>
        private void cb_wx_facepay_start_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb.Checked)
            {
                cb.Image = Properties.Resources.check_on;
                flp_wxfacepay.Height = 195;

                panel_wxfacepay_devicesn.Visible = true;
                panel_wxfacepay_mch.Visible = true;
                panel_wxfacepay_mac.Visible = true;
                panel_wxfacepay_xh.Visible = true;

                // Scrolls only after the panels are visible and the height has grown, so the
                // enlarged block is what gets brought into view.
                container.ScrollControlIntoView(flp_wxfacepay);
            }
            else
            {
                cb.Image = Properties.Resources.check_off;
                flp_wxfacepay.Height = 130;

                panel_wxfacepay_devicesn.Visible = false;
                panel_wxfacepay_mch.Visible = false;
                panel_wxfacepay_mac.Visible = false;
                panel_wxfacepay_xh.Visible = false;
            }
        }

        /// <summary>
        /// Does nothing unless face pay is ticked; the merchant number is trimmed but the MAC is
        /// sent as typed.
        /// </summary>
        private async void btn_wx_facepay_Verify_Click(object sender, EventArgs e)
        {
            if (!cb_wx_facepay_start.Checked)
            {
                return;
            }

            string id_mch = txt_wx_facepay_mch.Text.Trim();
            string mac = txt_wx_facepay_mac.Text;

            string wxmodel = cb_wx_facepay_xh.SelectedValue.ToString();
            string wxbrand = "CY";

            // An empty merchant number builds a Messages box in a using block and returns before
            // any request is sent.
            if (string.IsNullOrEmpty(id_mch))
            {
                using (Messages msgBox = new Messages("超赢商户号不可为空", true, false, null, null, 5, true))
                {
                }
                return;
            }

            Hashtable htPost = new Hashtable()
            {
                { "id_mch",id_mch},
                { "mac",mac },
                {"os","W"},
                { "wxbrand",wxbrand},
                { "wxmodel",wxmodel }
            };

            // The mask stays over the form until the awaited call returns and is disposed after
            // the device serial is written.
            using (MaskPanel mask = new MaskPanel(this, 10, true))
            {
                BaseResult br = await Task.Run(() => new WxFacePayBLL().Regist(htPost));

                // The serial box is left unchanged when the call fails or returns no data.
                if (br.Success && br.Data != null)
                {
                    txt_wx_facepay_devicesn.Text = br.Data.ToString();
                }
            }
        }

        private void ck_base_auto_printlable_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb.Checked)
            {
                cb.Image = Properties.Resources.check_on;
                this.btn_base_auto_printlable_sp.Visible = true;
            }
            else
            {
                cb.Image = Properties.Resources.check_off;
                this.btn_base_auto_printlable_sp.Visible = false;
            }
        }

        private void btn_base_auto_printlable_sp_Click(object sender, EventArgs e)
        {
            Ts_AutoPrintLable_SpBLL autoPrintLable_SpBLL = new Ts_AutoPrintLable_SpBLL();

            List<Ts_AutoPrintLable_Sp> autoPrintLable_Sp_list = autoPrintLable_SpBLL.GetList();

            Ts_Local ts_local_auto_printlable_allsp = new Ts_LocalBLL().Get().FirstOrDefault(a => a.bm == "auto_printlable_allsp");

            // The all-products default is true unless the stored record exists with value "0"; a
            // missing record also gives true.
            bool defaultall = (ts_local_auto_printlable_allsp != null && ts_local_auto_printlable_allsp.value == "0") ? false : true;

            List<string> ids = new List<string>();
            autoPrintLable_Sp_list.ForEach(a => ids.Add(a.id));

            using (FrmShopspList shopspSet = new FrmShopspList(ids, true, false, false, false, defaultall))
            {
                if (shopspSet.ShowDialog(this) == DialogResult.OK)
                {
                    List<Ts_AutoPrintLable_Sp> autoPrintLable_Sps = new List<Ts_AutoPrintLable_Sp>();
                    // Specific products are collected only when the dialog's all-products flag is
                    // off; otherwise Add receives an empty list.
                    if (!shopspSet._Isdefaultall)
                    {
                        shopspSet._listsptj2.ForEach(a => autoPrintLable_Sps.Add(new Ts_AutoPrintLable_Sp()
                        {
                            id = a.id,
                            id_sp = a.id_sp
                        }));
                    }

                    // The flag is stored as "1" for all products and "0" otherwise, matching the
                    // "0" test used when the dialog opens.
                    new Ts_LocalBLL().Add(new Ts_Local() { bm = "auto_printlable_allsp", value = shopspSet._Isdefaultall ? "1" : "0" });

                    autoPrintLable_SpBLL.Add(autoPrintLable_Sps);
                }
            }
        }

        /// <summary>
        /// Disposes the designer components only on an explicit dispose, then lets the base form
        /// release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

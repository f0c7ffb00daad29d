using Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace UI
{
    /// <summary>
    /// 扫码支付（issue 7 补全）：本机未连接总部，打开即提示并取消
    /// </summary>
    public class FrmPaymentScan : FormBase
    {
        public List<Line> _lines;
        public Member _member;
        public Tb_User _user;
        public string _rqCode = "";
        public string _id_bill;
        public string _dh;
        public Td_Pos_1 _head;
        public List<Td_Pos_Sk> _sks = new List<Td_Pos_Sk>();

        public FrmPaymentScan(List<Line> lines, Member member, ThirdPartyHy thirdPartyHy, Tb_User user, string id_bill_origin, string rqCode, string id_bill, string dh)
        {
            _lines = lines;
            _member = member;
            _user = user;
            _rqCode = rqCode;
            _id_bill = id_bill;
            _dh = dh;
            Text = "扫码支付";
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Tip("未连接总部");
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}

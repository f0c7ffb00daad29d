/*
 * Forwards any EventHandler-shaped event on the general settings form to the face-pay verify
 * button's click handler.
 */
using BLL;
using JalriMex.CcTool;
using Model;
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using Utility;

namespace UI
{
    public partial class FrmSettingGeneral : FormBase
    {
        /// <summary>
        /// Its sender and event arguments are ignored.
        /// </summary>
        private void RunFacePayVerify(object _o, EventArgs _e)
        {
            // Passes null for both sender and event args rather than forwarding the originals.
            this.btn_wx_facepay_Verify_Click(null, null);
        }
    }
}

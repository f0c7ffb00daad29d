/*
 * Recolours a control tree to the current theme colours from UIConfig.GetColor. SetStyle hands
 * each direct child to SetContainerStyle, which restyles LabelEx and TitleEx controls and recurses
 * into any other control that has children. The recursion never descends into LabelEx or TitleEx
 * controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using JalriMex.CcTool.Model;
using JalriMex.CcTool.Model.Enums;
using JalriMex.CcTool.UI;
using JalriMex.CcTool.Utility;
using JalriMex.DBAPI.Model;
using Newtonsoft.Json;
using Autofac;
using JalriMex.DBAPI.Business;
using JalriMex.DBAPI.Utility;

namespace JalriMex.CcTool.UI
{
    /// <summary>
    /// 主要用来设置样式
    /// </summary>
    public static class StyleController
    {
        /// <summary>
        /// This is an extension method that restyles only the descendants of the given control, not
        /// the control itself.
        /// </summary>
        public static void SetStyle(this Control ctrl)
        {
            foreach (Control control in ctrl.Controls)
            {
                SetContainerStyle(control);
            }
        }

        /// <summary>
        /// 设置容器控件样式
        /// </summary>
        /// <param name="ctrl"></param>
        private static void SetContainerStyle(Control ctrl)
        {
            if (ctrl is LabelEx)
            {
                var obj = (LabelEx)ctrl;
                // A label whose back or border colour is already one of these fixed values keeps
                // its whole look.
                if (obj._BackColor.Equals(Color.FromArgb(253, 253, 253))
                    || obj._BackColor.Equals(Color.FromArgb(241, 244, 254))
                    || obj._BackColor.Equals(Color.FromArgb(239, 77, 125))
                    || obj._BackColor.Equals(Color.FromArgb(30, 113, 172))
                    || obj._BorderColor.Equals(Color.FromArgb(101, 133, 242))
                    || obj._BorderColor.Equals(Color.FromArgb(219, 235, 255))) return;
                else if (obj._BackColor.Equals(Color.Gainsboro)
                    || obj._BorderColor.Equals(Color.FromArgb(228, 228, 228)))
                {
                    // A label with a Gainsboro background or a 228,228,228 border keeps its
                    // background and takes only the theme font colour.
                    obj.ForeColor = JalriMex.DBAPI.Utility.UIConfig.GetColor.FontColor;
                    return;
                }
                else if (obj._BackColor.Equals(Color.Transparent) || obj._BackColor.Equals(Color.White))
                {
                    // A transparent or white label acts as an outlined button: its border and text
                    // take the button colour, and its background is left as it is.
                    obj._BorderColor = JalriMex.DBAPI.Utility.UIConfig.GetColor.BtnBackColor;
                    obj.ForeColor = JalriMex.DBAPI.Utility.UIConfig.GetColor.BtnBackColor;
                }
                else if (!obj._BackColor.Equals(Color.Transparent))
                {
                    // A label with any other back colour becomes a filled button with the button
                    // font colour.
                    obj._BackColor = JalriMex.DBAPI.Utility.UIConfig.GetColor.BtnBackColor;
                    obj.ForeColor = JalriMex.DBAPI.Utility.UIConfig.GetColor.BtnFontColor;
                }
            }
            else if (ctrl is TitleEx)
            {
                // A title with an image keeps its background, and only a title without an image
                // gets the header colour.
                if (((TitleEx)ctrl).Image == null) ctrl.BackColor = JalriMex.DBAPI.Utility.UIConfig.GetColor.HeadBackColor;
            }
            else if (ctrl.HasChildren)
            {
                // Plain containers such as panels are walked recursively so that nested labels and
                // titles are reached.
                foreach (Control control in ctrl.Controls)
                {
                    SetContainerStyle(control);
                }
            }
        }
    }
}

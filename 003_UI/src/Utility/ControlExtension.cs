using System.Collections.Generic;
using System.Windows.Forms;

namespace Utility
{
    public static class ControlExtension
    {
        /// <summary>
        /// 集合中类型为 T 的控件；searchAllChildren 时含各层子控件
        /// </summary>
        public static IEnumerable<T> Find<T>(this Control.ControlCollection controls, bool searchAllChildren) where T : Control
        {
            foreach (Control control in controls)
            {
                if (control is T t)
                {
                    yield return t;
                }
                if (searchAllChildren)
                {
                    foreach (T child in control.Controls.Find<T>(true))
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}

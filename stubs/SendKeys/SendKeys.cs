// Stand-in for System.Windows.Forms.SendKeys under Mono, compiled into JalriMex.AI so that
// FrmMain's SendKeys resolves to it. Mono's types only into the window a window manager made
// active (none under Xvfb) and only keys on the X keyboard map, so no Chinese. Here the text
// arrives where Windows' keystrokes would: at the caret of the focused text box of this
// program's windows, as plain text (no key codes). On .NET it hands on to the real SendKeys.
using System;
using System.Windows.Forms;

namespace JalriMex.AI
{
    internal static class SendKeys
    {
        public static void Send(string keys)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                System.Windows.Forms.SendKeys.Send(keys);
                return;
            }
            foreach (Form form in Application.OpenForms)
            {
                Control c = form;
                while (c is ContainerControl cc && cc.ActiveControl != null)
                {
                    c = cc.ActiveControl;
                }
                if (c is TextBoxBase box && box.Focused)
                {
                    box.SelectedText = keys;
                    return;
                }
            }
        }
    }
}

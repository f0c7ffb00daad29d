using System;
using System.Windows.Forms;

namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; the picture dialog is issue 16's.
    public class FrmPictures : Form
    {
        public GoodsModel _Query;

        public event Action<string> CallbackReceived;
    }
}

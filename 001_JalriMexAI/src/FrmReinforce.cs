using System.Windows.Forms;

namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; the learning dialog is issue 16's.
    public class FrmReinforce : Form
    {
        public GoodsModel _Query;
    }
}

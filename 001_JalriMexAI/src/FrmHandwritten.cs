using System.Windows.Forms;

namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; handwriting input is issue 17's.
    public class FrmHandwritten : Form
    {
        public FrmHandwritten(bool move) { }

        public TextBox TextBox { get; set; }
    }
}

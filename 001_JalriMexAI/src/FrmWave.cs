using System;
using System.Windows.Forms;

namespace JalriMex.AI
{
    // Placeholder so FrmMain compiles; speech input is issue 17's.
    public class FrmWave : Form
    {
        public event Action<string> TransfEvent;

        public BaseResult CheckDrive() => new BaseResult();
    }
}

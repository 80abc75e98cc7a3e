/*
 * An empty Windows Forms window that only runs its designer initialization.
 */
namespace QBOWinsubproc
{
    using System.Windows.Forms;

    public partial class Form1 : Form
    {
        public Form1()
        {
            this.InitializeComponent();
        }
    }
}

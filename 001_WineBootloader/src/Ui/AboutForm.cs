namespace WineBootloader.Ui
{
    using System.Windows.Forms;

    /// <summary>
    /// The runtime's logo and name, and the bootloader's version.
    /// </summary>
    public partial class AboutForm : Form
    {
        public AboutForm()
        {
            InitializeComponent();
            labelVersion.Text = "Bootloader version " + WineBootloaderApp.Version;
        }
    }
}

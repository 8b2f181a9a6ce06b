namespace WineBootloader.Ui
{
    using System.Windows.Forms;

    /// <summary>
    /// Shown when no udev rule gives access to USB devices of vendor 1500: the rule, on one line
    /// as WineUsbSetupLinux looks for it, and the command that installs it.
    /// </summary>
    public partial class LinuxUsbSetupForm : Form
    {
        public const string UdevRule = "SUBSYSTEM==\"usb\", ACTION==\"add\", ATTRS{idVendor}==\"1500\", MODE=\"0666\"";

        public LinuxUsbSetupForm()
        {
            InitializeComponent();
            textBoxRule.Text = UdevRule;
            textBoxCommand.Text = $"echo '{UdevRule}' | sudo tee /etc/udev/rules.d/99-pelrivia-usb.rules && sudo udevadm control --reload-rules";
        }
    }
}

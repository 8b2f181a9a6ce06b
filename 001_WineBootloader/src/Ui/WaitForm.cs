/*
 * A small modeless wait dialog with a marquee bar whose status text can be changed from any
 * thread. Show opens it and returns the instance so the caller can update it and later close it.
 */
namespace WineBootloader.Ui
{
    using System;
    using System.Windows.Forms;

    public partial class WaitForm : Form
    {
        public static WaitForm Show(string description, IWin32Window owner = null)
        {
            WaitForm form = new WaitForm(description);
            form.Show(owner);

            return form;
        }

        WaitForm()
        {
            InitializeComponent();
        }

        public WaitForm(string description)
            : this()
        {
            UpdateDescription(description);
        }

        public void UpdateDescription(string description)
        {
            // Off the UI thread, the call is queued back to this same method through BeginInvoke
            // and returns at once without waiting for the label to change.
            if (labelStatus.InvokeRequired)
            {
                labelStatus.BeginInvoke(new Action<string>(UpdateDescription), new object[] { description });
                return;
            }
            labelStatus.Text = description;
        }
    }
}

namespace WineBootloader.Ui
{
    partial class UpdateAvailableForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateAvailableForm));
            this.label = new System.Windows.Forms.Label();
            this.pictureBoxInfo = new System.Windows.Forms.PictureBox();
            this.linkLabelUpdate = new System.Windows.Forms.LinkLabel();
            this.linkLabelIgnore = new System.Windows.Forms.LinkLabel();
            this.panelMain = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxInfo)).BeginInit();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Location = new System.Drawing.Point(33, 13);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(210, 13);
            this.label.TabIndex = 0;
            this.label.Text = "An update of the Pelrivia runtime is available.";
            // 
            // pictureBoxInfo
            // 
            this.pictureBoxInfo.Image = global::WineBootloader.Properties.Resources.IconInfo;
            this.pictureBoxInfo.Location = new System.Drawing.Point(11, 11);
            this.pictureBoxInfo.Name = "pictureBoxInfo";
            this.pictureBoxInfo.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxInfo.TabIndex = 1;
            this.pictureBoxInfo.TabStop = false;
            // 
            // linkLabelUpdate
            // 
            this.linkLabelUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelUpdate.AutoSize = true;
            this.linkLabelUpdate.Location = new System.Drawing.Point(197, 37);
            this.linkLabelUpdate.Name = "linkLabelUpdate";
            this.linkLabelUpdate.Size = new System.Drawing.Size(42, 13);
            this.linkLabelUpdate.TabIndex = 2;
            this.linkLabelUpdate.TabStop = true;
            this.linkLabelUpdate.Text = "Update";
            this.linkLabelUpdate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelUpdate_LinkClicked);
            // 
            // linkLabelIgnore
            // 
            this.linkLabelIgnore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelIgnore.AutoSize = true;
            this.linkLabelIgnore.Location = new System.Drawing.Point(153, 37);
            this.linkLabelIgnore.Name = "linkLabelIgnore";
            this.linkLabelIgnore.Size = new System.Drawing.Size(37, 13);
            this.linkLabelIgnore.TabIndex = 1;
            this.linkLabelIgnore.TabStop = true;
            this.linkLabelIgnore.Text = "Ignore";
            this.linkLabelIgnore.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelIgnore_LinkClicked);
            // 
            // panelMain
            // 
            this.panelMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMain.Controls.Add(this.label);
            this.panelMain.Controls.Add(this.linkLabelIgnore);
            this.panelMain.Controls.Add(this.pictureBoxInfo);
            this.panelMain.Controls.Add(this.linkLabelUpdate);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(255, 66);
            this.panelMain.TabIndex = 3;
            // 
            // UpdateAvailableForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LemonChiffon;
            this.ClientSize = new System.Drawing.Size(255, 66);
            this.Controls.Add(this.panelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UpdateAvailableForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "UpdateAvailableForm";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxInfo)).EndInit();
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label;
        private System.Windows.Forms.PictureBox pictureBoxInfo;
        private System.Windows.Forms.LinkLabel linkLabelUpdate;
        private System.Windows.Forms.LinkLabel linkLabelIgnore;
        private System.Windows.Forms.Panel panelMain;
    }
}

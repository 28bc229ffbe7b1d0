/*
 * A yes/no prompt that can expand to show a list of files with errors and shrink back to hide it.
 * The expand button's Tag holds a bool state that the click handler, ResizeEnd and WndProc all
 * read: true means contracted. Load computes the contracted size by taking the list and its label
 * out of the designer height. The list is filled from FileVersionErrors on the first expansion
 * only, so that property must be set before the user clicks expand.
 */
using System;
using System.Windows.Forms;
using PurgeDataHealing.DataModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace PurgeDataHealing
{
    public class ErrorFilesDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Only the form reads this list, and only while filling the list box; it must not be null
        /// by the first expansion.
        /// </summary>
        public List<FileVersionError> FileVersionErrors { private get; set; }

        /// <summary>
        /// The contracted minimum is computed at load, the expanded minimum is the designer
        /// MinimumSize, and the last expanded size lets the form return to a height the user chose.
        /// </summary>
        private Size m_minimumContractedSize;
        private Size m_minimumExpandedSize;
        private Size m_lastExpandedSize;

        public ErrorFilesDlg()
        {
            InitializeComponent();
        }

		private void ErrorFilesDlg_Load(object sender, EventArgs e)
		{
            m_minimumExpandedSize = MinimumSize;
            m_lastExpandedSize = MaximumSize;

            // The width is kept and the height loses the list and label. Example: a height of 300
            // with a 20 px label and a 150 px list gives a contracted height of 130.
            m_minimumContractedSize = new Size(MinimumSize.Width, this.Height - (label1.Height + listErrorFiles.Height));

			MinimumSize = m_minimumContractedSize;
            // Capping the maximum height at the minimum allows only horizontal resizing while
            // contracted, up to the full screen width.
            MaximumSize = new Size(Screen.PrimaryScreen.Bounds.Width, m_minimumContractedSize.Height);
			Width = MinimumSize.Width;
			Height = m_minimumContractedSize.Height;

            // This starts as the contracted size, so the first expansion gets its height from the
            // expanded minimum through Math.Max.
            m_lastExpandedSize = this.Size;

			listErrorFiles.Visible = false;
			label1.Visible = false;
			buttonExpand.Tag = true;
		}

		private void buttonExpand_Click(object sender, EventArgs e)
		{
			if ((bool)buttonExpand.Tag == true) // we're currently contracted
			{
				// The list is filled once, and later expansions reuse the items.
				if (listErrorFiles.Items.Count == 0)
				{
					listErrorFiles.Items.Clear();
					char[] chars = new char[] { '/' };
					foreach (FileVersionError fe in FileVersionErrors)
					{
                        string fileString;
                        // Version 0 is shown without a version suffix. Example: path "$/Designs/",
                        // name "a.ipt", version 3 gives "$/Designs/a.ipt (version 3)". TrimEnd
                        // removes every trailing slash, so no double slash appears.
                        if (fe.Version == 0)
                        {
                            fileString = String.Format("{0}/{1}",fe.FilePath.TrimEnd(chars),fe.FileName);
                            listErrorFiles.Items.Add(fileString);
                        }
                        else
                        {
                            fileString = String.Format("{0}/{1} (version {2})",fe.FilePath.TrimEnd(chars),fe.FileName,fe.Version);
                            listErrorFiles.Items.Add(fileString);
                        }
					}
				}
				listErrorFiles.Visible = true;
				label1.Visible = true;
				buttonExpand.Text = "<<";
				buttonExpand.Tag = false;
                MinimumSize = m_minimumExpandedSize;
                // Size.Empty removes the height cap that was set while contracted.
                MaximumSize = Size.Empty;
                // Mono does not raise the height to the new minimum by itself.
                Height = Math.Max(m_lastExpandedSize.Height, m_minimumExpandedSize.Height);
			}
			else
			{
				listErrorFiles.Visible = false;
				label1.Visible = false;
				buttonExpand.Text = ">>";
				buttonExpand.Tag = true;
				MinimumSize = m_minimumContractedSize;
                MaximumSize = new Size(Screen.PrimaryScreen.Bounds.Width, m_minimumContractedSize.Height);
                Height = m_minimumContractedSize.Height;
			}
		}

        private void OnResizeEnd(object sender, EventArgs e)
        {
            // The size is recorded only while expanded, so a width change made while contracted
            // does not replace the stored expanded height.
            if ((bool)this.buttonExpand.Tag == false)
            {
                this.m_lastExpandedSize = this.Size;
            }
        }

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// The base call runs first so that m.Result holds the default hit-test code to remap.
			base.WndProc(ref m);
			if (m.Msg == 0x84) //Disable resizing
			{
				if (true == (bool)buttonExpand.Tag)
				{
					switch (m.Result.ToInt32())
					{
						case 12: //HTTOP
							// A drag on the top edge moves the window instead of resizing it.
							m.Result = (IntPtr)2; //HTCAPTION
							break;
						case 13: //HTTOPLEFT
							// The corners keep only their horizontal resize.
							m.Result = (IntPtr)10; //HTLEFT
							break;
						case 14: //HTTOPRIGHT
							m.Result = (IntPtr)11; //HTRIGHT
							break;
						case 15: //HTBOTTOM
							// The bottom edge acts as client area, so it does not resize.
							m.Result = (IntPtr)1; //HTCLIENT
							break;
						case 16: //HTBOTTOMLEFT
							m.Result = (IntPtr)10; //HTLEFT
							break;
						case 17: //HTBOTTOMRIGHT
							m.Result = (IntPtr)11; //HTRIGHT
							break;
					}
				}
			}
		}

        private void YesButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a form shown with ShowDialog and returns this value.
            DialogResult = DialogResult.Yes;
        }

        private void NoButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorFilesDlg));
			this.lblPrompt = new System.Windows.Forms.Label();
			this.buttonExpand = new System.Windows.Forms.Button();
			this.NoButton = new System.Windows.Forms.Button();
			this.YesButton = new System.Windows.Forms.Button();
			this.listErrorFiles = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblPrompt
			// 
			resources.ApplyResources(this.lblPrompt, "lblPrompt");
			this.lblPrompt.Name = "lblPrompt";
			// 
			// buttonExpand
			// 
			resources.ApplyResources(this.buttonExpand, "buttonExpand");
			this.buttonExpand.Name = "buttonExpand";
			this.buttonExpand.UseVisualStyleBackColor = true;
			this.buttonExpand.Click += new System.EventHandler(this.buttonExpand_Click);
			// 
			// NoButton
			// 
			resources.ApplyResources(this.NoButton, "NoButton");
			this.NoButton.Name = "NoButton";
			this.NoButton.UseVisualStyleBackColor = true;
            this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
			// 
			// YesButton
			// 
			resources.ApplyResources(this.YesButton, "YesButton");
			this.YesButton.Name = "YesButton";
			this.YesButton.UseVisualStyleBackColor = true;
            this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
			// 
			// listErrorFiles
			// 
			resources.ApplyResources(this.listErrorFiles, "listErrorFiles");
			this.listErrorFiles.FormattingEnabled = true;
			this.listErrorFiles.Name = "listErrorFiles";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// ErrorFilesDlg
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.listErrorFiles);
			this.Controls.Add(this.YesButton);
			this.Controls.Add(this.NoButton);
			this.Controls.Add(this.buttonExpand);
			this.Controls.Add(this.lblPrompt);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorFilesDlg";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.ErrorFilesDlg_Load);
            this.ResizeEnd += new System.EventHandler(this.OnResizeEnd);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblPrompt;
        private System.Windows.Forms.Button buttonExpand;
        private System.Windows.Forms.Button NoButton;
        private System.Windows.Forms.Button YesButton;
		private ListBox listErrorFiles;
		private Label label1;

    }
}

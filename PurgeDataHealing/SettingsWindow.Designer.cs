using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace PurgeDataHealing
{
	partial class SettingsWindow
	{
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblProject;
        private System.Windows.Forms.TextBox txtProject;
        private System.Windows.Forms.Label lblConfigurationFile;
        private System.Windows.Forms.TextBox txtConfigurationFileDirectory;
        private System.Windows.Forms.Button btnConfigurationFile;
        private System.Windows.Forms.Label lblLogFile;
        private System.Windows.Forms.TextBox txtLogFileDirectory;
        private System.Windows.Forms.Button btnLogFile;
        private System.Windows.Forms.Label lblOutputFile;
        private System.Windows.Forms.TextBox txtOutputDirectory;
        private System.Windows.Forms.Button btnOutputFile;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckBox chkProcessAllVersions;
        private Button btnHelp;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private HelpProvider helpProvider;
        private ToolTip toolTip;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsWindow));
            this.lblProject = new System.Windows.Forms.Label();
            this.txtProject = new System.Windows.Forms.TextBox();
            this.lblConfigurationFile = new System.Windows.Forms.Label();
            this.txtConfigurationFileDirectory = new System.Windows.Forms.TextBox();
            this.btnConfigurationFile = new System.Windows.Forms.Button();
            this.lblLogFile = new System.Windows.Forms.Label();
            this.txtLogFileDirectory = new System.Windows.Forms.TextBox();
            this.btnLogFile = new System.Windows.Forms.Button();
            this.lblOutputFile = new System.Windows.Forms.Label();
            this.txtOutputDirectory = new System.Windows.Forms.TextBox();
            this.btnOutputFile = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkProcessAllVersions = new System.Windows.Forms.CheckBox();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblProject
            // 
            resources.ApplyResources(this.lblProject, "lblProject");
            this.lblProject.Name = "lblProject";
            // 
            // txtProject
            // 
            resources.ApplyResources(this.txtProject, "txtProject");
            this.txtProject.Name = "txtProject";
            // 
            // lblConfigurationFile
            // 
            resources.ApplyResources(this.lblConfigurationFile, "lblConfigurationFile");
            this.lblConfigurationFile.Name = "lblConfigurationFile";
            // 
            // txtConfigurationFileDirectory
            // 
            resources.ApplyResources(this.txtConfigurationFileDirectory, "txtConfigurationFileDirectory");
            this.txtConfigurationFileDirectory.Name = "txtConfigurationFileDirectory";
            // 
            // btnConfigurationFile
            // 
            resources.ApplyResources(this.btnConfigurationFile, "btnConfigurationFile");
            this.btnConfigurationFile.Name = "btnConfigurationFile";
            this.btnConfigurationFile.UseVisualStyleBackColor = true;
            this.btnConfigurationFile.Click += new System.EventHandler(this.btnConfigurationFile_Click);
            // 
            // lblLogFile
            // 
            resources.ApplyResources(this.lblLogFile, "lblLogFile");
            this.lblLogFile.Name = "lblLogFile";
            // 
            // txtLogFileDirectory
            // 
            resources.ApplyResources(this.txtLogFileDirectory, "txtLogFileDirectory");
            this.txtLogFileDirectory.Name = "txtLogFileDirectory";
            // 
            // btnLogFile
            // 
            resources.ApplyResources(this.btnLogFile, "btnLogFile");
            this.btnLogFile.Name = "btnLogFile";
            this.btnLogFile.UseVisualStyleBackColor = true;
            this.btnLogFile.Click += new System.EventHandler(this.btnLogFile_Click);
            // 
            // lblOutputFile
            // 
            resources.ApplyResources(this.lblOutputFile, "lblOutputFile");
            this.lblOutputFile.Name = "lblOutputFile";
            // 
            // txtOutputDirectory
            // 
            resources.ApplyResources(this.txtOutputDirectory, "txtOutputDirectory");
            this.txtOutputDirectory.Name = "txtOutputDirectory";
            // 
            // btnOutputFile
            // 
            resources.ApplyResources(this.btnOutputFile, "btnOutputFile");
            this.btnOutputFile.Name = "btnOutputFile";
            this.btnOutputFile.UseVisualStyleBackColor = true;
            this.btnOutputFile.Click += new System.EventHandler(this.btnOutputFile_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // chkProcessAllVersions
            // 
            this.chkProcessAllVersions.Checked = global::PurgeDataHealing.Settings.Default.ProcessAllVersions;
            this.tableLayoutPanel1.SetColumnSpan(this.chkProcessAllVersions, 2);
            this.chkProcessAllVersions.DataBindings.Add(new System.Windows.Forms.Binding("Checked", global::PurgeDataHealing.Settings.Default, "ProcessAllVersions", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(this.chkProcessAllVersions, "chkProcessAllVersions");
            this.chkProcessAllVersions.Name = "chkProcessAllVersions";
            // 
            // btnHelp
            // 
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.toolTip.SetToolTip(this.btnHelp, resources.GetString("btnHelp.ToolTip"));
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblProject, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnHelp, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.txtProject, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkProcessAllVersions, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.lblConfigurationFile, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.txtConfigurationFileDirectory, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnConfigurationFile, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnOutputFile, 2, 3);
            this.tableLayoutPanel1.Controls.Add(this.lblLogFile, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtOutputDirectory, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.txtLogFileDirectory, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lblOutputFile, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.btnLogFile, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 5);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanel2, 2);
            this.tableLayoutPanel2.Controls.Add(this.btnCancel, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnOK, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // helpProvider
            // 
            this.helpProvider.Tag = "ID_PURGEUTILITY_SETTINGS";
            // 
            // SettingsWindow
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsWindow";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.SettingsWindow_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.SettingsWindow_HelpRequested);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
	}
}

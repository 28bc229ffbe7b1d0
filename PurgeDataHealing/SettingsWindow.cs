/*
 * A modal settings dialog for the Inventor project file, the configuration, log and output
 * directories, and the process-all-versions flag. The caller sets the matching properties before
 * showing it, and Load copies them into the text boxes. OK checks that each directory is writable
 * and shows one error per failing directory. Only when all three pass does it copy the values into
 * Settings.Default, save, and close with DialogResult.OK. Browse buttons fill the directory boxes
 * from a folder picker, WndProc lets the window be resized only in width, and help goes to
 * Util.ShowHelp with the help provider's tag.
 */
using System;
using System.Windows.Forms;

namespace PurgeDataHealing
{
    public partial class SettingsWindow : Form
    {
        #region Properties
        /// <summary>
        /// The caller fills these properties before showing the dialog so Load can populate the
        /// fields; after OK they hold the accepted values.
        /// </summary>
        public string ConfigurationFileDirectory
        {
            get; set;
        }
        public string LogFileDirectory
        {
            get; set;
        }
        public string OutputDirectory
        {
            get; set;
        }
        public string InventorProjectFile
        {
            get; set;
        }
        public bool ProcessAllVersions
        {
            get; set;
        }
        #endregion

        public SettingsWindow()
        {
            InitializeComponent();
            // Mono raises no HelpRequested for F1, so the key itself asks for the help.
            this.KeyPreview = true;
            this.KeyDown += (sender, e) => { if (e.KeyCode == Keys.F1) { e.Handled = true; SettingsWindow_HelpRequested(this, null); } };
        }

        #region Methods
        /// <summary>
        /// Lets the owner enable or disable the OK button, which is also the form's AcceptButton.
        /// </summary>
        public void SetOkBtnState (bool state)
        {
            this.btnOK.Enabled = state; 
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// All three directories are checked before returning, so the user sees a message for every
        /// invalid one, not just the first; nothing reaches Settings until every check passes.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            bool valid = true;
            // The property takes the typed text even if the check below fails, so after a rejected
            // OK these properties can hold values that were never saved.
            this.ConfigurationFileDirectory = this.txtConfigurationFileDirectory.Text;
            if(!DirectoryUtil.HasWritePermissionOnDir(this.ConfigurationFileDirectory))
            {
                valid = false;
                MessageBox.Show(AppResources.ConfigurationFilePathInvalid, AppResources.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.LogFileDirectory = this.txtLogFileDirectory.Text;
            if (!DirectoryUtil.HasWritePermissionOnDir(LogFileDirectory))
            {
                valid = false;
                MessageBox.Show(AppResources.LogFilePathInvalid, AppResources.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.OutputDirectory = this.txtOutputDirectory.Text;
            if (!DirectoryUtil.HasWritePermissionOnDir(OutputDirectory))
            {
                valid = false;
                MessageBox.Show(AppResources.OutputFilePathInvalid, AppResources.messageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (!valid)
                return;

            // Reached only when all three directories passed; the project file and checkbox are
            // stored without any check.
            this.InventorProjectFile = this.txtProject.Text;
            this.ProcessAllVersions = chkProcessAllVersions.Checked;
            Settings.Default.ConfigurationFileDirectory = this.ConfigurationFileDirectory;
            Settings.Default.LogFileDirectory = this.LogFileDirectory;
            Settings.Default.OutputDirectory = this.OutputDirectory;
            Settings.Default.InventorProjectFile = this.InventorProjectFile;
            Settings.Default.ProcessAllVersions = this.ProcessAllVersions;
            // Persists the user-scoped settings; DialogResult is set before Close so ShowDialog
            // returns OK.
            Settings.Default.Save();
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // The designer also gives this button DialogResult.Cancel and makes it the form's
            // CancelButton, so Esc ends here too.
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// The picker starts at the process's current directory, not at the path already in the
        /// box; cancelling the picker leaves both the property and the text box unchanged.
        /// </summary>
        private void btnConfigurationFile_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = System.IO.Directory.GetCurrentDirectory();
            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.ConfigurationFileDirectory = folderBrowserDialog.SelectedPath;
                this.txtConfigurationFileDirectory.Text = this.ConfigurationFileDirectory;
            }
        }

        /// <summary>
        /// Same flow as the configuration browse, for the log directory.
        /// </summary>
        private void btnLogFile_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = System.IO.Directory.GetCurrentDirectory();
            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.LogFileDirectory = folderBrowserDialog.SelectedPath;
                this.txtLogFileDirectory.Text = this.LogFileDirectory;
            }
        }

        /// <summary>
        /// Same flow as the configuration browse, for the output directory.
        /// </summary>
        private void btnOutputFile_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = System.IO.Directory.GetCurrentDirectory();
            DialogResult result = folderBrowserDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.OutputDirectory = folderBrowserDialog.SelectedPath;
                this.txtOutputDirectory.Text = this.OutputDirectory;
            }
        }

        /// <summary>
        /// Text boxes come from the caller-set properties, but the checkbox reads
        /// Settings.Default.ProcessAllVersions rather than the ProcessAllVersions property.
        /// </summary>
        private void SettingsWindow_Load(object sender, EventArgs e)
        {
            txtProject.Text = InventorProjectFile;
            chkProcessAllVersions.Checked = Settings.Default.ProcessAllVersions;
            // An empty directory is shown as the user's Personal folder; the property itself stays
            // empty until OK copies the box back.
            if (string.IsNullOrEmpty(ConfigurationFileDirectory))
            {
                txtConfigurationFileDirectory.Text = Environment.
                    GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                txtConfigurationFileDirectory.Text = ConfigurationFileDirectory;
            }
            if (string.IsNullOrEmpty(LogFileDirectory))
            {
                txtLogFileDirectory.Text = Environment.
                    GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                txtLogFileDirectory.Text = LogFileDirectory;
            }
            if (string.IsNullOrEmpty(OutputDirectory))
            {
                txtOutputDirectory.Text = Environment.
                    GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                txtOutputDirectory.Text = OutputDirectory;
            }
            // Fixing both minimum and maximum height at the current height lets the window grow
            // only in width, up to the working area of the screen it is on.
            Screen currScreen = Screen.FromControl(this);
            this.MinimumSize = new System.Drawing.Size(this.MinimumSize.Width, this.Height);
            this.MaximumSize = new System.Drawing.Size(currScreen.WorkingArea.Width, this.Height);
        }

        /// <summary>
        /// Hit-test codes of the Windows WM_NCHITTEST message, used by WndProc to change which
        /// border the pointer is reported over.
        /// </summary>
        const int WM_NCHITTEST = 0x84;
        const int HTCLIENT = 0x1;
        const int HTCAPTION = 0x2; //Title Bar
        const int HTLEFT = 10;
        const int HTRIGHT = 11;
        const int HTTOP = 12;
        const int HTTOPLEFT = 13;
        const int HTTOPRIGHT = 14;
        const int HTBOTTOM = 15;
        const int HTBOTTOMLEFT = 16;
        const int HTBOTTOMRIGHT = 17;

        /// <summary>
        /// Top and bottom edges are remapped so vertical sizing never starts: the bottom edge acts
        /// as client area, the top edge as the caption so dragging moves the window, and each
        /// corner as the plain side edge. Example: the bottom-right corner returns 17, which
        /// becomes HTRIGHT 11.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // The default handler must run first, because the switch rewrites the hit-test result
            // it produces.
            base.WndProc(ref m);
            if (m.Msg == WM_NCHITTEST)
            {
                switch ((int)m.Result)
                {
                    case HTBOTTOM:
                        m.Result = (IntPtr)(HTCLIENT);
                        break;
                    case HTBOTTOMLEFT:
                        m.Result = (IntPtr)(HTLEFT);
                        break;
                    case HTBOTTOMRIGHT:
                        m.Result = (IntPtr)(HTRIGHT);
                        break;
                    case HTTOP:
                        m.Result = (IntPtr)(HTCAPTION);
                        break;
                    case HTTOPLEFT:
                        m.Result = (IntPtr)(HTLEFT);
                        break;
                    case HTTOPRIGHT:
                        m.Result = (IntPtr)(HTRIGHT);
                        break;
                }
            }
        }

        #endregion

        #region Add help
        private void btnHelp_Click(object sender, EventArgs e)
        {
            // The topic key is the tag given to helpProvider in InitializeComponent.
            Util.ShowHelp(this.helpProvider.Tag.ToString());
        }

        /// <summary>
        /// Also called by the constructor's F1 handler with null event arguments, which this method
        /// does not read.
        /// </summary>
        private void SettingsWindow_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            Util.ShowHelp(this.helpProvider.Tag.ToString());
        }
        #endregion
    }
}

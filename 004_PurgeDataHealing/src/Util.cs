using System.Windows.Forms;

namespace PurgeDataHealing
{
    public static class Util
    {
        /// <summary>
        /// Shows the help text of a window's topic id in a message box.
        /// </summary>
        public static void ShowHelp(string topicId)
        {
            string text = topicId == "ID_PURGEUTILITY_SETTINGS" ? AppResources.ID_PURGEUTILITY_SETTINGS : AppResources.ID_PURGEUTILITY_MAIN;
            MessageBox.Show(text, AppResources.UtilName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}

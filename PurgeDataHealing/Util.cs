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
            MessageBox.Show(HelpText(topicId), AppResources.UtilName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The settings window has its own topic; every other topic id shows the main window's help.
        /// </summary>
        public static string HelpText(string topicId)
        {
            return topicId == "ID_PURGEUTILITY_SETTINGS" ? AppResources.ID_PURGEUTILITY_SETTINGS : AppResources.ID_PURGEUTILITY_MAIN;
        }
    }
}

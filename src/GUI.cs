using System.Windows.Forms;

namespace Cadcorp.CopyAttributes
{
    /// <summary>
    /// The dialogs that the add-in shows the user.
    /// </summary>
    public static class GUI
    {
        /// <summary>
        /// Shows a modal error message box with the given caption and text.
        /// </summary>
        public static void showErrorBox(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

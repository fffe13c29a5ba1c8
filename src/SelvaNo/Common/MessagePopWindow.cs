/*
 * Thin wrappers over the Windows Forms MessageBox: an information alert, a yes/no confirmation
 * returned as a bool, and a yes/no/cancel choice returned as the raw DialogResult.
 */
namespace SelvaNo.Common
{
    public static class MessagePopWindow
    {
        private const string AlertTitle = "提示";
        private const string ConfirmTitle = "确定";
        public static void Alert(string msg)
        {
            System.Windows.Forms.MessageBox.Show(msg, AlertTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        public static bool Confirm(string msg)
        {
            // Any result other than Yes, including closing the box, counts as false.
            return System.Windows.Forms.MessageBox.Show(msg, ConfirmTitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes;
        }

        public static System.Windows.Forms.DialogResult Choice(string msg)
        {
            // Cancel is the default button, so pressing Enter right away returns
            // DialogResult.Cancel.
            return System.Windows.Forms.MessageBox.Show(msg, ConfirmTitle, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button3);
        }
    }
}

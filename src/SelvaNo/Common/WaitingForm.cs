/*
 * A fixed tool-window dialog, centred on screen and kept out of the taskbar, whose label fills the
 * 300×60 client area and centres one message that RefreshText can replace.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelvaNo.Common
{
    /// <summary>
    /// 等待对话框：居中显示一行提示文字
    /// </summary>
    public class WaitingForm : Form
    {
        private readonly Label lblMessage = new Label();

        public WaitingForm(string msg)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 60);
            lblMessage.Dock = DockStyle.Fill;
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(lblMessage);
            RefreshText(msg);
        }

        public void RefreshText(string msg)
        {
            lblMessage.Text = msg;
            // Repaints at once, so a new message shows even while the calling thread stays busy.
            Refresh();
        }
    }
}

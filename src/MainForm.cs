/*
 * Shows a window filled by a read-only text box that logs HTTPServer's texts. The server starts
 * when the window loads and stops as it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalreLix
{
    /// <summary>
    /// The program's window: runs the HTTP server while it is open and shows its log.
    /// </summary>
    class MainForm : Form
    {
        private readonly TextBox logTextBox = new TextBox();
        private readonly HTTPServer httpServer = new HTTPServer();

        public MainForm()
        {
            Text = "RalreLix";
            ClientSize = new Size(800, 450);
            logTextBox.Multiline = true;
            logTextBox.ReadOnly = true;
            logTextBox.ScrollBars = ScrollBars.Both;
            logTextBox.WordWrap = false;
            logTextBox.Dock = DockStyle.Fill;
            Controls.Add(logTextBox);
            httpServer.textEventHandler += appendLog;
            // By Load the window's handle exists, which BeginInvoke in appendLog needs for the
            // server's first log text.
            Load += (sender, e) => httpServer.start();
            FormClosing += (sender, e) => httpServer.stop();
        }

        private void appendLog(string text)
        {
            // The server raises texts on its own thread, so BeginInvoke queues the append on the
            // window's thread without waiting; each line starts with an HH:mm:ss time.
            BeginInvoke(new Action(() => logTextBox.AppendText(DateTime.Now.ToString("HH:mm:ss ") + text + Environment.NewLine)));
        }
    }
}

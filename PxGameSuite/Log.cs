/*
 * A resizable window filled by a read-only, unwrapped multiline text box; txtLog is public so that
 * other code can set the text.
 */
namespace PxGameSuite
{
    /// <summary>
    /// Shows the suite's log; GameSuite fills txtLog with LogData before showing it.
    /// </summary>
    public class Log : System.Windows.Forms.Form
    {
        public System.Windows.Forms.TextBox txtLog;

        public Log()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.txtLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtLog
            // 
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.WordWrap = false;
            // 
            // Log
            // 
            this.ClientSize = new System.Drawing.Size(400, 250);
            this.Controls.Add(this.txtLog);
            this.Name = "Log";
            this.Text = "PX Game Suite Log";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

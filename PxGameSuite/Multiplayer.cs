/*
 * Reads a nickname, host, port and secure flag, then either hosts or joins. Hosting starts a
 * TcpListener on every local address, stores it in server, and starts a background thread that
 * accepts connections in an endless loop, passing each one to GameSuite.Register. Joining builds a
 * Client from the fields and stores it in c only when the Client reports Connected. Either success
 * sets DialogResult to OK, which closes the form when it was opened with ShowDialog. Each failure
 * goes to the log and to a warning box, and the form stays open.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using LordeZa;

namespace PxGameSuite
{
    /// <summary>
    /// Hosts games for other suites or joins one. GameSuite reads c, this side's connection to a
    /// suite it joined, and server, which is not null while this side hosts.
    /// </summary>
    public class Multiplayer : System.Windows.Forms.Form
    {
        public Client c;
        public TcpListener server;
        private System.Windows.Forms.Label lblNick;
        private System.Windows.Forms.TextBox txtNick;
        private System.Windows.Forms.Label lblHost;
        private System.Windows.Forms.TextBox txtHost;
        private System.Windows.Forms.Label lblPort;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.CheckBox chkSecure;
        private System.Windows.Forms.Button butHost;
        private System.Windows.Forms.Button butJoin;

        public Multiplayer()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblNick = new System.Windows.Forms.Label();
            this.txtNick = new System.Windows.Forms.TextBox();
            this.lblHost = new System.Windows.Forms.Label();
            this.txtHost = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.chkSecure = new System.Windows.Forms.CheckBox();
            this.butHost = new System.Windows.Forms.Button();
            this.butJoin = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblNick
            // 
            this.lblNick.Location = new System.Drawing.Point(8, 11);
            this.lblNick.Name = "lblNick";
            this.lblNick.Size = new System.Drawing.Size(64, 16);
            this.lblNick.Text = "Nickname";
            // 
            // txtNick
            // 
            this.txtNick.Location = new System.Drawing.Point(80, 8);
            this.txtNick.Name = "txtNick";
            this.txtNick.Size = new System.Drawing.Size(144, 20);
            this.txtNick.TabIndex = 0;
            this.txtNick.Text = "Player";
            // 
            // lblHost
            // 
            this.lblHost.Location = new System.Drawing.Point(8, 37);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(64, 16);
            this.lblHost.Text = "Host";
            // 
            // txtHost
            // 
            this.txtHost.Location = new System.Drawing.Point(80, 34);
            this.txtHost.Name = "txtHost";
            this.txtHost.Size = new System.Drawing.Size(144, 20);
            this.txtHost.TabIndex = 1;
            this.txtHost.Text = "localhost";
            // 
            // lblPort
            // 
            this.lblPort.Location = new System.Drawing.Point(8, 63);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(64, 16);
            this.lblPort.Text = "Port";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(80, 60);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(56, 20);
            this.txtPort.TabIndex = 2;
            this.txtPort.Text = "7777";
            // 
            // chkSecure
            // 
            this.chkSecure.Location = new System.Drawing.Point(144, 60);
            this.chkSecure.Name = "chkSecure";
            this.chkSecure.Size = new System.Drawing.Size(80, 20);
            this.chkSecure.TabIndex = 3;
            this.chkSecure.Text = "Secure";
            // 
            // butHost
            // 
            this.butHost.Location = new System.Drawing.Point(80, 90);
            this.butHost.Name = "butHost";
            this.butHost.Size = new System.Drawing.Size(68, 23);
            this.butHost.TabIndex = 4;
            this.butHost.Text = "&Host";
            this.butHost.Click += new System.EventHandler(this.butHost_Click);
            // 
            // butJoin
            // 
            this.butJoin.Location = new System.Drawing.Point(156, 90);
            this.butJoin.Name = "butJoin";
            this.butJoin.Size = new System.Drawing.Size(68, 23);
            this.butJoin.TabIndex = 5;
            this.butJoin.Text = "&Join";
            this.butJoin.Click += new System.EventHandler(this.butJoin_Click);
            // 
            // Multiplayer
            // 
            this.ClientSize = new System.Drawing.Size(236, 124);
            this.Controls.Add(this.butJoin);
            this.Controls.Add(this.butHost);
            this.Controls.Add(this.chkSecure);
            this.Controls.Add(this.txtPort);
            this.Controls.Add(this.lblPort);
            this.Controls.Add(this.txtHost);
            this.Controls.Add(this.lblHost);
            this.Controls.Add(this.txtNick);
            this.Controls.Add(this.lblNick);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Multiplayer";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Multiplayer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Listens on the port on all addresses; every suite that connects is handed to
        /// GameSuite.Register.
        /// </summary>
        private void butHost_Click(object sender, System.EventArgs e)
        {
            int port;
            if (!ReadPort(out port))
                return;
            try
            {
                // A port outside 0 to 65535, such as 70000, passes ReadPort but is rejected here,
                // and a port already in use fails at Start; both cases end in the catch.
                TcpListener listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                // server is set only after Start succeeds, so GameSuite never sees a listener that
                // failed to start.
                server = listener;
            }
            catch (Exception ex)
            {
                Report("Could not host on port " + port + ": " + ex.Message);
                return;
            }
            // A background thread, so waiting for clients does not keep the program alive after
            // Exit.
            System.Threading.Thread acceptThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.Accept));
            acceptThread.Name = "accept clients";
            acceptThread.IsBackground = true;
            acceptThread.Start();
            GameSuite.Log("Hosting on port " + port + ".");
            DialogResult = DialogResult.OK;
        }

        private void Accept()
        {
            while (true)
            {
                // Blocks until a suite connects; the loop itself has no exit.
                TcpClient client = server.AcceptTcpClient();
                GameSuite.Register(client);
                GameSuite.Log("A client connected from " + client.Client.RemoteEndPoint + ".");
            }
        }

        /// <summary>
        /// Connects to a hosting suite. c stays null when the host cannot be found or the
        /// connection fails.
        /// </summary>
        private void butJoin_Click(object sender, System.EventArgs e)
        {
            int port;
            if (!ReadPort(out port))
                return;
            // Starting at null lets a throwing constructor reach the same failure branch as a
            // Client that is not Connected.
            Client joined = null;
            try
            {
                joined = new Client(txtHost.Text, port, txtNick.Text, chkSecure.Checked);
            }
            catch (Exception)
            {
                // Dns throws when the host cannot be found.
            }
            if ((joined == null) || !joined.Connected)
            {
                Report("Could not connect to " + txtHost.Text + " on port " + port + ".");
                return;
            }
            c = joined;
            GameSuite.Log("Connected to " + txtHost.Text + " on port " + port + ".");
            DialogResult = DialogResult.OK;
        }

        private bool ReadPort(out int port)
        {
            // Only the number format is checked: "-1" or "70000" is accepted here and left to
            // later steps to reject.
            if (int.TryParse(txtPort.Text, out port))
                return true;
            Report("The port must be a number.");
            return false;
        }

        private void Report(string msg)
        {
            GameSuite.Log(msg);
            MessageBox.Show(msg, "Multiplayer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}

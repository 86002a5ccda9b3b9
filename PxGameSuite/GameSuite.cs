/*
 * Runs the launcher window for the Pente and Spot games. The window has no border, its shape is
 * cut from its background image by BitmapToRegion, its look comes from folders under "skins", and
 * its skin and position are saved in Settings.cfg between runs. A background thread polls the
 * registered clients and the multiplayer connection every 250 ms and raises the static multiEvent
 * with each message. Those messages reach ReceiveClientData and the handler of every open game
 * window. A "start pente" or "start spot" message opens the matching game on the window's thread,
 * and the game buttons send those messages themselves when a server or client connection exists.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using LordeZa;
using PxPente;
using PxSpot;
using BitmapToRegion;

namespace PxGameSuite
{
    public class GameSuite : System.Windows.Forms.Form
    {
        /// <summary>
        /// GameSuite_MouseDown sends these two together to tell Windows that the left button went
        /// down on the caption, so the borderless form can be dragged by its background.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HTCAPTION = 0x2;
        private System.Windows.Forms.Button butSpot;
        private System.Windows.Forms.Label lblOptions;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblView;
        private System.Windows.Forms.ContextMenuStrip cmView;
        private System.Windows.Forms.ToolStripMenuItem menuViewLog;
        private System.Windows.Forms.ToolStripMenuItem menuViewAbout;
        private System.Windows.Forms.ContextMenuStrip cmOptions;
        private System.Windows.Forms.ToolStripMenuItem menuOptionsMultiplayer;
        private System.Windows.Forms.ToolStripMenuItem menuOptionsSkin;
        private System.Windows.Forms.Button butPente;
        private System.Windows.Forms.Button butExit;
        /// <summary>
        /// Dispose sets this flag, and CheckInput loops until it becomes true.
        /// </summary>
        private bool exit;
        private Multiplayer mp;
        /// <summary>
        /// Static so that Log can be called without an instance; every entry ends with CRLF.
        /// </summary>
        private static string log;
        /// <summary>
        /// Holds the connections added by Register. Every read or change of the list takes a lock
        /// on the list itself.
        /// </summary>
        private static ArrayList clients;
        private Pente pente;
        private Spot spot;
        /// <summary>
        /// Holds the folder name under "skins" of the last skin loaded from disk. SaveSettings
        /// writes it and SetButtonImage uses it to find the button images; it stays null while only
        /// the built-in skin has been loaded.
        /// </summary>
        private string loadedSkin;
        /// <summary>
        /// While this is false, SetButtonImage does nothing, so standard buttons keep their look on
        /// mouse events.
        /// </summary>
        private bool skinnedButtons;
        /// <summary>
        /// This is a relative path, so the file is read and written in the working directory.
        /// </summary>
        private string settingsFile;
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        /// <summary>
        /// Exposes the static log text to the log viewer.
        /// </summary>
        public string LogData
        {
            get { return log; }
        }
        /// <summary>
        /// Input and the CheckInput background thread raise this event. Handlers run on the raising
        /// thread, so any handler that touches controls must move the work to the window's thread.
        /// </summary>
        public static event iMulti.ReceiveData multiEvent;

        /// <summary>
        /// LoadSettings runs after InitializeComponent so that the skin and position apply to
        /// controls that already exist. ReceiveClientData is subscribed before the polling thread
        /// starts because CheckInput raises multiEvent without a null check and would throw if no
        /// handler were attached.
        /// </summary>
        public GameSuite()
        {
            InitializeComponent();
            exit = false;
            log = "";
            settingsFile = "Settings.cfg";
            LoadSettings();
            clients = new ArrayList();
            mp = new Multiplayer();
            Log("PxGameSuite launched successfully.");
            GameSuite.multiEvent += new iMulti.ReceiveData(this.ReceiveClientData);
            System.Threading.Thread checkInputThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.CheckInput));
            checkInputThread.Name = "check for socket input";
            checkInputThread.Start();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Stops the polling loop. The thread may still finish its current pass, including its
            // 250 ms sleep.
            exit = true;
            lock (clients)
            {
                foreach (Client c in clients)
                {
                    c.Send("close");
                }
            }
            if ((mp != null) && (mp.c != null) && (mp.c.Alive))
                mp.c.Send("close");
            // Dispose runs when the using block in Main ends, so any path that ends
            // Application.Run saves the position and skin.
            SaveSettings();
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GameSuite));
            this.butPente = new System.Windows.Forms.Button();
            this.butExit = new System.Windows.Forms.Button();
            this.butSpot = new System.Windows.Forms.Button();
            this.lblOptions = new System.Windows.Forms.Label();
            this.lblView = new System.Windows.Forms.Label();
            this.cmView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuViewLog = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.cmOptions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuOptionsMultiplayer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuOptionsSkin = new System.Windows.Forms.ToolStripMenuItem();
            this.cmView.SuspendLayout();
            this.cmOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // butPente
            // 
            this.butPente.BackColor = System.Drawing.SystemColors.Control;
            this.butPente.Location = new System.Drawing.Point(8, 64);
            this.butPente.Name = "butPente";
            this.butPente.Size = new System.Drawing.Size(48, 23);
            this.butPente.TabIndex = 0;
            this.butPente.Text = "&Pente";
            this.butPente.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.butPente.UseVisualStyleBackColor = true;
            this.butPente.MouseLeave += new System.EventHandler(this.butPente_MouseLeave);
            this.butPente.Click += new System.EventHandler(this.butPente_Click);
            this.butPente.MouseDown += new System.Windows.Forms.MouseEventHandler(this.butPente_MouseDown);
            this.butPente.MouseEnter += new System.EventHandler(this.butPente_MouseEnter);
            this.butPente.MouseUp += new System.Windows.Forms.MouseEventHandler(this.butPente_MouseUp);
            // 
            // butExit
            // 
            this.butExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butExit.Location = new System.Drawing.Point(200, 96);
            this.butExit.Name = "butExit";
            this.butExit.Size = new System.Drawing.Size(40, 23);
            this.butExit.TabIndex = 1;
            this.butExit.Text = "E&xit";
            this.butExit.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.butExit.MouseLeave += new System.EventHandler(this.butExit_MouseLeave);
            this.butExit.Click += new System.EventHandler(this.butExit_Click);
            this.butExit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.butExit_MouseDown);
            this.butExit.MouseEnter += new System.EventHandler(this.butExit_MouseEnter);
            this.butExit.MouseUp += new System.Windows.Forms.MouseEventHandler(this.butExit_MouseUp);
            // 
            // butSpot
            // 
            this.butSpot.BackColor = System.Drawing.SystemColors.Control;
            this.butSpot.Location = new System.Drawing.Point(64, 64);
            this.butSpot.Name = "butSpot";
            this.butSpot.Size = new System.Drawing.Size(48, 23);
            this.butSpot.TabIndex = 2;
            this.butSpot.Text = "&Spot";
            this.butSpot.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.butSpot.UseVisualStyleBackColor = true;
            this.butSpot.MouseLeave += new System.EventHandler(this.butSpot_MouseLeave);
            this.butSpot.Click += new System.EventHandler(this.butSpot_Click);
            this.butSpot.MouseDown += new System.Windows.Forms.MouseEventHandler(this.butSpot_MouseDown);
            this.butSpot.MouseEnter += new System.EventHandler(this.butSpot_MouseEnter);
            this.butSpot.MouseUp += new System.Windows.Forms.MouseEventHandler(this.butSpot_MouseUp);
            // 
            // lblOptions
            // 
            this.lblOptions.BackColor = System.Drawing.Color.Transparent;
            this.lblOptions.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblOptions.ForeColor = System.Drawing.Color.White;
            this.lblOptions.Location = new System.Drawing.Point(8, 40);
            this.lblOptions.Name = "lblOptions";
            this.lblOptions.Size = new System.Drawing.Size(45, 16);
            this.lblOptions.TabIndex = 3;
            this.lblOptions.Text = "&Options";
            this.lblOptions.Click += new System.EventHandler(this.lblOptions_Click);
            // 
            // lblView
            // 
            this.lblView.BackColor = System.Drawing.Color.Transparent;
            this.lblView.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblView.ForeColor = System.Drawing.Color.White;
            this.lblView.Location = new System.Drawing.Point(64, 40);
            this.lblView.Name = "lblView";
            this.lblView.Size = new System.Drawing.Size(35, 16);
            this.lblView.TabIndex = 4;
            this.lblView.Text = "&View";
            this.lblView.Click += new System.EventHandler(this.lblView_Click);
            // 
            // cmView
            // 
            this.cmView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuViewLog,
            this.menuViewAbout});
            this.cmView.Name = "cmView";
            this.cmView.Size = new System.Drawing.Size(115, 48);
            // 
            // menuViewLog
            // 
            this.menuViewLog.Name = "menuViewLog";
            this.menuViewLog.Size = new System.Drawing.Size(114, 22);
            this.menuViewLog.Text = "&Log";
            this.menuViewLog.Click += new System.EventHandler(this.menuViewLog_Click);
            // 
            // menuViewAbout
            // 
            this.menuViewAbout.Name = "menuViewAbout";
            this.menuViewAbout.Size = new System.Drawing.Size(114, 22);
            this.menuViewAbout.Text = "&About";
            this.menuViewAbout.Click += new System.EventHandler(this.menuViewAbout_Click);
            // 
            // cmOptions
            // 
            this.cmOptions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuOptionsMultiplayer,
            this.menuOptionsSkin});
            this.cmOptions.Name = "cmOptions";
            this.cmOptions.Size = new System.Drawing.Size(145, 48);
            // 
            // menuOptionsMultiplayer
            // 
            this.menuOptionsMultiplayer.Image = ((System.Drawing.Image)(resources.GetObject("menuOptionsMultiplayer.Image")));
            this.menuOptionsMultiplayer.Name = "menuOptionsMultiplayer";
            this.menuOptionsMultiplayer.Size = new System.Drawing.Size(144, 22);
            this.menuOptionsMultiplayer.Text = "Multiplayer";
            this.menuOptionsMultiplayer.Click += new System.EventHandler(this.menuOptionsMultiplayer_Click);
            // 
            // menuOptionsSkin
            // 
            this.menuOptionsSkin.Name = "menuOptionsSkin";
            this.menuOptionsSkin.Size = new System.Drawing.Size(144, 22);
            this.menuOptionsSkin.Text = "Change Skin";
            // 
            // GameSuite
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(253, 134);
            this.Controls.Add(this.lblView);
            this.Controls.Add(this.lblOptions);
            this.Controls.Add(this.butSpot);
            this.Controls.Add(this.butExit);
            this.Controls.Add(this.butPente);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GameSuite";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "PX Game Suite";
            this.TransparencyKey = System.Drawing.Color.Magenta;
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GameSuite_MouseDown);
            this.cmView.ResumeLayout(false);
            this.cmOptions.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Once Run returns, the using block disposes the form, which sends the "close"
            // messages and writes Settings.cfg.
            using (GameSuite suite = new GameSuite())
                Application.Run(suite);
            return;
        }
        /// <summary>
        /// Reads the "skin &lt;name&gt;" and "pos &lt;x&gt;,&lt;y&gt;" lines and ignores other
        /// lines. A missing file or a missing entry falls back to the default skin or to the
        /// centred position.
        /// </summary>
        private void LoadSettings()
        {
            bool skinLoaded = false;
            bool locSet = false;
            if (!File.Exists(settingsFile))
            {
                SetDefaultPosition();
                LoadSkin("default");
                return;
            }
            string[] content = File.ReadAllLines(settingsFile);
            foreach (string line in content)
            {
                if (line.StartsWith("skin "))
                {
                    skinLoaded = true;
                    // LoadSkin can change the form's size. SaveSettings writes the pos line before
                    // the skin line, so the position check below runs against the size in effect
                    // before the saved skin is applied.
                    LoadSkin(line.Substring(line.IndexOf(" ") + 1));
                }
                if (line.StartsWith("pos "))
                {
                    locSet = true;
                    string loc = line.Substring(line.IndexOf(" ") + 1);
                    // The line "pos 100,200" gives loc "100,200" and then Point(100, 200).
                    Point location = new Point(Convert.ToInt32(loc.Substring(0, loc.IndexOf(","))), Convert.ToInt32(loc.Substring(loc.IndexOf(",") + 1)));
                    // Only the right and bottom edges are checked against the primary screen's
                    // working area. A position that would push the window past either edge is
                    // replaced by the centred one.
                    if ((location.X + this.Width > Screen.PrimaryScreen.WorkingArea.Width) || (location.Y + this.Height > Screen.PrimaryScreen.WorkingArea.Height))
                    {
                        SetDefaultPosition();
                    }
                    else
                        this.Location = location;
                }
            }
            if (!skinLoaded)
                LoadSkin("default");
            if (!locSet)
                SetDefaultPosition();
            return;
        }
        private void SetDefaultPosition()
        {
            // Centres the form in the primary working area. For example, a 1920x1040 area and the
            // 253x134 form give (960 - 126, 520 - 67) = (834, 453).
            Location = new Point((Screen.PrimaryScreen.WorkingArea.Width / 2) - (this.Width / 2), (Screen.PrimaryScreen.WorkingArea.Height / 2) - (this.Height / 2));
        }
        private void SaveSettings()
        {
            // When only the built-in skin has been loaded, loadedSkin is null and the line is
            // written as "skin " with nothing after it.
            string[] content = { "pos " + Location.X + "," + Location.Y, "skin " + loadedSkin };
            File.WriteAllLines(settingsFile, content);
        }
        /// <summary>
        /// Maps the &amp;-marked letters of Options, View, Exit, Pente and Spot to their click
        /// handlers, checked in that order with the first match winning. The null sender makes the
        /// game buttons start a local game rather than one for a remote client.
        /// </summary>
        protected override bool ProcessMnemonic(char charCode)
        {
            if (Control.IsMnemonic(charCode, lblOptions.Text))
            {
                lblOptions_Click(null, EventArgs.Empty);
                return true;
            }
            if (Control.IsMnemonic(charCode, lblView.Text))
            {
                lblView_Click(null, EventArgs.Empty);
                return true;
            }
            if (Control.IsMnemonic(charCode, butExit.Text))
            {
                butExit_Click(null, EventArgs.Empty);
                return true;
            }
            if (Control.IsMnemonic(charCode, butPente.Text))
            {
                butPente_Click(null, EventArgs.Empty);
                return true;
            }
            if (Control.IsMnemonic(charCode, butSpot.Text))
            {
                butSpot_Click(null, EventArgs.Empty);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Appends a line to the application log.
        /// </summary>
        public static void Log(string msg)
        {
            log += msg + "\r\n";
        }
        public static void Input(Client con, string msg)
        {
            // Raises multiEvent on the caller's thread with a message from the given connection.
            multiEvent(con, msg);
        }
        public void ReceiveClientData(Client con, string msg)
        {
            // Only "start " messages are acted on here; other messages reach the game windows
            // through their own handlers.
            if (msg.StartsWith("start "))
            {
                // The polling thread hands the start to the window's own thread, which opens the game.
                if (InvokeRequired)
                {
                    BeginInvoke(new iMulti.ReceiveData(this.ReceiveClientData), con, msg);
                    return;
                }
                // The connection is passed as the sender, so the game is set up against the client
                // that asked for it.
                if (msg.EndsWith(" pente"))
                    butPente_Click(con, EventArgs.Empty);
                else if (msg.EndsWith(" spot"))
                    butSpot_Click(con, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Wraps the socket in a Client and adds it under the list lock, so the polling thread
        /// never sees the list while it is changing.
        /// </summary>
        public static void Register(TcpClient c)
        {
            lock (clients)
                clients.Add(new Client(c));
        }
        private void CheckInput()
        {
            // Dead clients are collected here and removed after the foreach, because removing from
            // an ArrayList while enumerating it throws.
            ArrayList removeClients = new ArrayList();
            while (!exit)
            {
                // check client connections for incoming data; Register and Dispose take the same
                // lock, so the list does not change while it is enumerated
                lock (clients)
                {
                    foreach (Client cl in clients)
                    {
                        if (cl.Connected && cl.Pending)
                        {
                            // Handlers run on this background thread while the clients lock is
                            // held. ReceiveClientData returns at once by posting its work to the
                            // window's thread.
                            multiEvent(cl, cl.GetData());
                        }
                        if (!cl.Alive)
                        {
                            // A dead client is reported to the handlers once as "err disconnected"
                            // and then dropped from the list.
                            multiEvent(cl, "err disconnected");
                            removeClients.Add(cl);
                        }
                    }
                    if (removeClients.Count > 0)
                    {
                        foreach (Client cl in removeClients)
                            clients.Remove(cl);
                        removeClients.Clear();
                    }
                }
                // check multiplayer server connection for incoming data
                if ((mp.c != null) && mp.c.Connected)
                {
                    if (mp.c.Pending)
                    {
                        multiEvent(mp.c, mp.c.GetData());
                    }
                    if (!mp.c.Alive)
                    {
                        multiEvent(mp.c, "err disconnected");
                        // Clearing Connected stops this connection from being polled again, so its
                        // disconnect is reported only once.
                        mp.c.Connected = false;
                    }
                }
                Application.DoEvents();
                // This sets the polling interval, so a message can wait up to 250 ms before the
                // handlers see it.
                System.Threading.Thread.Sleep(250);
            }
            return;
        }
        /// <summary>
        /// Applies the built-in skin. It restores the designer size, loads the embedded background
        /// and cuts the form's shape from it using the magenta TransparencyKey set in
        /// InitializeComponent. Button styles, skinnedButtons and loadedSkin are left as they were.
        /// </summary>
        private void LoadSkin()
        {
            Size = new Size(253, 134);
            BackgroundImage = Image.FromStream(this.GetType().Assembly.GetManifestResourceStream("PxGameSuite.Images.MainForm.png"));
            Region = BitmapToRegion.BitmapToRegion.Convert((Bitmap)this.BackgroundImage, TransparencyKey, TransparencyMode.ColorKeyTransparent);
        }
        /// <summary>
        /// Applies skins/&lt;name&gt;/&lt;name&gt;.cfg and skins/&lt;name&gt;/MainForm.png. If
        /// either file is missing, or any step throws, it writes a log entry and uses the built-in
        /// skin instead.
        /// </summary>
        private void LoadSkin(string name)
        {
            try
            {
                // check for the config file - if found then load it
                if (!(File.Exists(Path.Combine("skins", name, name + ".cfg")) && File.Exists(Path.Combine("skins", name, "MainForm.png"))))
                {
                    Log("Required files " + name + ".cfg and MainForm.png not found in theme directory.");
                    LoadSkin();
                    return;
                }
                string[] lines = File.ReadAllLines(Path.Combine("skins", name, name + ".cfg"));
                foreach (string line in lines)
                {
                    // Each config line has the form "<key> <value>". For example, "button1 8,64"
                    // moves the Pente button to (8, 64), and "size 300,150" makes the form
                    // 300x150. Keys the switch does not list are ignored.
                    string content = line.Substring(line.IndexOf(" ") + 1);
                    // In a line with no space, IndexOf returns -1, so Substring throws and the
                    // catch switches to the built-in skin. Positions already applied from earlier
                    // lines stay as they are.
                    switch (line.Substring(0, line.IndexOf(" ")))
                    {
                        case "size":
                            Point loc = ReadConfigLoc(content);
                            this.Size = new Size(loc);
                            break;
                        case "button1":
                            loc = ReadConfigLoc(content);
                            butPente.Location = loc;
                            break;
                        case "button2":
                            loc = ReadConfigLoc(content);
                            butSpot.Location = loc;
                            break;
                        case "buttonX":
                            loc = ReadConfigLoc(content);
                            butExit.Location = loc;
                            break;
                        case "menuOptions":
                            loc = ReadConfigLoc(content);
                            lblOptions.Location = loc;
                            break;
                        case "menuView":
                            loc = ReadConfigLoc(content);
                            lblView.Location = loc;
                            break;
                        case "buttonTextColor":
                            // Color.FromName takes a known colour name such as "White".
                            butPente.ForeColor = Color.FromName(content);
                            butSpot.ForeColor = Color.FromName(content);
                            butExit.ForeColor = Color.FromName(content);
                            break;
                    }
                }
                // The previous background is disposed before the new one replaces it.
                this.BackgroundImage.Dispose();
                // load background
                BackgroundImage = Image.FromFile(Path.Combine("skins", name, "MainForm.png"));
                Region = BitmapToRegion.BitmapToRegion.Convert((Bitmap)this.BackgroundImage, TransparencyKey, BitmapToRegion.TransparencyMode.ColorKeyTransparent);
                // This is set only after the background and shape have loaded, so Settings.cfg
                // records a skin whose main image loaded.
                loadedSkin = name;
                // if no button images then use regular style
                if ((File.Exists(Path.Combine("skins", name, "button_n.png"))) && (File.Exists(Path.Combine("skins", name, "button_o.png"))) && (File.Exists(Path.Combine("skins", name, "button_d.png"))))
                {
                    // All three images must exist: button_n, button_o and button_d are the images
                    // set on mouse leave, mouse enter and mouse down. skinnedButtons is set first
                    // because SetButtonImage does nothing while it is false.
                    skinnedButtons = true;
                    butPente.FlatAppearance.BorderSize = 0;
                    butPente.FlatStyle = FlatStyle.Flat;
                    butSpot.FlatAppearance.BorderSize = 0;
                    butSpot.FlatStyle = FlatStyle.Flat;
                    butExit.FlatAppearance.BorderSize = 0;
                    butExit.FlatStyle = FlatStyle.Flat;
                    SetButtonImage(butPente, "n");
                    SetButtonImage(butSpot, "n");
                    SetButtonImage(butExit, "n");
                }
                else
                {
                    // Without all three images, the buttons go back to the standard style and
                    // their full rectangular shape.
                    skinnedButtons = false;
                    SetButtonStandard(butPente);
                    SetButtonStandard(butSpot);
                    SetButtonStandard(butExit);
                }
                return;
            }
            catch (Exception)
            {
                Log("Error loading skin: " + name + ". Switching to built-in skin.");
                LoadSkin();
            }
        }
        private void SetButtonStandard(Button b)
        {
            b.FlatStyle = FlatStyle.Standard;
            b.FlatAppearance.BorderSize = 1;
            b.BackgroundImage = null;
            // Clearing Region makes the whole button rectangle clickable again.
            b.Region = null;
        }
        private Point ReadConfigLoc(string args)
        {
            // The argument "200,96" gives Point(200, 96). A value without a comma throws, which
            // the try in LoadSkin catches.
            return new Point(Convert.ToInt32(args.Substring(0, args.IndexOf(","))), Convert.ToInt32(args.Substring(args.IndexOf(",") + 1)));
        }
        private void SetButtonImage(Button b, string s)
        {
            if (skinnedButtons)
            {
                // The replaced image and region are disposed once the new ones are set.
                Image oldImage = b.BackgroundImage;
                Region oldRegion = b.Region;
                // Loads skins/<loadedSkin>/button_<s>.png and shapes the button with the same
                // colour key as the form.
                b.BackgroundImage = Image.FromFile(Path.Combine("skins", loadedSkin, "button_" + s + ".png"));
                b.Region = BitmapToRegion.BitmapToRegion.Convert((Bitmap)b.BackgroundImage, TransparencyKey, BitmapToRegion.TransparencyMode.ColorKeyTransparent);
                if (oldImage != null)
                    oldImage.Dispose();
                if (oldRegion != null)
                    oldRegion.Dispose();
            }
        }
        private void butPente_MouseEnter(object sender, System.EventArgs e)
        {
            SetButtonImage(butPente, "o");
        }
        private void butPente_MouseLeave(object sender, System.EventArgs e)
        {
            SetButtonImage(butPente, "n");
        }
        private void butPente_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SetButtonImage(butPente, "d");
        }
        /// <summary>
        /// Chooses the image after the button is released. e.X and e.Y are relative to the button,
        /// so a point inside the region's bounding box shows the "o" image and a point outside it
        /// shows "n".
        /// </summary>
        private void butPente_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Standard buttons have no region, so they fall straight back to the "n" call.
            if (butPente.Region != null)
            {
                using (Graphics g = CreateGraphics())
                    if (butPente.Region.GetBounds(g).Contains(e.X, e.Y))
                        SetButtonImage(butPente, "o");
                    else
                        SetButtonImage(butPente, "n");
            }
            else
                SetButtonImage(butPente, "n");
        }
        private void butSpot_MouseEnter(object sender, System.EventArgs e)
        {
            SetButtonImage(butSpot, "o");
        }

        private void butSpot_MouseLeave(object sender, System.EventArgs e)
        {
            SetButtonImage(butSpot, "n");
        }

        private void butSpot_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SetButtonImage(butSpot, "d");
        }

        private void butSpot_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (butSpot.Region != null)
            {
                using (Graphics g = CreateGraphics())
                    if (butSpot.Region.GetBounds(g).Contains(e.X, e.Y))
                        SetButtonImage(butSpot, "o");
                    else
                        SetButtonImage(butSpot, "n");
            }
            else
                SetButtonImage(butSpot, "n");
        }
        private void butExit_MouseEnter(object sender, System.EventArgs e)
        {
            SetButtonImage(butExit, "o");
        }

        private void butExit_MouseLeave(object sender, System.EventArgs e)
        {
            SetButtonImage(butExit, "n");
        }

        private void butExit_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            SetButtonImage(butExit, "d");
        }

        private void butExit_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (butExit.Region != null)
            {
                using (Graphics g = CreateGraphics())
                    if (butExit.Region.GetBounds(g).Contains(e.X, e.Y))
                        SetButtonImage(butExit, "o");
                    else
                        SetButtonImage(butExit, "n");
            }
            else
                SetButtonImage(butExit, "n");
        }
        private void butExit_Click(object sender, System.EventArgs e)
        {
            // close the application
            Application.Exit();
        }

        /// <summary>
        /// Keeps at most one Pente window open at a time. A Client sender means ReceiveClientData
        /// passed on a remote start. Otherwise a running server plays its first registered client,
        /// and a connection to a server sends "start pente" so the other side opens its own window
        /// through ReceiveClientData.
        /// </summary>
        private void butPente_Click(object sender, System.EventArgs e)
        {
            if ((pente != null) && (pente.Visible))
                return;
            pente = new Pente();
            // Each new game instance adds its own handler to the static event, and takes it off
            // when its window closes.
            iMulti.ReceiveData handler = new iMulti.ReceiveData(pente.ReceiveInput);
            GameSuite.multiEvent += handler;
            pente.FormClosed += delegate { GameSuite.multiEvent -= handler; };
            if ((sender != null) && (sender.GetType() == typeof(Client)))
            {
                // The second argument tells the game whether this instance is running a server.
                pente.MultiplayerSetup((Client)sender, mp.server != null);
                pente.Show();
            }
            else if (mp != null)
            {
                if (mp.server != null)
                {
                    // server-local game
                    Client c = null;
                    // Only the first client in the list becomes the opponent.
                    lock (clients)
                    {
                        if (clients.Count > 0)
                            c = (Client)clients[0];
                    }
                    // With no client the player may still play alone. Answering No returns before
                    // the window is shown.
                    if (c == null)
                    {
                        // ask to play a local game without client connection
                        if (MessageBox.Show("You have started a server but currently have no clients connected.\r\nWould you like to play without a remote client?", "No client connected", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            return;
                    }
                    else
                    {
                        // start local gamme with a client present
                        c.Send("start pente");
                        pente.MultiplayerSetup(c, true);
                    }
                }
                else if (mp.c != null)
                {
                    // client-local game
                    mp.c.Send("start pente");
                    pente.MultiplayerSetup(mp.c, false);
                }
                // The window is shown here in every case under this branch, including a plain
                // local game when there is neither a server nor a connection.
                pente.Show();
            }
            else
            {
                // standard game
                pente.Show();
            }
        }

        private void GameSuite_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Releases the mouse capture and then passes a left-button press on the form to
            // Windows as a caption click, which drags the borderless window.
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        private void butSpot_Click(object sender, System.EventArgs e)
        {
            // Follows the same flow as butPente_Click, but for a Spot window and with "start spot"
            // as the message.
            if ((spot != null) && (spot.Visible))
                return;
            spot = new Spot();
            iMulti.ReceiveData handler = new iMulti.ReceiveData(spot.ReceiveInput);
            GameSuite.multiEvent += handler;
            spot.FormClosed += delegate { GameSuite.multiEvent -= handler; };
            if ((sender != null) && (sender.GetType() == typeof(Client)))
            {
                spot.MultiplayerSetup((Client)sender, mp.server != null);
                spot.Show();
            }
            else if (mp != null)
            {
                if (mp.server != null)
                {
                    // server-local game
                    Client c = null;
                    lock (clients)
                    {
                        if (clients.Count > 0)
                            c = (Client)clients[0];
                    }
                    if (c == null)
                    {
                        // ask to play a local game without client connection
                        if (MessageBox.Show("You have started a server but currently have no clients connected.\r\nWould you like to play without a remote client?", "No client connected", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                            return;
                    }
                    else
                    {
                        // start local gamme with a client present
                        c.Send("start spot");
                        spot.MultiplayerSetup(c, true);
                    }
                }
                else if (mp.c != null)
                {
                    // client-local game
                    mp.c.Send("start spot");
                    spot.MultiplayerSetup(mp.c, false);
                }
                spot.Show();
            }
            else
            {
                //standard game
                spot.Show();
            }
        }

        private void lblOptions_Click(object sender, System.EventArgs e)
        {
            // Rebuilds the skin submenu every time the menu opens, so folders added or removed
            // while the program runs are picked up. A folder is listed when it holds <folder>.cfg
            // and MainForm.png, the same two files LoadSkin requires.
            int skinCount = 0;
            menuOptionsSkin.DropDownItems.Clear();
            if (Directory.Exists("skins"))
            {
                foreach (string dir in Directory.GetDirectories("skins"))
                {
                    if (File.Exists(Path.Combine(dir, Path.GetFileName(dir) + ".cfg")) && File.Exists(Path.Combine(dir, "MainForm.png")))
                    {
                        string name = null;
                        string[] content = File.ReadAllLines(Path.Combine(dir, Path.GetFileName(dir) + ".cfg"));
                        // The last "name " line in the file wins. Without one, the path returned
                        // by GetDirectories, such as skins\<folder>, is shown instead.
                        foreach (string s in content)
                            if (s.StartsWith("name "))
                                name = s.Substring(s.IndexOf(" ") + 1);
                        if (name == null)
                            name = dir;
                        skinCount++;
                        // The item keeps the folder's name, which LoadSkin reads, in its Tag.
                        menuOptionsSkin.DropDownItems.Add(name, null, new EventHandler(this.menuOptionsSkin_Click)).Tag = Path.GetFileName(dir);
                    }
                }
            }
            // A disabled placeholder item is shown when no folder qualifies.
            if (skinCount == 0)
            {
                menuOptionsSkin.DropDownItems.Add("- No skins available");
                menuOptionsSkin.DropDownItems[0].Enabled = false;
            }
            // Opens the menu just below the label.
            cmOptions.Show(lblOptions, new Point(0, lblOptions.Height));
        }

        private void menuOptionsSkin_Click(object sender, System.EventArgs e)
        {
            if (sender.GetType() == typeof(ToolStripMenuItem))
            {
                ToolStripMenuItem item = (ToolStripMenuItem)sender;
                Log("Loading skin " + item.Text);
                // The Tag holds the folder that the item was listed for; the text is the skin's name.
                LoadSkin((string)item.Tag);
            }
        }
        private void menuViewLog_Click(object sender, EventArgs e)
        {
            // Shows the log as it is at this moment; entries added later do not appear in a viewer
            // that is already open. The caret moves to the start so the oldest entries are
            // visible.
            Log l = new Log();
            l.txtLog.Text = LogData;
            l.txtLog.SelectionStart = 0;
            l.txtLog.SelectionLength = 0;
            l.txtLog.ScrollToCaret();
            l.Show();
        }

        private void lblView_Click(object sender, System.EventArgs e)
        {
            cmView.Show(lblView, new Point(0, lblView.Height));
        }

        private void menuOptionsMultiplayer_Click(object sender, EventArgs e)
        {
            // The dialog is modal, so this window waits until the multiplayer dialog closes.
            mp.ShowDialog(this);
        }

        private void menuViewAbout_Click(object sender, EventArgs e)
        {
            About a = new About();
            a.ShowDialog(this);
        }
    }
}

/*
 * Drives the PxGameSuite window end to end: startup placement and the built-in skin, saving the
 * position to Settings.cfg, the log viewer, opening games, multiplayer hosting and joining, and
 * loading skins from a skins folder. Each test starts a suite through Start in a fresh temp
 * folder, which becomes the current directory, so the suite's settings and skins are read and
 * written there. Handlers and private fields are reached by reflection through Ui. Asynchronous
 * effects are awaited with Ui.Until, which pumps window messages while it waits. MakeSkin writes
 * skin folders whose colours let Face tell which button image is showing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using LordeZa;
using PxGameSuite;
using PxPente;
using Xunit;

namespace Tests
{
    public class SuiteTests
    {
        /// <summary>
        /// Starts the suite as Main does, in the given folder. The handlers that suites of earlier
        /// tests left on the static multiEvent are dropped first.
        /// </summary>
        private static GameSuite Start(string dir)
        {
            // Settings.cfg and the skins folder are found relative to this directory, as the
            // tests' relative reads show, so it must be set before the suite is built.
            Directory.SetCurrentDirectory(dir);
            // Clearing must come before the constructor adds the new suite's own handler; the
            // single-handler check after a game closes counts on that one entry.
            typeof(GameSuite).GetField("multiEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameSuite suite = new GameSuite();
            suite.Show();
            // Pumps the messages queued by Show before the test reads the form.
            Application.DoEvents();
            return suite;
        }

        private static string NewFolder()
        {
            // A new, empty folder with no Settings.cfg and no skins, so the suite falls back to
            // its defaults.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static Point Centre()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // 253×134 is the built-in skin's size, and integer halves give 126 and 67, so a
            // 1920×1040 working area puts the window at (834, 453).
            return new Point(area.Width / 2 - 253 / 2, area.Height / 2 - 134 / 2);
        }

        [Fact]
        public void StartsCentredWithTheBuiltInSkin()
        {
            using (GameSuite suite = Start(NewFolder()))
            {
                Assert.Equal(Centre(), suite.Location);
                Assert.Equal(new Size(253, 134), suite.BackgroundImage.Size);
                // The centre of the built-in background must lie inside the window's shaped
                // region.
                Assert.True(suite.Region.IsVisible(126, 67));
                Assert.Contains("PxGameSuite launched successfully.", suite.LogData);
                // A drag goes through the stand-in for user32.
                Ui.Call(suite, "GameSuite_MouseDown", suite, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            }
        }

        [Fact]
        public void SavesItsPlaceAtExitAndCentresOneOffTheScreen()
        {
            string dir = NewFolder();
            GameSuite suite = Start(dir);
            suite.Location = new Point(30, 40);
            // Disposing is the exit path that writes the position.
            suite.Dispose();
            Assert.Contains("pos 30,40", File.ReadAllLines("Settings.cfg"));
            using (suite = Start(dir))
                Assert.Equal(new Point(30, 40), suite.Location);
            // A y of 5000 lies off the screen, so the saved place is dropped and the window
            // centred.
            File.WriteAllText("Settings.cfg", "pos 30,5000\r\n");
            using (suite = Start(dir))
                Assert.Equal(Centre(), suite.Location);
        }

        [Fact]
        public void ViewLogShowsEveryLineSoFar()
        {
            using (GameSuite suite = Start(NewFolder()))
            {
                GameSuite.Log("A second line.");
                Ui.Call(suite, "menuViewLog_Click", null, EventArgs.Empty);
                // Last picks the Log window that this click just opened, in case earlier ones are
                // still open.
                Log log = Application.OpenForms.OfType<Log>().Last();
                // Text before the first launch line is cut off, and the rest must be exactly the
                // two lines, each ended by CRLF.
                Assert.Equal("PxGameSuite launched successfully.\r\nA second line.\r\n", log.txtLog.Text.Substring(log.txtLog.Text.IndexOf("PxGameSuite")));
                log.Close();
            }
        }

        [Fact]
        public void AGameButtonOpensOneWindowOnlyAndItsHandlerGoesWhenItCloses()
        {
            using (GameSuite suite = Start(NewFolder()))
            {
                foreach (string game in new string[] { "pente", "spot" })
                {
                    // Each game has its own button handler, and a field named after the game holds
                    // its window.
                    string handler = game == "pente" ? "butPente_Click" : "butSpot_Click";
                    Ui.Call(suite, handler, null, EventArgs.Empty);
                    Form first = (Form)Ui.Get(suite, game);
                    Assert.True(first.Visible);
                    // A second click must reuse the open window instead of making another.
                    Ui.Call(suite, handler, null, EventArgs.Empty);
                    Assert.Same(first, Ui.Get(suite, game));
                    first.Close();
                    // Only the suite's own handler stays on the static event.
                    Assert.Single(((Delegate)Ui.Get(suite, "multiEvent")).GetInvocationList());
                }
            }
        }

        [Fact]
        public void HostsAPeerThatStartsPenteAndPlaysUntilItLeaves()
        {
            using (GameSuite suite = Start(NewFolder()))
            {
                Multiplayer mp = (Multiplayer)Ui.Get(suite, "mp");
                // FreePort stops its probe listener before returning, so nothing holds this port
                // when hosting starts.
                int port = Ui.FreePort();
                ((TextBox)Ui.Get(mp, "txtPort")).Text = port.ToString();
                Ui.Call(mp, "butHost_Click", null, EventArgs.Empty);
                // Wraps a plain TcpClient, so the peer sends no hello greeting.
                Client peer = new Client(new TcpClient("127.0.0.1", port));
                Assert.True(Ui.Until(() => suite.LogData.Contains("A client connected")));
                // The peer asks the host to start Pente; the lambda below captures the window once
                // the field is set and the form is visible.
                peer.Send("start pente");
                Pente pente = null;
                Assert.True(Ui.Until(() => ((pente = (Pente)Ui.Get(suite, "pente")) != null) && pente.Visible));
                // The game opened on the suite's own thread.
                Assert.False(pente.InvokeRequired);
                // A local move at (9,9) must reach the peer as a pente line.
                Ui.Call(pente, "Place", 9, 9);
                Assert.Equal("pente 9,9", Ui.Receive(peer));
                peer.Send("pente 10,10");
                int[,] board = (int[,])Ui.Get(pente, "board");
                // The opponent's stones are marked 2 on the board.
                Assert.True(Ui.Until(() => board[10, 10] == 2));
                peer.Close();
                // The peer closing its end must show in the game's status label.
                Assert.True(Ui.Until(() => Ui.Status(pente).Contains("opponent has left")));
                pente.Close();
            }
        }

        [Fact]
        public void RefusesAPortThatIsNoNumberAndReportsAFailedJoin()
        {
            using (GameSuite suite = Start(NewFolder()))
            {
                Multiplayer mp = (Multiplayer)Ui.Get(suite, "mp");
                TextBox port = (TextBox)Ui.Get(mp, "txtPort");
                port.Text = "seven";
                // Dismissing closes the message boxes the bad input raises, so each modal loop
                // returns.
                Ui.Dismissing(() => Ui.Call(mp, "butHost_Click", null, EventArgs.Empty));
                // A port that does not parse as a number leaves no server.
                Assert.Null(mp.server);
                port.Text = Ui.FreePort().ToString();
                // Joining a port where nothing listens must fail, leave no client and log the
                // failure.
                Ui.Dismissing(() => Ui.Call(mp, "butJoin_Click", null, EventArgs.Empty));
                Assert.Null(mp.c);
                Assert.Contains("Could not connect to localhost", suite.LogData);
            }
        }

        private static void MakeSkin(string dir, string name, string cfg, bool buttons)
        {
            // Layout: skins/name/name.cfg beside MainForm.png and, optionally, the three button
            // images.
            string folder = Path.Combine(dir, "skins", name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name + ".cfg"), cfg);
            Bitmap back = Plain(300, 150, Color.DarkGreen);
            // The magenta corners are cut out of the shaped window, as the region checks in the
            // skin test show.
            back.SetPixel(0, 0, Color.Magenta);
            back.SetPixel(299, 149, Color.Magenta);
            back.Save(Path.Combine(folder, "MainForm.png"), ImageFormat.Png);
            if (buttons)
            {
                // Normal, hover and pressed faces in distinct colours, so Face can tell which one
                // a button shows.
                Plain(48, 23, Color.Navy).Save(Path.Combine(folder, "button_n.png"), ImageFormat.Png);
                Plain(48, 23, Color.Teal).Save(Path.Combine(folder, "button_o.png"), ImageFormat.Png);
                Plain(48, 23, Color.Maroon).Save(Path.Combine(folder, "button_d.png"), ImageFormat.Png);
            }
        }

        private static Bitmap Plain(int width, int height, Color colour)
        {
            Bitmap b = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(b))
                g.Clear(colour);
            return b;
        }

        /// <summary>
        /// Opens Options and clicks the skin item with the given text.
        /// </summary>
        private static void Choose(GameSuite suite, string text)
        {
            // Opening Options rebuilds the skin list, so skins written after start appear in it.
            Ui.Call(suite, "lblOptions_Click", null, EventArgs.Empty);
            foreach (ToolStripItem item in ((ToolStripMenuItem)Ui.Get(suite, "menuOptionsSkin")).DropDownItems)
            {
                if (item.Text == text)
                    Ui.Call(suite, "menuOptionsSkin_Click", item, EventArgs.Empty);
            }
        }

        private static Color Face(Button b)
        {
            // The middle of a 48×23 button image.
            return ((Bitmap)b.BackgroundImage).GetPixel(24, 11);
        }

        [Fact]
        public void AChosenSkinReshapesTheWindowAndLoadsAtTheNextStart()
        {
            string dir = NewFolder();
            // button1 places butPente, buttonX places butExit and menuView places lblView, while
            // buttonTextColor sets the button text colour.
            MakeSkin(dir, "wood", "name Wood Grain\nsize 300,150\nbutton1 10,100\nbutton2 70,100\nbuttonX 240,120\nmenuOptions 10,10\nmenuView 70,10\nbuttonTextColor Yellow\n", true);
            using (GameSuite suite = Start(dir))
            {
                Choose(suite, "Wood Grain");
                Button pente = (Button)Ui.Get(suite, "butPente");
                Assert.Equal(new Size(300, 150), suite.Size);
                Assert.False(suite.Region.IsVisible(0, 0));
                Assert.True(suite.Region.IsVisible(150, 75));
                Assert.Equal(new Point(10, 100), pente.Location);
                Assert.Equal(new Point(240, 120), ((Button)Ui.Get(suite, "butExit")).Location);
                Assert.Equal(new Point(70, 10), ((Label)Ui.Get(suite, "lblView")).Location);
                Assert.Equal(Color.Yellow, pente.ForeColor);
                Assert.Equal(Color.Navy.ToArgb(), Face(pente).ToArgb());
                // Hovering swaps in button_o, and a press swaps in button_d.
                Ui.Call(suite, "butPente_MouseEnter", null, EventArgs.Empty);
                Assert.Equal(Color.Teal.ToArgb(), Face(pente).ToArgb());
                Ui.Call(suite, "butPente_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal(Color.Maroon.ToArgb(), Face(pente).ToArgb());
            }
            // The chosen skin is remembered and loads again at the next start.
            using (GameSuite suite = Start(dir))
                Assert.Equal(new Size(300, 150), suite.Size);
        }

        [Fact]
        public void SkinsWithoutButtonsOrWithABrokenCfg()
        {
            string dir = NewFolder();
            using (GameSuite suite = Start(dir))
            {
                Ui.Call(suite, "lblOptions_Click", null, EventArgs.Empty);
                ToolStripItemCollection items = ((ToolStripMenuItem)Ui.Get(suite, "menuOptionsSkin")).DropDownItems;
                // With no skins folder the menu holds one disabled placeholder item.
                Assert.Equal("- No skins available", items[0].Text);
                Assert.False(items[0].Enabled);
                Assert.Single(items);
                MakeSkin(dir, "plain", "name Plain\nsize 280,140\n", false);
                // button1 has only an x coordinate, which makes this cfg fail to load.
                MakeSkin(dir, "broken", "name Broken\nsize 290,145\nbutton1 10\n", true);
                Choose(suite, "Plain");
                Button pente = (Button)Ui.Get(suite, "butPente");
                Assert.Equal(new Size(280, 140), suite.Size);
                // Without button images the buttons keep the standard look and have no background
                // image.
                Assert.Equal(FlatStyle.Standard, pente.FlatStyle);
                Assert.Null(pente.BackgroundImage);
                Choose(suite, "Broken");
                Assert.Contains("Error loading skin: broken", suite.LogData);
                // After the failed load the window returns to the built-in 253×134 size.
                Assert.Equal(new Size(253, 134), suite.Size);
            }
        }
    }
}

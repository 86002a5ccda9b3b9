using System;
using System.Drawing;
using System.Windows.Forms;
using LordeZa;
using iGame;

namespace PxPente
{
    /// <summary>
    /// Pente for two players on a 19x19 board, at one screen or against a peer over the
    /// connection given to MultiplayerSetup. Black moves first.
    /// </summary>
    public class Pente : System.Windows.Forms.Form, Game
    {
        private const int Points = 19;
        /// <summary>
        /// Pixels between two lines; intersection (x, y) lies at ((x + 1) * Cell, (y + 1) * Cell).
        /// </summary>
        private const int Cell = 22;
        private static readonly string[] names = { "", "Black", "White" };
        private System.Windows.Forms.Label lblStatus;
        /// <summary>
        /// 0 for an empty point, 1 for Black, 2 for White.
        /// </summary>
        private int[,] board;
        private int[] captures;
        private int turn;
        private int winner;
        private Client con;
        /// <summary>
        /// The colour this side plays in network play; 0 while both players share the screen.
        /// </summary>
        private int side;
        private bool opponentLeft;

        public Pente()
        {
            InitializeComponent();
            board = new int[Points, Points];
            captures = new int[3];
            turn = 1;
            ShowStatus();
        }

        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(440, 24);
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Pente
            // 
            this.BackColor = System.Drawing.Color.BurlyWood;
            this.ClientSize = new System.Drawing.Size(440, 464);
            this.Controls.Add(this.lblStatus);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Pente";
            this.Text = "Pente";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Pente_Paint);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Pente_MouseUp);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Pairs the game with a peer: the server side plays Black, the other side White.
        /// </summary>
        public void MultiplayerSetup(Client con, bool server)
        {
            this.con = con;
            side = server ? 1 : 2;
            ShowStatus();
        }

        public void Send(string msg)
        {
            if (con != null)
                con.Send(msg);
        }

        /// <summary>
        /// Gets every message of every connection, from the suite's polling thread. Only messages
        /// of this game's own connection count, and only while the window is open; they are
        /// handled on the window's thread.
        /// </summary>
        public void ReceiveInput(Client con, string msg)
        {
            if ((con != this.con) || IsDisposed || !Visible)
                return;
            if (InvokeRequired)
            {
                BeginInvoke(new iMulti.ReceiveData(this.ReceiveInput), con, msg);
                return;
            }
            if (msg == "err disconnected")
            {
                this.con = null;
                opponentLeft = true;
                ShowStatus();
            }
            else if (msg.StartsWith("pente ") && (turn != side))
            {
                string[] xy = msg.Substring(6).Split(',');
                Play(Convert.ToInt32(xy[0]), Convert.ToInt32(xy[1]));
            }
        }

        /// <summary>
        /// A click on point (x, y). In network play only this side's own turn counts, and the
        /// move is sent to the peer.
        /// </summary>
        private bool Place(int x, int y)
        {
            if ((side != 0) && (turn != side))
                return false;
            if (!Play(x, y))
                return false;
            Send("pente " + x + "," + y);
            return true;
        }

        /// <summary>
        /// Places the stone of the player to move, removes each pair that it flanks, and ends the
        /// game on five in a row through the stone or on five captures.
        /// </summary>
        private bool Play(int x, int y)
        {
            if ((winner != 0) || (board[x, y] != 0))
                return false;
            board[x, y] = turn;
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if ((At(x + dx, y + dy) == 3 - turn) && (At(x + 2 * dx, y + 2 * dy) == 3 - turn) && (At(x + 3 * dx, y + 3 * dy) == turn))
                    {
                        board[x + dx, y + dy] = 0;
                        board[x + 2 * dx, y + 2 * dy] = 0;
                        captures[turn]++;
                    }
                }
            }
            if ((captures[turn] >= 5) || (Row(x, y, 1, 0) >= 5) || (Row(x, y, 0, 1) >= 5) || (Row(x, y, 1, 1) >= 5) || (Row(x, y, 1, -1) >= 5))
                winner = turn;
            else
                turn = 3 - turn;
            ShowStatus();
            Invalidate();
            return true;
        }

        /// <summary>
        /// The stone at (x, y), or 0 off the board.
        /// </summary>
        private int At(int x, int y)
        {
            if ((x < 0) || (y < 0) || (x >= Points) || (y >= Points))
                return 0;
            return board[x, y];
        }

        /// <summary>
        /// Counts the mover's stones in an unbroken line through (x, y), both ways along (dx, dy).
        /// </summary>
        private int Row(int x, int y, int dx, int dy)
        {
            int n = 1;
            for (int i = 1; At(x + i * dx, y + i * dy) == turn; i++)
                n++;
            for (int i = 1; At(x - i * dx, y - i * dy) == turn; i++)
                n++;
            return n;
        }

        private void ShowStatus()
        {
            string status = "Black " + captures[1] + " captures, White " + captures[2] + " captures. ";
            if (winner != 0)
                status += names[winner] + " wins!";
            else if (opponentLeft)
                status += "Your opponent has left the game.";
            else if (side == 0)
                status += names[turn] + " to move.";
            else
                status += names[turn] + (turn == side ? " (you)" : " (opponent)") + " to move.";
            lblStatus.Text = status;
        }

        private void Pente_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            for (int i = 1; i <= Points; i++)
            {
                e.Graphics.DrawLine(Pens.Black, Cell, i * Cell, Points * Cell, i * Cell);
                e.Graphics.DrawLine(Pens.Black, i * Cell, Cell, i * Cell, Points * Cell);
            }
            for (int x = 0; x < Points; x++)
            {
                for (int y = 0; y < Points; y++)
                {
                    if (board[x, y] != 0)
                        e.Graphics.FillEllipse(board[x, y] == 1 ? Brushes.Black : Brushes.White, (x + 1) * Cell - Cell / 2 + 2, (y + 1) * Cell - Cell / 2 + 2, Cell - 4, Cell - 4);
                }
            }
        }

        private void Pente_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int x = (e.X + Cell / 2) / Cell - 1;
            int y = (e.Y + Cell / 2) / Cell - 1;
            if ((x >= 0) && (y >= 0) && (x < Points) && (y < Points))
                Place(x, y);
        }
    }
}

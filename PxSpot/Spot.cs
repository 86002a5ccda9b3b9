using System;
using System.Drawing;
using System.Windows.Forms;
using LordeZa;
using iGame;

namespace PxSpot
{
    /// <summary>
    /// Spot for two players on a 7x7 board, at one screen or against a peer over the connection
    /// given to MultiplayerSetup. Red moves first.
    /// </summary>
    public class Spot : System.Windows.Forms.Form, Game
    {
        private const int Squares = 7;
        private const int Cell = 50;
        private static readonly string[] names = { "", "Red", "Blue" };
        private System.Windows.Forms.Label lblStatus;
        /// <summary>
        /// 0 for an empty square, 1 for Red, 2 for Blue.
        /// </summary>
        private int[,] board;
        private int turn;
        private bool over;
        /// <summary>
        /// The square of the piece picked to move; selX is -1 while none is picked.
        /// </summary>
        private int selX;
        private int selY;
        private Client con;
        /// <summary>
        /// The colour this side plays in network play; 0 while both players share the screen.
        /// </summary>
        private int side;
        private bool opponentLeft;

        public Spot()
        {
            InitializeComponent();
            board = new int[Squares, Squares];
            board[0, 0] = board[Squares - 1, Squares - 1] = 1;
            board[Squares - 1, 0] = board[0, Squares - 1] = 2;
            turn = 1;
            selX = -1;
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
            this.lblStatus.Size = new System.Drawing.Size(350, 24);
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Spot
            // 
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(350, 374);
            this.Controls.Add(this.lblStatus);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Spot";
            this.Text = "Spot";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Spot_Paint);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Spot_MouseUp);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Pairs the game with a peer: the server side plays Red, the other side Blue.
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
            else if (msg.StartsWith("spot ") && (turn != side))
            {
                string[] xy = msg.Substring(5).Split(',');
                Play(Convert.ToInt32(xy[0]), Convert.ToInt32(xy[1]), Convert.ToInt32(xy[2]), Convert.ToInt32(xy[3]));
            }
        }

        /// <summary>
        /// A click on square (x, y): one of the mover's pieces is picked, any other square is the
        /// target of the picked piece. In network play only this side's own turn counts, and the
        /// move is sent to the peer.
        /// </summary>
        private bool Pick(int x, int y)
        {
            if (over || ((side != 0) && (turn != side)))
                return false;
            if (board[x, y] == turn)
            {
                selX = x;
                selY = y;
                Invalidate();
                return false;
            }
            int fromX = selX;
            int fromY = selY;
            if ((fromX < 0) || !Play(fromX, fromY, x, y))
                return false;
            Send("spot " + fromX + "," + fromY + "," + x + "," + y);
            return true;
        }

        /// <summary>
        /// Moves the mover's piece to an empty square: one step away a new piece appears there,
        /// two steps away the piece jumps. Every opposing piece around the target changes sides.
        /// A player with no move passes; the game ends when one side has no pieces or neither
        /// can move.
        /// </summary>
        private bool Play(int x1, int y1, int x2, int y2)
        {
            int distance = Math.Max(Math.Abs(x2 - x1), Math.Abs(y2 - y1));
            if (over || (board[x1, y1] != turn) || (board[x2, y2] != 0) || (distance < 1) || (distance > 2))
                return false;
            if (distance == 2)
                board[x1, y1] = 0;
            board[x2, y2] = turn;
            for (int x = Math.Max(x2 - 1, 0); x <= Math.Min(x2 + 1, Squares - 1); x++)
            {
                for (int y = Math.Max(y2 - 1, 0); y <= Math.Min(y2 + 1, Squares - 1); y++)
                {
                    if (board[x, y] == 3 - turn)
                        board[x, y] = turn;
                }
            }
            selX = -1;
            bool otherCanMove = CanMove(3 - turn);
            if ((Count(3 - turn) == 0) || (!otherCanMove && !CanMove(turn)))
                over = true;
            else if (otherCanMove)
                turn = 3 - turn;
            ShowStatus();
            Invalidate();
            return true;
        }

        private int Count(int player)
        {
            int n = 0;
            foreach (int square in board)
            {
                if (square == player)
                    n++;
            }
            return n;
        }

        /// <summary>
        /// True when one of the player's pieces has an empty square at most two steps away.
        /// </summary>
        private bool CanMove(int player)
        {
            for (int x = 0; x < Squares; x++)
            {
                for (int y = 0; y < Squares; y++)
                {
                    if (board[x, y] != 0)
                        continue;
                    for (int px = Math.Max(x - 2, 0); px <= Math.Min(x + 2, Squares - 1); px++)
                    {
                        for (int py = Math.Max(y - 2, 0); py <= Math.Min(y + 2, Squares - 1); py++)
                        {
                            if (board[px, py] == player)
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        private void ShowStatus()
        {
            int red = Count(1);
            int blue = Count(2);
            string status = "Red " + red + ", Blue " + blue + ". ";
            if (over && (red == blue))
                status += "The game is a draw.";
            else if (over)
                status += (red > blue ? "Red" : "Blue") + " wins!";
            else if (opponentLeft)
                status += "Your opponent has left the game.";
            else if (side == 0)
                status += names[turn] + " to move.";
            else
                status += names[turn] + (turn == side ? " (you)" : " (opponent)") + " to move.";
            lblStatus.Text = status;
        }

        private void Spot_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            for (int x = 0; x < Squares; x++)
            {
                for (int y = 0; y < Squares; y++)
                {
                    e.Graphics.DrawRectangle((x == selX) && (y == selY) ? Pens.Yellow : Pens.Black, x * Cell, y * Cell, Cell - 1, Cell - 1);
                    if (board[x, y] != 0)
                        e.Graphics.FillEllipse(board[x, y] == 1 ? Brushes.Red : Brushes.Blue, x * Cell + 5, y * Cell + 5, Cell - 10, Cell - 10);
                }
            }
        }

        private void Spot_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if ((e.X < Squares * Cell) && (e.Y < Squares * Cell))
                Pick(e.X / Cell, e.Y / Cell);
        }
    }
}

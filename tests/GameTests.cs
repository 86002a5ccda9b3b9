/*
 * xUnit facts that play Pente and Spot through their Place and Pick methods with chosen moves,
 * sometimes on boards or capture counts set up directly, and then check the board arrays and the
 * status text.
 */
using LordeZa;
using PxPente;
using PxSpot;
using Xunit;

namespace Tests
{
    public class GameTests
    {
        private static Pente OpenPente()
        {
            Pente pente = new Pente();
            // Show makes the form Visible; ReceiveInput ignores every message while the form is
            // not visible, so the network facts depend on this.
            pente.Show();
            return pente;
        }

        private static bool Place(Pente pente, int x, int y)
        {
            return (bool)Ui.Call(pente, "Place", x, y);
        }

        [Fact]
        public void PenteIsPlayedToFiveInARow()
        {
            Pente pente = OpenPente();
            // Black plays row 5 and White plays row 6 for x = 0 to 3, which leaves four Black
            // stones in a row with Black to move.
            for (int x = 0; x < 4; x++)
            {
                Assert.True(Place(pente, x, 5));
                Assert.True(Place(pente, x, 6));
            }
            Assert.Contains("Black to move", Ui.Status(pente));
            // Row(4, 5, 1, 0) counts four stones to the left plus this one, giving 5.
            Assert.True(Place(pente, 4, 5));
            Assert.Contains("Black wins", Ui.Status(pente));
            Assert.False(Place(pente, 9, 9));
            pente.Close();
        }

        [Fact]
        public void PenteCapturesOnlyAFlankedPair()
        {
            Pente pente = OpenPente();
            int[,] board = (int[,])Ui.Get(pente, "board");
            // White steps between two Black flankers and survives.
            Place(pente, 0, 0);
            Place(pente, 1, 0);
            Place(pente, 3, 0);
            // White fills (2,0) next to Black's (3,0), but Play only looks outward from the placed
            // stone for the mover's own flanker, so nothing is taken.
            Place(pente, 2, 0);
            Assert.Equal(2, board[1, 0]);
            Assert.Equal(2, board[2, 0]);
            // Black flanks the pair (1,1) (2,2) diagonally from (0,0) and (3,3).
            Place(pente, 9, 9);
            Place(pente, 1, 1);
            Place(pente, 9, 10);
            Place(pente, 2, 2);
            Place(pente, 3, 3);
            Assert.Equal(0, board[1, 1]);
            Assert.Equal(0, board[2, 2]);
            Assert.Equal(2, board[1, 0]);
            Assert.Equal(1, board[3, 3]);
            Assert.Contains("Black 1 captures, White 0 captures", Ui.Status(pente));
            pente.Close();
        }

        [Fact]
        public void PenteIsWonByFiveCaptures()
        {
            Pente pente = OpenPente();
            ((int[])Ui.Get(pente, "captures"))[1] = 4;
            // With Black's count seeded at four, Black's (3,0) takes White's (1,0) and (2,0) as a
            // fifth capture and wins without a row.
            Place(pente, 0, 0);
            Place(pente, 1, 0);
            Place(pente, 9, 9);
            Place(pente, 2, 0);
            Place(pente, 3, 0);
            Assert.Contains("Black 5 captures", Ui.Status(pente));
            Assert.Contains("Black wins", Ui.Status(pente));
            pente.Close();
        }

        [Fact]
        public void PenteOverTheNetworkKeepsTurnsAndItsOwnConnection()
        {
            Client[] pair = Ui.Pair();
            Client[] other = Ui.Pair();
            Pente pente = OpenPente();
            // Passing false as server makes this side White, so Black's first move belongs to the
            // peer.
            pente.MultiplayerSetup(pair[0], false);
            int[,] board = (int[,])Ui.Get(pente, "board");
            // Place refuses because turn 1 differs from side 2.
            Assert.False(Place(pente, 0, 0));
            pente.ReceiveInput(other[0], "pente 3,3");
            Assert.Equal(0, board[3, 3]);
            pente.ReceiveInput(pair[0], "pente 3,3");
            Assert.Equal(1, board[3, 3]);
            Assert.False(Place(pente, 3, 3));
            Assert.True(Place(pente, 4, 4));
            Assert.Equal("pente 4,4", Ui.Receive(pair[1]));
            pente.Close();
        }

        private static Spot OpenSpot()
        {
            Spot spot = new Spot();
            spot.Show();
            return spot;
        }

        private static bool Move(Spot spot, int x1, int y1, int x2, int y2)
        {
            // The first Pick selects the piece and returns false; only the second Pick, which
            // tries the move, decides the result.
            Ui.Call(spot, "Pick", x1, y1);
            return (bool)Ui.Call(spot, "Pick", x2, y2);
        }

        [Fact]
        public void SpotIsPlayedToTheEnd()
        {
            Spot spot = OpenSpot();
            int[,] board = (int[,])Ui.Get(spot, "board");
            Assert.True(Move(spot, 0, 0, 1, 1));
            Assert.Equal(1, board[0, 0]);
            Assert.Equal(1, board[1, 1]);
            // Two steps, so Blue jumps and (6,0) empties; no Red piece borders (4,0), so no piece
            // changes sides.
            Assert.True(Move(spot, 6, 0, 4, 0));
            Assert.Equal(0, board[6, 0]);
            Assert.Equal(2, board[4, 0]);
            Assert.Contains("Red 3, Blue 2. Red to move.", Ui.Status(spot));
            // All the board is Blue's but for Red at (0,0) and the empty (1,0): Red fills it and
            // takes its three Blue neighbours.
            for (int x = 0; x < 7; x++)
                for (int y = 0; y < 7; y++)
                    board[x, y] = 2;
            board[0, 0] = 1;
            board[1, 0] = 0;
            Assert.True(Move(spot, 0, 0, 1, 0));
            // Red ends with (0,0), (1,0) and four flipped neighbours, 6 against 43; no empty
            // square is left, so neither side can move and the larger count wins.
            Assert.Equal("Red 6, Blue 43. Blue wins!", Ui.Status(spot));
            Assert.False(Move(spot, 0, 0, 1, 0));
            spot.Close();
        }

        [Fact]
        public void SpotRefusesFarTargetsAndPassesASideWithNoMove()
        {
            Spot spot = OpenSpot();
            int[,] board = (int[,])Ui.Get(spot, "board");
            Assert.False(Move(spot, 0, 0, 3, 0));
            Assert.Equal(0, board[3, 0]);
            // Blue's only piece is walled in by Red two squares deep: after Red's move Blue
            // cannot move and Red moves again.
            for (int x = 0; x < 7; x++)
                for (int y = 0; y < 7; y++)
                    board[x, y] = (x < 3) && (y < 3) ? 1 : 0;
            board[0, 0] = 2;
            // After Red's clone, every empty square lies at least three steps from Blue's (0,0),
            // so CanMove(2) is false and the turn stays with Red.
            Assert.True(Move(spot, 2, 2, 3, 3));
            Assert.Equal(2, board[0, 0]);
            Assert.Contains("Red to move", Ui.Status(spot));
            Assert.True(Move(spot, 3, 3, 4, 4));
            spot.Close();
        }

        [Fact]
        public void SpotOverTheNetworkRefusesAMoveOutOfTurn()
        {
            Client[] pair = Ui.Pair();
            Spot spot = OpenSpot();
            spot.MultiplayerSetup(pair[0], false);
            int[,] board = (int[,])Ui.Get(spot, "board");
            Assert.False(Move(spot, 6, 0, 5, 0));
            spot.ReceiveInput(pair[0], "spot 0,0,1,0");
            Assert.Equal(1, board[1, 0]);
            // Blue's clone to (5,1) is accepted and sent to the peer as "spot 6,0,5,1".
            Assert.True(Move(spot, 6, 0, 5, 1));
            Assert.Equal("spot 6,0,5,1", Ui.Receive(pair[1]));
            spot.Close();
        }
    }
}

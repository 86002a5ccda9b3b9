/*
 * Contract for a game: sending text and handling client input.
 */
using LordeZa;

namespace iGame
{
	public interface Game
	{
		void Send(string msg);
		void ReceiveInput(Client con, string msg);
	}
}

// Stand-in for Google Play Games' real-time multiplayer (GooglePlayGames.BasicApi.Multiplayer): with no
// signed-in player a quick game's room never connects; the listener hears so.
using UnityEngine;

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);
        void OnRoomConnected(bool success);
        void OnLeftRoom();
        void OnParticipantLeft(Participant participant);
        void OnPeersConnected(string[] participantIds);
        void OnPeersDisconnected(string[] participantIds);
        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    public class Participant
    {
    }

    public class RealTimeMultiplayerClient
    {
        public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            Debug.Log("[GooglePlayGames] quick game: not signed in");
            listener.OnRoomConnected(false);
        }
    }
}

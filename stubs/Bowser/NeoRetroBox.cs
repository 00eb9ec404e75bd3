// Stand-in for the studio lounge framework (Bowser.NeoRetroBox arcade cabinets): plain working replacement; games run their code, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Bowser.NeoRetroBox
{
    public interface IRetroBoxTracking { void TrackRetroBox(string eventName, Dictionary<string, object> parameters); }
    public interface IGameCullDraw { bool CanDraw { get; } }
    public interface IGameFilteredTexture { bool UseFilteredTexture { get; } bool SupportsFullScaleMipMapTexture { get; } }

    public class GameInputState
    {
        public Vector2 joystick;
        public bool primaryButton;
        public bool secondaryButton;

        public void Reset()
        {
            joystick = Vector2.zero;
            primaryButton = false;
            secondaryButton = false;
        }
    }

    /// <summary>The game logic of one cabinet.</summary>
    public abstract class GameCode : MonoBehaviour
    {
        public GameData Game { get; private set; }
        internal void Attach(GameData game) { Game = game; OnInitialize(); }
        protected virtual void OnInitialize() { }
        public virtual void Tick(float deltaTime) { }
        public virtual void Draw(bool filtered) { }
        public virtual void ResetGame() { }
    }

    public abstract class NetworkCommunicationController : MonoBehaviour { }

    /// <summary>Carries a cabinet's ownership over Photon and reports owner changes.</summary>
    public class PhotonPUN2NetworkCommunicationController : NetworkCommunicationController, IOnPhotonViewOwnerChange
    {
        public PhotonView photonView;
        public Action<Player, Player> OnOwnershipTransfered;

        private void OnEnable() { if (photonView != null) photonView.AddCallbackTarget(this); }
        private void OnDisable() { if (photonView != null) photonView.RemoveCallbackTarget(this); }

        public bool IsOwnedByPlayer(Player player) => player != null && photonView != null && photonView.OwnerActorNr == player.ActorNumber;

        public void OnOwnerChange(Player newOwner, Player previousOwner) => OnOwnershipTransfered?.Invoke(newOwner, previousOwner);
    }

    /// <summary>A cabinet: its game code, run mode, input and network controller.</summary>
    public class GameData : MonoBehaviour
    {
        public enum RunMode { Run, Observe }
        public RunMode runMode = RunMode.Observe;
        public NetworkCommunicationController networkCommunicationController;
        public GameCode gameCode;
        public GameInputState inputState = new GameInputState();

        public T GetGameCode<T>() where T : GameCode => gameCode as T ?? GetComponentInChildren<T>();

        public void ResetGame()
        {
            inputState.Reset();
            if (gameCode != null) gameCode.ResetGame();
        }
    }

    public class GameParameters
    {
        public IRetroBoxTracking tracking;
        public IGameCullDraw cullDraw;
        public IGameFilteredTexture filteredTexture;
        public Action<GameData> gameInitializeCompleteCallback;
    }

    public class GameDataAndParameters
    {
        public GameData gameData;
        public GameParameters gameParameters;
    }

    /// <summary>Initialises the cabinets and ticks the running ones each frame.</summary>
    public class GameHandler
    {
        private readonly List<GameDataAndParameters> games;

        public GameHandler(List<GameDataAndParameters> games)
        {
            this.games = games;
            foreach (var entry in games)
            {
                if (entry.gameData.gameCode != null) entry.gameData.gameCode.Attach(entry.gameData);
                entry.gameParameters?.gameInitializeCompleteCallback?.Invoke(entry.gameData);
            }
        }

        public void Tick()
        {
            foreach (var entry in games)
            {
                var game = entry.gameData;
                if (game == null || game.gameCode == null) continue;
                if (game.runMode == GameData.RunMode.Run) game.gameCode.Tick(Time.deltaTime);
                var parameters = entry.gameParameters;
                if (parameters?.cullDraw == null || parameters.cullDraw.CanDraw)
                    game.gameCode.Draw(parameters?.filteredTexture != null && parameters.filteredTexture.UseFilteredTexture);
            }
        }

        public void Stop()
        {
            foreach (var entry in games) entry.gameData?.inputState.Reset();
        }
    }
}

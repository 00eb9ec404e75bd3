// Stand-in for the studio lounge framework (Bowser.NeoRetroBox.Hauntlet: the arcade cabinet's game): the members the game's
// NeoRetroBoxHandler calls, and the plainest play on the cabinet's input (made up, as the framework's game is not in the tree):
// the primary button starts a game, each press then scores, and the game is over when its time is up.
using System;
using System.Linq;
using UnityEngine;

namespace Bowser.NeoRetroBox.Hauntlet
{
    /// <summary>One line of the high-score table.</summary>
    public class HighScoreEntry
    {
        public string name;
        public int score;
        public bool isNew;
    }

    /// <summary>Supplies the high-score table the cabinet shows.</summary>
    public interface IHauntletHighScoreDataSource
    {
        HighScoreEntry[] HighScores { get; }
    }

    /// <summary>
    /// The game: the primary button starts a game of gameTime seconds; while it runs, each press of the button scores
    /// pointsPerPress times the level (from 1); when the time is up the game is over and its score goes to OnSubmitScore.
    /// Invincible stops the clock. The reset countdown (started when the player lets go of the cabinet) resets the cabinet.
    /// The screen shows the high-score table: each new table is written to the log (with the debug info, the game's state too).
    /// </summary>
    public class HauntletGameCode : GameCode
    {
        public float gameTime = 10f;
        public int pointsPerPress = 10;
        public float resetCountdownTime = 30f;

        public Action<int> OnSubmitScore;
        public int Level { get; private set; } = 1;
        public int Score { get; private set; }
        public bool Invincible { get; set; }
        public bool ShowDebugInfo { get; set; }

        private IHauntletHighScoreDataSource highScoreDataSource;
        private bool playing;
        private float timeLeft;
        private float resetCountdown = -1f;
        private bool wasPressed;
        private HighScoreEntry[] drawnHighScores;
        private string drawnDebugInfo;

        public void SetHighScoreDataSource(IHauntletHighScoreDataSource source) => highScoreDataSource = source;
        public void StartResetCountdown() => resetCountdown = resetCountdownTime;
        public void StopResetCountdown() => resetCountdown = -1f;
        public void NextLevel() => Level++;

        public void GameOver()
        {
            if (!playing) return;
            playing = false;
            Debug.Log($"[Hauntlet] game over: score {Score}");
            OnSubmitScore?.Invoke(Score);
        }

        public override void Tick(float deltaTime)
        {
            bool press = Game.inputState.primaryButton && !wasPressed;
            wasPressed = Game.inputState.primaryButton;
            if (!playing && press)
            {
                playing = true;
                Score = 0;
                timeLeft = gameTime;
                Debug.Log($"[Hauntlet] game started: {gameTime} s");
            }
            else if (playing)
            {
                if (press)
                {
                    Score += pointsPerPress * Level;
                    Debug.Log($"[Hauntlet] score {Score}");
                }
                if (!Invincible && (timeLeft -= deltaTime) <= 0f) GameOver();
            }
            if (resetCountdown >= 0f && (resetCountdown -= deltaTime) < 0f) Game.ResetGame();
        }

        public override void ResetGame()
        {
            Level = 1;
            Score = 0;
            playing = false;
            resetCountdown = -1f;
            wasPressed = false;
        }

        public override void Draw(bool filtered)
        {
            var table = highScoreDataSource?.HighScores;
            if (table != null && table != drawnHighScores)
            {
                drawnHighScores = table;
                Debug.Log("[Hauntlet] high scores: " + (table.Length == 0 ? "none" : string.Join(", ", table.Select((e, i) => $"{i + 1}. {e.name} {e.score}{(e.isNew ? " (new)" : "")}"))));
            }
            var debugInfo = ShowDebugInfo ? $"level {Level}, score {Score}, {(playing ? Mathf.CeilToInt(timeLeft) : 0)} s left{(Invincible ? ", invincible" : "")}" : null;
            if (debugInfo != null && debugInfo != drawnDebugInfo) Debug.Log("[Hauntlet] " + debugInfo);
            drawnDebugInfo = debugInfo;
        }
    }

    /// <summary>The Hauntlet cabinet, with the debug actions the lounge's debug menu offers.</summary>
    public class HauntletGameData : GameData
    {
        private HauntletGameCode Code => GetGameCode<HauntletGameCode>();

        public void GoToNextLevel() => Code?.NextLevel();
        public void ToggleInvincibility() { if (Code != null) Code.Invincible = !Code.Invincible; }
        public void ToggleDebugInfo() { if (Code != null) Code.ShowDebugInfo = !Code.ShowDebugInfo; }
        public void TriggerGameOver() => Code?.GameOver();
    }
}

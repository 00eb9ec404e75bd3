using System;
using Bowser.NeoRetroBox;
using UnityEngine;

namespace Bowser.NeoRetroBox.Hauntlet
{
    /// <summary>One line of the Hauntlet high-score table.</summary>
    public class HighScoreEntry
    {
        public string name;
        public int score;
        public bool isNew;
    }

    /// <summary>Supplies the high-score table shown by the Hauntlet cabinet.</summary>
    public interface IHauntletHighScoreDataSource
    {
        HighScoreEntry[] HighScores { get; }
    }

    /// <summary>
    /// Hauntlet's game code: levels, lives, score and the idle reset countdown. Losing the last
    /// life ends the game and submits the score through OnSubmitScore. The play itself is in
    /// HauntletGamePlay.cs.
    /// </summary>
    public partial class HauntletGameCode : GameCode
    {
        public float resetCountdownTime = 30f;
        public int startLives = 3;

        public Action<int> OnSubmitScore;
        public IHauntletHighScoreDataSource HighScoreDataSource { get; private set; }
        public int Level { get; private set; }
        public int Score { get; private set; }
        public int Lives { get; private set; }
        public bool Invincible { get; set; }
        public bool ShowDebugInfo { get; set; }
        public bool IsGameOver { get; private set; }
        public float ResetCountdown { get; private set; } = -1f;

        protected override void OnInitialize() => ResetGame();

        public void SetHighScoreDataSource(IHauntletHighScoreDataSource source) => HighScoreDataSource = source;

        public void StartResetCountdown() => ResetCountdown = resetCountdownTime;
        public void StopResetCountdown() => ResetCountdown = -1f;

        public void AddScore(int points) { if (!IsGameOver) Score += points; }
        public void NextLevel() { if (!IsGameOver) Level++; }

        public void LoseLife()
        {
            if (IsGameOver || Invincible) return;
            if (--Lives <= 0) GameOver();
        }

        public void GameOver()
        {
            if (IsGameOver) return;
            IsGameOver = true;
            OnSubmitScore?.Invoke(Score);
        }

        public override void Tick(float deltaTime)
        {
            TickPlay(deltaTime);
            if (ResetCountdown < 0f) return;
            ResetCountdown -= deltaTime;
            if (ResetCountdown <= 0f)
            {
                ResetCountdown = -1f;
                Game.ResetGame();
            }
        }

        public override void ResetGame()
        {
            Level = 0;
            Score = 0;
            Lives = startLives;
            IsGameOver = false;
            ResetPlay();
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

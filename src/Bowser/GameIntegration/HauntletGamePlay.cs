using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bowser.NeoRetroBox.Hauntlet
{
    /// <summary>
    /// Hauntlet's play, driven by the cabinet's input state: the hero stands in a square arena
    /// (y grows downward, as the handler maps the joystick), the joystick walks it and turns it,
    /// the primary button starts a game and then fires a bolt the way the hero faces. Each level
    /// sends 3 + level ghosts, one a spawn interval, from the arena's corners in turn; they walk at
    /// the hero. A bolt destroys the first ghost it meets (scorePerGhost points); a ghost that
    /// reaches the hero costs a life. A level whose ghosts are all gone goes on to the next.
    /// </summary>
    public partial class HauntletGameCode
    {
        public float arenaSize = 16f;
        public float heroSpeed = 4f;
        public float ghostSpeed = 1.5f;
        public float boltSpeed = 12f;
        public float hitDistance = 0.6f;
        public float spawnInterval = 1f;
        public int scorePerGhost = 10;

        private class Bolt
        {
            public Vector2 position;
            public Vector2 direction;
        }

        private Vector2 hero;
        private Vector2 facing;
        private readonly List<Vector2> ghosts = new List<Vector2>();
        private readonly List<Bolt> bolts = new List<Bolt>();
        private int ghostsToSpawn;
        private int spawned;
        private float spawnTimer;
        private int waveLevel;
        private bool firing;
        private HighScoreEntry[] drawnHighScores;

        /// <summary>Whether a game is under way (started by the primary button, until it is over).</summary>
        public bool IsPlaying { get; private set; }

        private void ResetPlay()
        {
            IsPlaying = false;
            hero = new Vector2(arenaSize / 2f, arenaSize / 2f);
            facing = Vector2.down;
            ghosts.Clear();
            bolts.Clear();
            ghostsToSpawn = 0;
            spawned = 0;
            spawnTimer = 0f;
            waveLevel = -1;
            firing = Game != null && Game.inputState.primaryButton;
        }

        private void TickPlay(float deltaTime)
        {
            var input = Game.inputState;
            bool press = input.primaryButton && !firing;
            firing = input.primaryButton;

            if (!IsPlaying)
            {
                if (press && !IsGameOver)
                {
                    IsPlaying = true;
                    Debug.Log($"[Hauntlet] game started: {Lives} lives");
                }
                return;
            }
            if (IsGameOver)
            {
                IsPlaying = false;
                return;
            }

            // A new level sends its wave.
            if (waveLevel != Level)
            {
                waveLevel = Level;
                ghosts.Clear();
                ghostsToSpawn = 3 + Level;
                spawnTimer = 0f;
                if (Level > 0) Debug.Log($"[Hauntlet] level {Level + 1}");
            }

            // The joystick walks the hero within the arena and turns it.
            Vector2 stick = Vector2.ClampMagnitude(input.joystick, 1f);
            if (stick.magnitude > 0.5f) facing = stick.normalized;
            hero += stick * heroSpeed * deltaTime;
            hero.x = Mathf.Clamp(hero.x, 0f, arenaSize);
            hero.y = Mathf.Clamp(hero.y, 0f, arenaSize);

            if (press) bolts.Add(new Bolt { position = hero, direction = facing });

            spawnTimer -= deltaTime;
            if (ghostsToSpawn > 0 && spawnTimer <= 0f)
            {
                ghosts.Add(Corner(spawned++));
                ghostsToSpawn--;
                spawnTimer = spawnInterval;
            }

            for (int i = bolts.Count - 1; i >= 0; i--)
            {
                var bolt = bolts[i];
                bolt.position += bolt.direction * boltSpeed * deltaTime;
                int hit = ghosts.FindIndex(g => Vector2.Distance(g, bolt.position) < hitDistance);
                if (hit >= 0)
                {
                    ghosts.RemoveAt(hit);
                    bolts.RemoveAt(i);
                    AddScore(scorePerGhost);
                    Debug.Log($"[Hauntlet] ghost destroyed: score {Score}");
                }
                else if (bolt.position.x < 0f || bolt.position.y < 0f || bolt.position.x > arenaSize || bolt.position.y > arenaSize)
                {
                    bolts.RemoveAt(i);
                }
            }

            for (int i = ghosts.Count - 1; i >= 0; i--)
            {
                ghosts[i] = Vector2.MoveTowards(ghosts[i], hero, ghostSpeed * deltaTime);
                if (Vector2.Distance(ghosts[i], hero) < hitDistance)
                {
                    ghosts.RemoveAt(i);
                    LoseLife();
                    Debug.Log(IsGameOver ? $"[Hauntlet] game over: score {Score}, level {Level + 1}" : $"[Hauntlet] life lost: {Lives} left");
                    if (IsGameOver) return;
                }
            }

            if (ghostsToSpawn == 0 && ghosts.Count == 0) NextLevel();
        }

        /// <summary>The corners in turn: top left, top right, bottom right, bottom left.</summary>
        private Vector2 Corner(int index)
        {
            switch (index % 4)
            {
                case 0: return new Vector2(0f, 0f);
                case 1: return new Vector2(arenaSize, 0f);
                case 2: return new Vector2(arenaSize, arenaSize);
                default: return new Vector2(0f, arenaSize);
            }
        }

        /// <summary>The cabinet's screen shows the high-score table; each new table is written to the log.</summary>
        public override void Draw(bool filtered)
        {
            var table = HighScoreDataSource?.HighScores;
            if (table == null || table == drawnHighScores) return;
            drawnHighScores = table;
            Debug.Log("[Hauntlet] high scores: " + (table.Length == 0 ? "none" : string.Join(", ", table.Select((e, i) => $"{i + 1}. {e.name} {e.score}{(e.isNew ? " (new)" : "")}"))));
        }
    }
}

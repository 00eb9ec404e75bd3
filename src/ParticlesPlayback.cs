/*
 * Schedules a particle ripple over a square area. Build orders the tiles ring by ring from the
 * center outward, gives each tile a start delay and returns a runner that has already started. The
 * caller sets an emit callback and then calls Tick regularly. Each Tick emits every tile whose
 * delay has passed, and the runner completes once the longest delay plus the particle play time
 * has elapsed.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using UnityEngine;

public class ParticlesPlayback
{
    /// <summary>
    /// Holds zeros until a Settings overload is called; Build would then give every tile delay 0
    /// and play time 0.
    /// </summary>
    private ParticleSpawnSequenceSettings settings;

    public void Settings(ParticleSpawnSequenceSettings settings)
    {
        this.settings = settings;
    }

    public void Settings(float sprialDelay, float radiusDelay, float randomDelayMin, float randomDelayMax,
                         float particlePlayTime)
    {
        settings = new ParticleSpawnSequenceSettings
        {
            spiralDelay = sprialDelay,
            radiusDelay = radiusDelay,
            randomDelayMin = randomDelayMin,
            randomDelayMax = randomDelayMax,
            particlePlayTime = particlePlayTime
        };
    }

    public IPlaybackRunner Build(IntPoint2D center,
                                 int radius,
                                 Func<IntPoint2D, bool> tileChecker)
    {
        // Capacity for the whole square: radius 2 gives 5 × 5 = 25 tiles.
        int totalTiles = (radius * 2 + 1) * (radius * 2 + 1);
        List<IntPoint2D> allTiles = new List<IntPoint2D>(totalTiles);
        List<float> delayTimes = new List<float>(totalTiles);

        // 第一圈只有中心点
        if (tileChecker(center))
        {
            // The center gets delay 0, and it is left out entirely if tileChecker rejects it.
            allTiles.Add(center);
            delayTimes.Add(0f);
        }

        // 从内向外计算每一圈
        for (int currentRadius = 1; currentRadius <= radius; currentRadius++)
        {
            // Ring r is the perimeter of the square from center − r to center + r. The four loops
            // below split its 8r tiles so each one, corners included, is visited exactly once.
            int left = center.x - currentRadius;
            int right = center.x + currentRadius;
            int bottom = center.y - currentRadius;
            int top = center.y + currentRadius;

            // === 上边缘 ===
            for (int x = left + 1; x < right; x++)
            {
                IntPoint2D tile = new IntPoint2D(x, bottom);
                if (tileChecker(tile))
                {
                    allTiles.Add(tile);
                    // Delay = ring × radiusDelay + position in the accepted list × spiralDelay +
                    // random jitter, and rejected tiles don't advance the position. For example,
                    // with radiusDelay 0.1, spiralDelay 0.02 and no jitter, the third accepted
                    // tile in ring 1 gets 0.1 + 2 × 0.02 = 0.14.
                    delayTimes.Add(currentRadius * settings.radiusDelay +
                                   (allTiles.Count - 1) * settings.spiralDelay +
                                   UnityEngine.Random.Range(settings.randomDelayMin, settings.randomDelayMax));
                }
            }

            // === 右边缘 ===
            for (int y = bottom; y < top; y++)
            {
                IntPoint2D tile = new IntPoint2D(right, y);
                if (tileChecker(tile))
                {
                    allTiles.Add(tile);
                    delayTimes.Add(currentRadius * settings.radiusDelay +
                                   (allTiles.Count - 1) * settings.spiralDelay +
                                   UnityEngine.Random.Range(settings.randomDelayMin, settings.randomDelayMax));
                }
            }

            // === 下边缘 ===
            for (int x = right; x > left; x--)
            {
                IntPoint2D tile = new IntPoint2D(x, top);
                if (tileChecker(tile))
                {
                    allTiles.Add(tile);
                    delayTimes.Add(currentRadius * settings.radiusDelay +
                                   (allTiles.Count - 1) * settings.spiralDelay +
                                   UnityEngine.Random.Range(settings.randomDelayMin, settings.randomDelayMax));
                }
            }

            // === 左边缘 ===
            for (int y = top; y >= bottom; y--)
            {
                IntPoint2D tile = new IntPoint2D(left, y);
                if (tileChecker(tile))
                {
                    allTiles.Add(tile);
                    delayTimes.Add(currentRadius * settings.radiusDelay +
                                   (allTiles.Count - 1) * settings.spiralDelay +
                                   UnityEngine.Random.Range(settings.randomDelayMin, settings.randomDelayMax));
                }
            }
        }

        // The lists are handed to the runner, which removes entries from them as it emits.
        SequenceRunner runner = new SequenceRunner(allTiles, delayTimes, settings.particlePlayTime);
        // Starting here fixes the timeline at Build, so delays count from Build even if the emit
        // callback is set later.
        runner.Start();

        return runner;
    }

    public struct ParticleSpawnSequenceSettings
    {
        public float spiralDelay;
        public float radiusDelay;
        public float randomDelayMin;
        public float randomDelayMax;
        public float particlePlayTime;
        public Action<IntPoint2D> spawnFunc;
    }

    public interface IPlaybackRunner
    {
        void SetEmitCallback(Action<IntPoint2D> emitCallback);
        void Tick();
        float GetDuration();
        bool IsRunning();
        bool IsComplete();
    }

    private class SequenceRunner : IPlaybackRunner
    {
        private List<IntPoint2D> tiles;
        private List<float> delayTimes;
        private float startTime;
        private float endTime;
        private float particlePlayTime;
        private bool isRunning;
        private bool isCompleted;
        private Action<IntPoint2D> emitCallback;

        public SequenceRunner(List<IntPoint2D> tiles, List<float> delayTimes, float particlePlayTime)
        {
            this.tiles = tiles;
            this.delayTimes = delayTimes;
            this.particlePlayTime = particlePlayTime;
        }

        public void SetEmitCallback(Action<IntPoint2D> emitCallback)
        {
            this.emitCallback = emitCallback;
        }

        public void Start()
        {
            isRunning = true;
            isCompleted = false;
            startTime = Time.time;
            // endTime is fixed from the delays as they stand now.
            endTime = startTime + GetDuration();
        }

        public float GetDuration()
        {
            // Uses the delays still pending, so after Tick has emitted tiles this returns a
            // shorter value; with no tiles left it is just particlePlayTime.
            float maxDelay = 0f;
            for (int i = 0; i < delayTimes.Count; i++)
            {
                if (delayTimes[i] > maxDelay)
                    maxDelay = delayTimes[i];
            }
            return maxDelay + particlePlayTime;
        }

        public void Tick()
        {
            // Without an emit callback nothing is emitted and the runner never completes.
            if (!isRunning || isCompleted || emitCallback == null)
                return;

            float currentTime = Time.time - startTime;

            // Walking backwards lets RemoveAt drop emitted entries without shifting the ones not
            // yet checked. Tiles due in the same tick are emitted in reverse list order.
            for (int i = delayTimes.Count - 1; i >= 0; i--)
            {
                if (currentTime >= delayTimes[i])
                {
                    emitCallback(tiles[i]);
                    tiles.RemoveAt(i);
                    delayTimes.RemoveAt(i);
                }
            }

            // Completion uses the absolute endTime, so it can come up to particlePlayTime after
            // the last emission; the callback is then released.
            if (Time.time >= endTime)
            {
                isCompleted = true;
                isRunning = false;
                emitCallback = null;
            }
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        public bool IsComplete()
        {
            return isCompleted;
        }
    }
}

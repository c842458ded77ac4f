/*
 * Tracks the current dungeon level and a round index for each level, stored in the save data as a
 * protobuf RoundStatus. The level count comes from the whole-level config. Scene names such as
 * MapR1L01 are built from the level and its round.
 */
using System;
using UnityEngine;
using ProtoBuf;
using ProceduralDungeon;

namespace LordeTo {
public class RoundMgr
{
    [ProtoContract]
    public class RoundStatus {
        [ProtoMember(1)]
        public int    Count;
        [ProtoMember(2)]
        public int[]  RoundOfLevels;

        public RoundStatus() {
            RoundOfLevels = new int[0];
        }

        public RoundStatus(int count) {
            Count = count;
            RoundOfLevels = new int[count];
        }

        public void Clear() {
            for (int i = 0; i < RoundOfLevels.Length; i++) {
                RoundOfLevels[i] = 0;
            }
        }
    }

    private const int MaxRounds = 2;
    private static int maxLevels = 0;

    public static int MaxLevels {
        get {
            // Cached once positive; if the config fails to load, it stays 0 and loading is retried
            // on each read.
            if (maxLevels <= 0) {
                LevelConfig config = NextSceneTrigger.LoadWholeLevel();
                if (config)
                    maxLevels = config.R1.Length;
            }
            return maxLevels;
        }
    }
    private static RoundStatus Status => PrefsUtil.CurSaveData.RoundStatus;

    public static int CurrentLevel { get; private set; }
    public static int CurrentRound => Status.RoundOfLevels[CurrentLevel];

    public static void Reset() {
        PrefsUtil.CurSaveData.RoundStatus = new RoundStatus(MaxLevels);
    }

    public static int RoundOfLevel(int level) {
        try {
            return Status.RoundOfLevels[level];
        }
        catch (Exception e) {
            Debug.LogErrorFormat("failed to get round of level: {0} error: {1}", level, e.Message);
        }
        // A bad index or a missing status is logged and yields 1.
        return 1;
    }

    public static void ResetLevel() {
        CurrentLevel = 0;
    }

    public static string FormatSceneName(int level) {
        if (level < 0 || level >= MaxLevels)
            return string.Empty;

        int round = Status.RoundOfLevels[level];
        // Round and level are shown one-based: level 0 at round 0 gives MapR1L01, and level 11 at
        // round 1 gives MapR2L12.
        return string.Format("MapR{0:D1}L{1:D2}", round + 1, level + 1);
    }

    public static bool IncreaseLevel() {
        bool looper = false;
        if (CurrentLevel + 1 >= MaxLevels)
            looper = true;
        // Wraps to 0 and returns true from the last level; with 4 levels, level 3 becomes 0.
        // MaxLevels must be above zero for the modulo.
        CurrentLevel = (CurrentLevel + 1) % MaxLevels;
        return looper;
    }

    public static bool SetNextLevel(int nextLevel) {
        bool looper = nextLevel >= (MaxLevels - 1);
        CurrentLevel = nextLevel;
        return looper;
    }

    public static void IncreaseRound(int level) {
        if (level < 0 || level >= MaxLevels)
            return;

        // Raises every level up to and including level by one, clamped to MaxRounds - 1, so no
        // round goes past 1.
        for (int i = 0; i <= level; i++) {
            var r = Status.RoundOfLevels[i];
            Status.RoundOfLevels[i] = Mathf.Clamp(r + 1, 0, MaxRounds - 1);
        }
    }
}

}

/*
 * Keeps its own flag, so repeated calls with the same value leave Time.timeScale untouched, and
 * unfreezing always sets it to 1.
 */
using UnityEngine;

namespace SuperBoplBattle
{
    // Stops and restarts the game clock, touching it only when the state changes.
    public static class ScoreFreeze
    {
        static bool frozen;

        public static void set(bool value)
        {
            if (frozen == value) return;
            frozen = value;
            Time.timeScale = value ? 0f : 1f;
        }
    }
}

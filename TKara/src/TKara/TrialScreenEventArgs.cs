/*
 * Event data that carries a finished trial's score, move count, level and elapsed time to event
 * handlers.
 */
using System;

namespace TKara
{
    class TrialScreenEventArgs : EventArgs
    {
        private long score;
        private int moves;
        private int level;
        private float elapsedTime;

        /// <summary>
        /// Values are stored as given, with no checks, and the read-only properties keep them fixed
        /// after construction.
        /// </summary>
        public TrialScreenEventArgs(long score, int moves, int level, float elapsedTime)
        {
            this.score = score;
            this.moves = moves;
            this.level = level;
            this.elapsedTime = elapsedTime;
        }

        public long Score
        {
            get { return score; }
        }
        public int Moves
        {
            get { return moves; }
        }
        public int Level
        {
            get { return level; }
        }
        public float ElapsedTime
        {
            get { return elapsedTime; }
        }
    }
}

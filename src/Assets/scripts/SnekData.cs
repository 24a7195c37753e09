/*
 * Serializable save data holding the list of high scores and the sound and music toggles, which
 * start on; GetHighScore returns the largest score, or 0 when none.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.scripts
{
    [System.Serializable]
    public class SnekData
    {
        public List<int> HiScores;
        public bool SoundEnabled;
        public bool MusicEnabled;

        public SnekData()
        {
            HiScores = new List<int>();
            SoundEnabled = true;
            MusicEnabled = true;
        }

        public int GetHighScore()
        {
            if (HiScores.Count > 0)
                return HiScores.Max(x => x);
            else
                return 0;
        }
    }
}

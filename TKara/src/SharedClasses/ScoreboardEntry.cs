using System;
using SolneRix.MinetixGamesServiceReference;

//This class replaces a highscore - Basically the same thing but it's called scoreboard to avoid some naming conflicts.
namespace SharedClasses
{
    /// <summary>
    /// One scoreboard row that can be built from a service Score or read back from a save stream.
    /// </summary>
    public class ScoreboardEntry
    {
        public string positionstring;

        public string username;
        public string serviceid_string;
        public int userid;
        public string data;


        public int score_raw;
        public string score_string;

        public bool isOnline;
        public DateTime date;

        public Microsoft.Xna.Framework.Rectangle srcrec;

        public ScoreboardEntry() { 
        
        }

        public ScoreboardEntry(Score score) {

            if (score != null) {
                username = score.UserName;
                userid = score.UserId;

                if (score.Data == null) {
                    data = "";
                } else {
                    data = score.Data;
                }

                // score_string always mirrors score_raw at construction and load, so both must be
                // changed together.
                score_raw = score.Points;

                score_string = score_raw.ToString ();
                date = score.Dated;

                isOnline = false;


            }
        }

        public void Read (System.IO.BinaryReader reader, bool _hasUserId) { 
            username = reader.ReadString ();
            userid = 0;
            // The file being read tells whether its entries have the userid field; without it,
            // userid is 0.
            if (_hasUserId) {
                userid = reader.ReadInt32 ();
            }

            data = reader.ReadString ();
            score_raw = reader.ReadInt32 ();
            score_string = score_raw.ToString (); 
            date = new DateTime (reader.ReadInt64 ());


            isOnline = reader.ReadBoolean ();
        }


        /// <summary>
        /// Always writes userid, so the output matches Read only when read with _hasUserId;
        /// fields keep the same order as in Read, and null strings are written as empty.
        /// </summary>
        public void Write(System.IO.BinaryWriter writer)
        {

            writer.Write (username != null ? username : Convert.ToString (""));
            writer.Write (userid);
            writer.Write (data != null ? data : Convert.ToString (""));
            writer.Write (score_raw);
            writer.Write (date.Ticks);
            writer.Write (isOnline);
        }
    }
}

/*
 * Holds plain data for one dot on a map: its position, star count, lock state, map reference and a
 * list of line dots, each with its own position and a straight or bezier type.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MinetixGames.Core;
using TKara;
using Minetix.Core;
using MinetixGames.Graphics;

namespace TKara
{
    public class MissionDot
    {
        public Vector2 Position;
        public int Stars;
        public List<LineDot> LineDots = new List<LineDot>();
        /// <summary>
        /// A new dot starts locked until code sets this to false.
        /// </summary>
        public bool Locked = true;
        public LineDot SelectedLineDot;
        public int MapIndex = -1;
        public string MapName;

        public class LineDot
        {
            public Vector2 Position;
            public enum LineTypes
            {
                bezier,
                line
            }

            public LineTypes LineType = LineTypes.line;
        }
    }
}

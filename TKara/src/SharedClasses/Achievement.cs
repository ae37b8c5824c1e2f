/*
 * Holds the saved state of one achievement: its integer type, whether the player has earned it,
 * and whether the online service has confirmed it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SharedClasses
{
    public class Achievement
    {
        public bool Earned;
        /// <summary>
        /// Set when an online load reports the achievement as earned or when the service confirms
        /// an unlock; a purely local earn leaves it false.
        /// </summary>
        public bool IsOnline;
        public int AchievementType;

        public Achievement(int _achivementType, bool _earned, bool _isOnline)
        {
            this.AchievementType = _achivementType;
            Earned = _earned;
            IsOnline = _isOnline;
        }
    }
}

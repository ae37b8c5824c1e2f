/*
 * Describes one achievement type: display name, description, texture, whether it is hidden, the
 * numeric online id, and the string id the online games service uses for it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace SharedClasses
{
    public class AchievementInfo
    {
        public int AchievementType;
        public Texture2D Texture;
        public int OnlineId;
        public string ServiceAchivementId;
        public string Name;
        public string Description;
        public bool Hidden;

        public AchievementInfo(int _achivementType, string _name, string _description, bool _hidden, int _onlineId, Texture2D _texture, string _xboxliveid, string _googleplayid)
        {
            this.AchievementType = _achivementType;
            Name = _name;
            Description = _description;
            OnlineId = _onlineId;
            Texture = _texture;
            Hidden = _hidden;
            // Only the Google Play id is stored; it is the value matched against loaded
            // achievement ids and passed to the service's unlock call.
            ServiceAchivementId = _googleplayid;
        }
    }
}

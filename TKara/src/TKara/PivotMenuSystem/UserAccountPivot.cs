using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using static TKara.GameSettings;

namespace TKara.PivotMenuSystem
{
    /// <summary>
    /// The signed-in account on the user home screen: a tile with the player's name and picture,
    /// a tile to copy the offline progress into the account (while there is any to copy) and a
    /// sign-out tile.
    /// </summary>
    class UserAccountPivot : PivotCategory
    {
        public UserAccountPivot(string _name, PivotMenuScreen _motherScreen)
            : base(_name, _motherScreen)
        {
        }

        public override void ResolutionChanged()
        {
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
            {
                maxRows = Global.IsPhone ? 2 : 3;
                sortDirection = SortDirection.TopToBottom;
            }
            else
            {
                maxColumns = 2;
                sortDirection = SortDirection.LeftToRight;
            }
            base.ResolutionChanged();
        }

        public override void LoadContent(ContentManager _content)
        {
            ResolutionChanged();
            // Cleared first so a reload does not add the tiles twice. The screen is rebuilt after
            // a merge, which is when the merge tile goes away.
            menuItems.Clear();

            AddMenuItem(new AccountItem(this));

            PivotMenuItem item;
            if (Global.SaveManager.ShowMergeButton())
            {
                item = new PivotMenuItem_BotLine(StringsBase.Get("user_merge_title"), this, Global.MenuMaterial.GetTileByName("menuico_create").SourceRectangle, menuTile_310x150SourceRectangle);
                item.Selected += merge_Selected;
                AddMenuItem(item);
            }

            item = new PivotMenuItem_BotLine(StringsBase.Get("user_signout"), this, Global.MenuMaterial.GetTileByName("btn_exit").SourceRectangle, menuTile_310x150SourceRectangle);
            item.Selected += signOut_Selected;
            AddMenuItem(item);

            base.LoadContent(_content);
        }

        private void merge_Selected(object sender, EventArgs e)
        {
            Global.SaveManager.Ask_MergeOfflineSaveWithCurrent();
        }

        private void signOut_Selected(object sender, EventArgs e)
        {
            if (Global.SaveManager.IsMergingUser)
                return;
            // The service manager sees the signed-out player on its next check, saves and loads
            // the offline user; the home screen closes now. A user signed in with a password (no
            // Google Play player) is signed out here.
            Global.ServiceManager.play_SignOut();
            if (string.IsNullOrEmpty(Global.ServiceManager.LastServiceID))
                Global.GlobalServicesManager.GlobalServices_SignOut(false, true);
            motherScreen.ExitScreen();
        }

        /// <summary>
        /// Wide tile with the account's name along the bottom and its picture in the middle: the
        /// downloaded avatar, or the signed-in button until it arrives.
        /// </summary>
        class AccountItem : PivotMenuItem_BotLine
        {
            Texture2D avatar;

            public AccountItem(PivotCategory _motherPivot)
                : base(AccountName(), _motherPivot, Global.MenuMaterial.GetTileByName("btn_signedin").SourceRectangle, menuTile_310x150SourceRectangle)
            {
                // Starts the download when there is no picture yet; Draw picks it up later.
                avatar = Global.ServiceManager.GetProfilePicture(TeakGame.screenManager.GraphicsDevice);
            }

            static string AccountName()
            {
                if (Global.ServiceManager.OnlineUser != null && !string.IsNullOrEmpty(Global.ServiceManager.OnlineUser.DisplayName))
                    return Global.ServiceManager.OnlineUser.DisplayName;
                return Global.ServiceManager.GetDisplayName();
            }

            protected override void DrawOnBackground(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
            {
                base.DrawOnBackground(_spriteBatch, _position, _alpha, _selected);

                if (avatar == null && Global.ServiceManager.HasDownloadedAvatar)
                    avatar = Global.ServiceManager.GetProfilePicture(null);
                if (avatar == null || avatar.IsDisposed)
                    return;

                // The picture takes the place of the button image: centred, at most 60% of the
                // tile's height.
                float size = backSourceRectangle.Height * 0.6f * Global.MenuScale;
                _spriteBatch.Draw(avatar, _position + textureOffset, null, Color.White * _alpha, 0f,
                    new Vector2(avatar.Width * 0.5f, avatar.Height * 0.5f), size / Math.Max(avatar.Width, avatar.Height), SpriteEffects.None, 0.3f);
            }

            public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
            {
                // Without a picture the button image is drawn by the base; with one it is left out.
                Rectangle? buttonImage = sourceRectangle;
                if (avatar != null && !avatar.IsDisposed)
                    sourceRectangle = null;
                base.Draw(_spriteBatch, _position, _alpha, _selected);
                sourceRectangle = buttonImage;
            }
        }
    }
}

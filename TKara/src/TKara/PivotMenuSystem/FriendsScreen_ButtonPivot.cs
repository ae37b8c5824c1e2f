/*
 * Builds a category of thin button items for a friends screen, using half-height item slots. In
 * select mode it adds a single contact button. That button prompts for an email address, or an
 * email address or phone number when the device has telephony. If the entry checks out, the
 * current screen is replaced with a new challenge aimed at that entry. The layout is reset in
 * ResolutionChanged according to the parent screen's scroll direction. While a find-friend web
 * action is running, a loading texture is drawn over the centre of the screen.
 */
using Android.Telephony;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine.Drawing;

using SharedClasses;
using SharedClasses.PivotMenuSystem;
using System;
using Android.Content;


namespace TKara.PivotMenuSystem 
{
    class FriendsScreen_ButtonPivot : PivotCategory
    {
        bool socialmediabtns;
        bool selectMode;


        public FriendsScreen_ButtonPivot(string _name, bool _socialmediabtns, bool _selectMode, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            socialmediabtns = _socialmediabtns;
            selectMode = _selectMode;
            // Spacing and item size are halved vertically to suit the thin, long button graphics.
            menuItemSpacing = new Vector2(menuItemSpacing.X, menuItemSpacing.Y * 0.5f);
            menuItemSize = new Vector2(menuItemSize.X, menuItemSize.Y * 0.5f);
            sortDirection = SortDirection.TopToBottom;            
        }

        public override void LoadContent(ContentManager _content)
        {
            Run_BackgroundLoad(_content);
        }

        protected override void BackgroundLoad(ContentManager _content)
        {
            Load(_content);
            base.BackgroundLoad(_content);
        }

        void Load(ContentManager _content)
        {
            PivotMenuItem pivotItem;

            Rectangle srcRect_back = BattleScreenBase.BattleMenuMaterial.GetTileByName("menuitem_long").SourceRectangle;

            // The contact button exists only in select mode. Otherwise Load adds no items.
            if (selectMode)
            {
                Rectangle srcRect_ico = BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_contacts").SourceRectangle;
                pivotItem = new ThinPivotItem(StringsBase.Get("battle_contact"), this, BattleScreenBase.BattleMenuMaterial.Texture, srcRect_ico, srcRect_back, null);
                pivotItem.Selected += contact_Selected;
                AddMenuItem(pivotItem);
            }

            // The layout is set here, before the base LoadContent, so the rows, columns and sort
            // direction already match the screen.
            ResolutionChanged();
            base.LoadContent(_content);
        }


        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void ResolutionChanged()
        {
            // With vertical scrolling, items flow left to right in two columns. Otherwise they
            // stack top to bottom, with 4 rows on a landscape phone (for example 1280x720) and 6
            // rows elsewhere.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SortDirection.TopToBottom;
                maxRows = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y ? 4 : 6;
            }

            base.ResolutionChanged();
        }


        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);

            // Shown only while the global services manager reports findfriend as the current user
            // action. The texture's origin is its own centre, so it sits exactly at the screen's
            // midpoint, scaled by the global Scale and faded with the category alpha.
            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.findfriend)
            {
                _spriteBatch.Draw(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, Color.White * alpha, 0f, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);
            }
        }


        void askonFacebook_Selected(object sender, EventArgs e)
        {
            TeakGame.screenManager.AddScreen(new Facebook_ShareMsg(GameSettings.SharedItem.SocialPointsType.length, StringsBase.Get("social_fb_post"), StringsBase.Get("social_fb_invite"), false));
        }

        void askonTwitter_Selected(object sender, EventArgs e)
        {
            TeakGame.screenManager.AddScreen(new Twitter_ShareMsg(GameSettings.SharedItem.SocialPointsType.length, StringsBase.Get("social_tw_post"), StringsBase.Get("social_tw_invite")));
        }


        void contact_Selected(object sender, EventArgs e)
        {
            Input_MessageBox.CharacterSet characterSet = Input_MessageBox.CharacterSet.emailorphone;
            string text = StringsBase.Get("battle_enteremailphone");
            // Reads the device's telephony service. When PhoneType is None, the prompt text and
            // allowed characters are narrowed to email only.
            TelephonyManager tm = (TelephonyManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService("phone");
            if (tm.PhoneType == PhoneType.None) {
                characterSet = Input_MessageBox.CharacterSet.email;
                text = StringsBase.Get("battle_enteremail");
            }

            // The dialog result comes back through email_inputScreen_Selected.
            Input_MessageBox.Show(text, "", "", false, StringsBase.Get("com_btn_ok"), StringsBase.Get("com_btn_cancel"), email_inputScreen_Selected, characterSet, 100, TeakGame.screenManager.FontBold);
        }

        void email_inputScreen_Selected(object sender, Input_MessageBoxEventArgs e)
        {
            if (!e.Canceled)
            {
                string input = e.Result;
                
                
                // The input is accepted as an email address if it has at least 3 characters,
                // passes IsValidEmail, and contains no illegal email character. Failing that, it
                // is tried as a phone number: after trimming and removing '+', '-' and spaces, it
                // must parse as a long. For example, "+1 555-0100" becomes "15550100", which
                // parses, but "abc" fails both tests and shows the invalid-email message.
                if (input == null || input.Length < 3 || !GameSettings.Global.IsValidEmail(input) || GameSettingsBase.ContainsIlligalEmailCharacter(input))
                {
                    long phonenumber = 0;
                    if (input == null || !long.TryParse(input.Trim().Replace("+", "").Replace("-", "").Replace(" ", ""), out phonenumber))
                    {
                        GameSettings.Global.DisplayMessage(StringsBase.Get("user_invalidemail"));
                        return;
                    }
                }
                // The current screen exits before the challenge screen is added. The friend's
                // DisplayName is the raw input, not the stripped digits. PlayID is null and UserID
                // is -1.
                motherScreen.ExitScreen();
                motherScreen.ScreenManager.AddScreen(new NewChallengeScreen(new ServiceManagerBase.OnlineFriend() { DisplayName = input, PlayID = null, UserID = -1 }));
            }
        }
    }
}

/*
 * Shows a Facebook confirmation dialog with a preview of an icon, a description and a link, and
 * hands the post to the shared social helper when the share button is pressed. The constructor
 * picks the icon, the description text and the button label from the action type, value and key.
 * LoadContent subscribes to the helper's completion event and to button selection, and
 * UnloadContent detaches both. Pressing share runs BeSocial, which raises SocialScreen.pleaseWait
 * and starts a follow or share request. The completion handler records a successful action in the
 * global share lists, saves, marks the social screen for refresh and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using static TKara.GameSettings;

using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Net;
using FloodedHelperEngine;
using SharedClasses;
using SharedClasses.Social;


namespace TKara
{
    class Facebook_ShareMsg : CommonMsgScreenBase
    {
        #region settings

        #endregion
        #region privates
        /// <summary>
        /// The constructor overwrites this. The value length is the case that never changes
        /// SocialScreen.pleaseWait and never records anything in the share lists.
        /// </summary>
        GameSettings.SharedItem.SocialPointsType socialpointstype = GameSettings.SharedItem.SocialPointsType.length;

        string commentString = "";
        string descriptionString = "";
        /// <summary>
        /// When true, Draw lays out commentBoxRectangle and HandleInput opens a text prompt on a
        /// click inside it. The constructor sets it false.
        /// </summary>
        bool canAddComment = false;
        

        /// <summary>
        /// Holds whether this screen had focus on the previous Update. Update compares it with the
        /// current frame to spot the frame where focus comes back.
        /// </summary>
        bool lastFocus = true; // used on update
        string defaultComment = null;
        string addmessagehereString = null;

        /// <summary>
        /// For medal shares this picks the medal tier (0 to 3), and for score shares it is the
        /// score itself. Both it and share_key go to the share-list recorders on success.
        /// </summary>
        int share_value = 0;
        int share_key = 0;

        // social details
        string websiteUrl = "http://www.puzzlestudio.example/tkara";
        /// <summary>
        /// Atlas rectangle of the preview icon. It starts as the logo tile and is replaced by the
        /// medal tile for medal shares.
        /// </summary>
        Rectangle icon_srcRec;
        /// <summary>
        /// icon_url and icon_path are passed to Share together with the description, title and site
        /// link.
        /// </summary>
        string icon_url = "http://www.puzzlestudio.example/u/1/socials/socials_tkara_logo_320.png";
        string icon_path = "socials_tkara_logo_320.png";

        /// <summary>
        /// A plain atlas tile that Draw stretches through its scale argument to fill solid
        /// rectangles.
        /// </summary>
        Rectangle blank_srcRec;

        string gameTitle = "T-Kara Puzzles";
        /// <summary>
        /// Only Draw assigns this, while canAddComment is true. HandleInput hit-tests against it,
        /// so it stays empty until a frame has drawn the box.
        /// </summary>
        Rectangle commentBoxRectangle;

        /// <summary>
        /// The process-wide helper instance. Other screens may also listen to it, so the completion
        /// handler filters by network.
        /// </summary>
        SocialHelperBase socialHelper = null;
        #endregion

        /// <summary>
        /// Passes zero for the share value and the share key, which suits action types that carry
        /// no medal or score.
        /// </summary>
        public Facebook_ShareMsg(GameSettings.SharedItem.SocialPointsType _socialpointstype, string _title, string _defaultComment, bool _isAuthenticating)
            : this(_socialpointstype, _title, _defaultComment, _isAuthenticating, 0, 0)
        { 
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_socialpointstype"></param>
        public Facebook_ShareMsg(GameSettings.SharedItem.SocialPointsType _socialpointstype, string _title, string _defaultComment, bool _isAuthenticating, int _share_value, int _share_key)
            : base(_title, TeakGame.screenManager.FontBold, 0.7f, null, 0.8f)
        {
            // All five arguments are kept in fields so that applicationIsTombstoning can save
            // them.
            socialpointstype = _socialpointstype;
            title = _title;
            defaultComment = _defaultComment;
            share_value = _share_value;
            share_key = _share_key;

            lastFocus = true;

            commentString = "";
            // With exitOnClick cleared, this class closes the dialog itself: through ExitScreen on
            // cancel, and only after a successful completion on share.
            exitOnClick = false;

            canAddComment = false;

            addmessagehereString = StringsBase.Get("social_addmessagehere");

            box_back_color = new Color(29, 50, 81);
            // Label of the share button. Every branch below sets it to the same post string.
            string itemString = "";

            gameTitle = "T-Kara Puzzles";
            websiteUrl = "http://www.puzzlestudio.example/tkara";

            icon_url = "http://www.puzzlestudio.example/u/1/socials/socials_tkara_logo_320.png";
            icon_path = "socials_tkara_logo_320.png";
            icon_srcRec = Global.MenuMaterial.GetTileByName("logo").SourceRectangle;

            blank_srcRec = Global.MenuMaterial.GetTileByName("blank").SourceRectangle;

            descriptionString = StringsBase.Get("social_fb_msg_checkout");

            // Medal and score shares build their description from the value and key. All other
            // types keep the generic checkout description.
            if (_socialpointstype == GameSettings.SharedItem.SocialPointsType.sharemedalonmywall || _socialpointstype == GameSettings.SharedItem.SocialPointsType.sharescoreonmywall)
            {
                commentString = _defaultComment;
                string medal_suffix = "b";
                if (_socialpointstype == GameSettings.SharedItem.SocialPointsType.sharemedalonmywall)
                {
                    // Maps the tier to a suffix: 0 gives b, 1 gives s, 2 gives g and 3 gives d.
                    // Any other value keeps b.
                    if (_share_value == 0)
                        medal_suffix = "b";
                    else if (_share_value == 1)
                        medal_suffix = "s";
                    else if (_share_value == 2)
                        medal_suffix = "g";
                    else if (_share_value == 3)
                        medal_suffix = "d";
                    

                    // One suffix drives three matched items: the atlas tile, the remote image URL
                    // and the local file name. For example, a value of 2 gives the dc_medal_g tile
                    // and the file socials_tkara_medal_g.png.
                    icon_srcRec = Global.MenuMaterial.GetTileByName("dc_medal_" + medal_suffix).SourceRectangle;
                    icon_url = "http://www.puzzlestudio.example/u/1/socials/socials_tkara_medal_" + medal_suffix + ".png";
                    icon_path = "socials_tkara_medal_" + medal_suffix + ".png";

                    // Tier 3 has its own description string. The other tiers format the medal name
                    // into a shared template.
                    if (_share_value == 3)
                    {
                        descriptionString = StringsBase.Get("social_fb_msg_diamondmedal");
                    }
                    else
                    {
                        // A value of 0 gives the bronze string and 1 gives silver, read from the
                        // field, which already holds the parameter. Any other value gives the gold
                        // string.
                        string medaltype = _share_value == 0 ? StringsBase.Get("dc_bronz") : share_value == 1 ? StringsBase.Get("dc_silver") : StringsBase.Get("dc_guld");
                        descriptionString = string.Format(StringsBase.Get("social_fb_msg_medal"), medaltype);
                    }
                    
                }
                else
                {
                    // A key of 2 gives limited moves, 0 gives time attack, and any other key gives
                    // direct hit. The mode name is lower-cased, and the template receives the
                    // score as {0} and the mode as {1}; for example, key 0 with value 1500 formats
                    // 1500 and the time-attack name.
                    string sharedscore_type_string = (_share_key == 2 ? StringsBase.Get("menu_limitedmoves").ToLower() : (_share_key == 0 ? StringsBase.Get("menu_timeattack").ToLower() : StringsBase.Get("menu_directhit").ToLower()));
                    descriptionString = string.Format(StringsBase.Get("social_fb_msg_score"), _share_value, sharedscore_type_string);
                }
                itemString = StringsBase.Get("social_btn_post");
            }
            else if (_socialpointstype == GameSettings.SharedItem.SocialPointsType.length)
            {
                commentString = _defaultComment;
                itemString = StringsBase.Get("social_btn_post");
            }
            else
            {
                commentString = _defaultComment;
                itemString = StringsBase.Get("social_btn_post");
            }




            // The cancel button has no ID string, so Facebook_ShareMsg_Selected sends it to
            // ExitScreen. The share button's ID "share" must match the string tested there.
            AddButton(true, null, 100 + 75, StringsBase.Get("com_btn_cancel"));
            AddButton(false, "share", 1, 100 + 250, itemString, Global.MenuMaterial.GetTileByName("menuico_facebook").SourceRectangle, 0.30f, new Color(57, 79, 116), Color.White, Color.White);

            socialHelper = SocialHelperBase.Instance;
        }

        /// <summary>
        /// Saves the constructor arguments under screen-specific keys. A null default comment is
        /// stored as an empty string.
        /// </summary>
        public override void applicationIsTombstoning()
        {
            ScreenManagerBase.AddTombstoneVariable("facebook_sharemsg_socialpointstype", (int)socialpointstype);
            ScreenManagerBase.AddTombstoneVariable("facebook_sharemsg_title", title);
            ScreenManagerBase.AddTombstoneVariable("facebook_sharemsg_defaultComment", defaultComment == null ? "" : defaultComment);
            ScreenManagerBase.AddTombstoneVariable("facebook_sharemsg_share_value", share_value);
            ScreenManagerBase.AddTombstoneVariable("facebook_sharemsg_share_key", share_key);
            base.applicationIsTombstoning();
        }

        /// <summary>
        /// Load 
        /// </summary>
        public override void LoadContent()
        {
            // These subscriptions are undone in UnloadContent. Removing them with new delegates
            // works because C# delegate equality compares the target and the method.
            socialHelper.SocialHelperCompleted_Event += new SocialHelperCompleted_EventHandler(SocialHelperCompleted);
            Selected += new EventHandler<CommonMsgBtnEventArgs>(Facebook_ShareMsg_Selected);

            base.LoadContent();
        }

        /// <summary>
        /// Unload content 
        /// </summary>
        public override void UnloadContent()
        {
            // Clears SocialScreen.pleaseWait so that closing the dialog while a request is pending
            // does not leave the social screen waiting.
            socialHelper.Unload();
            socialHelper.SocialHelperCompleted_Event -= new SocialHelperCompleted_EventHandler(SocialHelperCompleted);
            Selected -= new EventHandler<CommonMsgBtnEventArgs>(Facebook_ShareMsg_Selected);

            SocialScreen.pleaseWait = false;
            base.UnloadContent();
        }

        public override void HandleInput(InputState input)
        {
            // Reacts only to a fresh click inside the comment box while commenting is enabled. The
            // IsOpen check stops a second prompt from opening over the first, and the prompt is
            // pre-filled with the current comment.
            if (input.NewClick && canAddComment && InputHelper.ClickedOnObject(input.ClickPosition, commentBoxRectangle))
            {
                if (!Input_MessageBox.IsOpen)
                    Input_MessageBox.Show(StringsBase.Get("social_addmessage"),"", commentString, false, StringsBase.Get("battle_add"), StringsBase.Get("com_btn_cancel"), ScreenManager_RecievedPopupTextInput);
            }
            base.HandleInput(input);
        }

        /// <summary>
        /// Stores the prompt's result as typed. Draw shortens long text only for display.
        /// </summary>
        void ScreenManager_RecievedPopupTextInput(object sender, Input_MessageBoxEventArgs e)
        {
            commentString = e.Result;
        }

        /// <summary>
        /// When a button is clicked...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Facebook_ShareMsg_Selected(object sender, CommonMsgBtnEventArgs e)
        {
            // Any button other than share, including cancel, closes the dialog.
            if (e.ID_string == "share")
            {
                BeSocial();
            }
            else
            {
                ExitScreen();
            }
        }

        private void OnGotFocus()
        {
        }

        /// <summary>
        /// Update!
        /// </summary>
        /// <param name="elapsedTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Calls OnGotFocus once, on the frame where focus returns. For example, if another
            // screen held focus on frame N, lastFocus is false, and a clear frame N+1 triggers it.
            // Because lastFocus starts true, the first frame never triggers it.
            if (lastFocus == false && otherScreenHasFocus == false && coveredByOtherScreen == false)
            {
                OnGotFocus();
            }
            lastFocus = !otherScreenHasFocus;

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Only Facebook results are handled, since the helper instance is shared. On success the
        /// type decides which share list records the action, and each branch saves both to the
        /// cloud and locally before the dialog exits.
        /// </summary>
        private void SocialHelperCompleted(object sender, SocialHelperCompleted_EventArgs e)
        {
            if (e.network == SocialHelperBase.SocialNetworkType.Facebook)
            {
                if (e.success)
                {
                    SocialScreen.pleaseWait = false;
                    if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length)
                    {
                        if (socialpointstype == GameSettings.SharedItem.SocialPointsType.follow)
                        {
                            Global.social_AddToShareList_follow(GameSettings.SharedItem.SocialNetworkEnum.Facebook);
                            Global.GlobalServicesManager.SaveInCloudIfNeeded();
                            Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                        }
                        else if (socialpointstype == GameSettings.SharedItem.SocialPointsType.sharemedalonmywall)
                        {
                            Global.social_AddToShareList_medal(share_key, share_value, GameSettings.SharedItem.SocialNetworkEnum.Facebook);
                            Global.GlobalServicesManager.SaveInCloudIfNeeded();
                            Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                        }
                        else if (socialpointstype == GameSettings.SharedItem.SocialPointsType.sharescoreonmywall)
                        {
                            Global.social_AddToShareList_score(share_key, share_value, GameSettings.SharedItem.SocialNetworkEnum.Facebook);
                            Global.GlobalServicesManager.SaveInCloudIfNeeded();
                            Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                        }
                        else if (socialpointstype == GameSettings.SharedItem.SocialPointsType.sharegameonwall)
                        {
                            Global.social_AddToShareList_sharegame(GameSettings.SharedItem.SocialNetworkEnum.Facebook);
                            Global.GlobalServicesManager.SaveInCloudIfNeeded();
                            Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                            // The old entry is removed first because Dictionary.Add throws on a
                            // duplicate key. Slot 0 then holds the tick count for 24 hours from
                            // now.
                            if (Global.Social_sharewaitdate.ContainsKey(0))
                            {
                                Global.Social_sharewaitdate.Remove(0);
                            }
                            Global.Social_sharewaitdate.Add(0, DateTime.Now.AddHours(24).Ticks);
                        }
                        SocialScreen.needRefresh = true;
                    }
                    ExitScreen();
                }

                // Runs on failure as well, so the waiting flag is always cleared for non-length
                // types once Facebook reports back.
                if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length)
                {
                    SocialScreen.pleaseWait = false;
                }
            }
        }

        /// <summary>
        /// Raises the waiting flag before any call that can throw, then starts a Follow or a Share.
        /// Share receives the description with newlines turned into spaces; commentString is only
        /// normalized from null here. On an exception the message is shown and the flag is lowered.
        /// Otherwise the flag stays up until SocialHelperCompleted runs.
        /// </summary>
        private void BeSocial()
        {
            try
            {
                if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length)
                {
                    SocialScreen.pleaseWait = true;
                }

                if (commentString == null)
                    commentString = "";

                socialHelper.Init(SocialHelperBase.SocialNetworkType.Facebook);
                if (socialpointstype == GameSettings.SharedItem.SocialPointsType.follow)
                {
                    socialHelper.Follow(SocialHelperBase.SocialNetworkType.Facebook);
                }
                else
                {
                    socialHelper.Share(SocialHelperBase.SocialNetworkType.Facebook, descriptionString.Replace("\n", " "), gameTitle, websiteUrl, icon_path, icon_url);
                }
                
            }
            catch (Exception ex)
            {
                Global.DisplayMessage("Exception during post: " + ex.Message);
                if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length) 
                {
                    SocialScreen.pleaseWait = false;
                }
            }
        }

        /// <summary>
        /// Draw 
        /// </summary>
        /// <param name="elapsedTime"></param>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            // SmoothStep eases TransitionPosition, scaled by the screen width, into a horizontal
            // slide. At 0 the panel is centred; at 0.5 on a 1280-pixel screen it sits 640 pixels
            // to the right.
            float transitionOffsetX = MathHelper.SmoothStep(0, 1, TransitionPosition);
            float transitionWidth = Global.screenResolution.X * transitionOffsetX;
            SpriteBatch sp = screenManager.SpriteBatch;

            // Follow requests draw nothing beyond the base dialog.
            if (socialpointstype != GameSettings.SharedItem.SocialPointsType.follow)
            {
                {
                    sp.Begin();
                    float icoScale = 0.8f * screenScale;
                    // Starts at the left edge of the centred dialog box, 110 scaled units below
                    // its top.
                    Vector2 inputError_pos = new Vector2(Global.screenResolution.X * 0.5f + transitionWidth - (width * screenScale) * 0.5f,
                    Global.screenResolution.Y * 0.5f - (height * screenScale) * 0.5f + (110) * screenScale);
                    if (canAddComment)
                    {
                        float newCommentHeight = 40;

                        // The rectangle is recorded for HandleInput's hit test. A black fill with
                        // a white fill inset by 2 units on each side forms a bordered box.
                        commentBoxRectangle = new Rectangle((int)inputError_pos.X, (int)inputError_pos.Y, (int)(width * screenScale), (int)(newCommentHeight * screenScale));
                        sp.Draw(Global.MenuMaterial.Texture, inputError_pos, blank_srcRec, Color.Black * TransitionAlpha, 0, Vector2.Zero, new Vector2(width * screenScale, newCommentHeight * screenScale), SpriteEffects.None, 0);
                        sp.Draw(Global.MenuMaterial.Texture, inputError_pos + new Vector2(2, 2) * screenScale, blank_srcRec, Color.White * TransitionAlpha, 0, Vector2.Zero, new Vector2(width - 4, newCommentHeight - 4) * screenScale, SpriteEffects.None, 0);
                        if (commentString != null && commentString.Length > 0)
                        {
                            // Text longer than 60 characters is cut to 58 characters plus two
                            // dots. For example, a 75-character comment shows its first 58
                            // characters followed by "..".
                            sp.DrawString(message_font, (commentString.Length > 60 ? commentString.Substring(0, (60 - 2)) + ".." : commentString), inputError_pos + new Vector2(10 * screenScale, 8 * screenScale), Color.Black * TransitionAlpha, 0, Vector2.Zero, message_scale * 0.9f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            sp.DrawString(message_font, addmessagehereString, inputError_pos + new Vector2(10 * screenScale, 8 * screenScale), new Color(100, 100, 100) * TransitionAlpha, 0, Vector2.Zero, message_scale * 0.9f, SpriteEffects.None, 0);
                        }
                    }
                    // The preview panel starts 160 units down. Its translucent background is as
                    // tall as the scaled icon plus 40 units, which leaves 20 units of padding
                    // above and below.
                    inputError_pos = new Vector2(Global.screenResolution.X * 0.5f + transitionWidth - (width * screenScale) * 0.5f,
                    Global.screenResolution.Y * 0.5f - (height * screenScale) * 0.5f + (160) * screenScale);
                    sp.Draw(Global.MenuMaterial.Texture, inputError_pos, blank_srcRec, Color.White * 0.2f * TransitionAlpha, 0, Vector2.Zero, new Vector2(width * screenScale, icon_srcRec.Height * icoScale + 40 * screenScale), SpriteEffects.None, 0);
                    inputError_pos.X += 20 * screenScale;
                    inputError_pos.Y += 20 * screenScale;
                    sp.Draw(Global.MenuMaterial.Texture, inputError_pos, blank_srcRec, Color.Black * 0.2f * TransitionAlpha, 0, Vector2.Zero, new Vector2(icon_srcRec.Width, icon_srcRec.Height) * icoScale, SpriteEffects.None, 0);
                    sp.Draw(Global.MenuMaterial.Texture, inputError_pos, icon_srcRec, Color.White * TransitionAlpha, 0, new Vector2(0, 0), icoScale, SpriteEffects.None, 0);
                    // The text column starts after the icon plus a 20-unit gap.
                    inputError_pos.X += icoScale * icon_srcRec.Width + 20 * screenScale;

                    Vector2 primaStrMeasure = message_font.MeasureString(descriptionString);
                    float maxMsgW = ((width - 40) * screenScale - (icoScale * icon_srcRec.Width + 20 * screenScale));
                    // The scale only ever shrinks, fitting the description into the width left
                    // beside the icon. With a width of 600, a screenScale of 1 and a 320-pixel
                    // icon at 0.8, the available width is 560 - 276 = 284. An empty description
                    // measures 0 wide, so the float division gives infinity and Min falls back to
                    // the normal scale.
                    float txtScale = System.Math.Min(message_scale * 0.9f * screenScale, maxMsgW / primaStrMeasure.X);
                    sp.DrawString(message_font, descriptionString, inputError_pos, Color.White * TransitionAlpha, 0, Vector2.Zero, txtScale, SpriteEffects.None, 0);
                    // Moves down by the full height of the description, including its line breaks,
                    // so the link is drawn directly under it at the same scale.
                    inputError_pos.Y += message_font.MeasureString(descriptionString).Y * txtScale;
                    sp.DrawString(message_font, websiteUrl, inputError_pos, new Color(220,220,220) * TransitionAlpha, 0, Vector2.Zero, txtScale, SpriteEffects.None, 0);
                    sp.End();
                }
            }
        }
    }
}

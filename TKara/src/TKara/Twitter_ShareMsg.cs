/*
 * Shows a Twitter confirmation dialog that either follows the account or posts a text made of the
 * comment and a description chosen from the action type, value and key. Events are wired and
 * unwired in LoadContent and UnloadContent as in the Facebook dialog. Pressing share raises
 * SocialScreen.pleaseWait, sends the request and lowers the flag again in a finally block. The
 * completion handler records successes in the share lists and closes the dialog for shares but not
 * for follows. Regaining focus, including after tombstoning, forwards to the helper's OnFocus.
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
    class Twitter_ShareMsg : CommonMsgScreenBase
    {
        #region settings

        #endregion
        #region privates

        /// <summary>
        /// The constructor overwrites this. The value length is the case that never changes the
        /// waiting flag and never records anything in the share lists.
        /// </summary>
        GameSettings.SharedItem.SocialPointsType socialpointstype = GameSettings.SharedItem.SocialPointsType.length;

        /// <summary>
        /// Set from the default comment and placed in front of the description in the posted text,
        /// with no separator.
        /// </summary>
        string commentString = "";
        string descriptionString;

        /// <summary>
        /// Update compares this with the current frame to spot regained focus.
        /// applicationIsTombstoning sets it false so that the next clear frame calls OnGotFocus.
        /// </summary>
        bool lastFocus = true; // used on update
        /// <summary>
        /// The medal tier or the score, as in the Facebook dialog. share_key picks the score mode
        /// and is passed, together with the value, to the share-list recorders.
        /// </summary>
        int share_value = 0;
        int share_key = 0;
        string defaultComment = null;

        /// <summary>
        /// A plain tile stretched through its scale argument to draw the preview background.
        /// </summary>
        Rectangle blank_srcRec;

        /// <summary>
        /// The process-wide helper instance, shared with other screens, which is why completion
        /// results are filtered by network.
        /// </summary>
        SocialHelperBase socialHelper = null;
        #endregion
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_socialpointstype"></param>
        public Twitter_ShareMsg(GameSettings.SharedItem.SocialPointsType _socialpointstype, string _title, string _defaultComment)
            :this(_socialpointstype, _title, _defaultComment, 0,0)
        { 
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_socialpointstype"></param>
        public Twitter_ShareMsg(GameSettings.SharedItem.SocialPointsType _socialpointstype, string _title, string _defaultComment, int _share_value, int _share_key)
            : base(_title, TeakGame.screenManager.FontBold, 0.7f, null, 0.8f)
        {
            title = _title;
            defaultComment = _defaultComment;
            socialpointstype = _socialpointstype;
            share_value = _share_value;
            share_key = _share_key;

            // This dialog has no comment editor, so the default comment goes straight into the
            // posted text.
            commentString = _defaultComment;
            lastFocus = true;

            box_back_color = new Color(30, 79, 106);
            // The dialog is closed only by ExitScreen in this class: on cancel, or after a
            // successful share completion.
            exitOnClick = false;

            string shareBtnString = StringsBase.Get("social_btn_post");
            blank_srcRec = Global.MenuMaterial.GetTileByName("blank").SourceRectangle;

            // Follow replaces the dialog message and the button label. Medal and score shares
            // replace the description. Every other type keeps the checkout text.
            descriptionString = StringsBase.Get("social_tw_msg_checkout");
            if (socialpointstype == GameSettings.SharedItem.SocialPointsType.follow)
            {
                message = StringsBase.Get("social_tw_follow");
                shareBtnString = StringsBase.Get("social_btn_follow");
            }
            else if (_socialpointstype == GameSettings.SharedItem.SocialPointsType.sharemedalonmywall || _socialpointstype == GameSettings.SharedItem.SocialPointsType.sharescoreonmywall)
            {
                if (_socialpointstype == GameSettings.SharedItem.SocialPointsType.sharemedalonmywall)
                {
                    // Tier 3 uses its own string. Otherwise 0 gives bronze, 1 gives silver (read
                    // from the already-assigned field) and any other value gives gold.
                    if (_share_value == 3)
                    {
                        descriptionString = StringsBase.Get("social_tw_msg_diamondmedal");
                    }
                    else
                    {
                        string medaltype = _share_value == 0 ? StringsBase.Get("dc_bronz") : share_value == 1 ? StringsBase.Get("dc_silver") : StringsBase.Get("dc_guld");
                        descriptionString = string.Format(StringsBase.Get("social_tw_msg_medal"), medaltype);
                    }
                }
                else
                {

                    // A key of 2 gives limited moves, 0 gives time attack, and anything else gives
                    // direct hit, lower-cased. The template receives the score as {0} and the mode
                    // as {1}.
                    string sharedscore_type_string = (_share_key == 2 ? StringsBase.Get("menu_limitedmoves").ToLower() : (_share_key == 0 ? StringsBase.Get("menu_timeattack").ToLower() : StringsBase.Get("menu_directhit").ToLower()));
                    descriptionString = string.Format(StringsBase.Get("social_tw_msg_score"), _share_value, sharedscore_type_string);
                }
            }

            socialHelper = SocialHelperBase.Instance;

            // The ID "share" must match the test in Twitter_ShareMsg_Selected. The cancel button
            // has no ID and falls through to ExitScreen.
            AddButton(true, null, 100 + 75, StringsBase.Get("com_btn_cancel"));
            AddButton(false, "share", 1, 100 + 250, shareBtnString, Global.MenuMaterial.GetTileByName("menuico_twitter").SourceRectangle, 0.30f, new Color(49, 100, 127), Color.White, Color.White);
        }
        /// <summary>
        /// Load 
        /// </summary>
        public override void LoadContent()
        {
            // These subscriptions are matched by the removals in UnloadContent, which rely on
            // delegate equality by target and method.
            socialHelper.SocialHelperCompleted_Event += new SocialHelperCompleted_EventHandler(SocialHelperCompleted);
            Selected += new EventHandler<CommonMsgBtnEventArgs>(Twitter_ShareMsg_Selected);
            base.LoadContent();
        }

        /// <summary>
        /// Unload content 
        /// </summary>
        public override void UnloadContent()
        {
            // Unlike the Facebook dialog, unloading does not touch SocialScreen.pleaseWait.
            socialHelper.Unload();
            socialHelper.SocialHelperCompleted_Event -= new SocialHelperCompleted_EventHandler(SocialHelperCompleted);
            Selected -= new EventHandler<CommonMsgBtnEventArgs>(Twitter_ShareMsg_Selected);
            base.UnloadContent();
        }

        #region twitter

        /// <summary>
        /// Only Twitter results are handled. A successful follow is recorded and saved and the
        /// social screen is marked for refresh, but the dialog stays open. A successful share is
        /// recorded according to its type, after which the dialog closes.
        /// </summary>
        private void SocialHelperCompleted(object sender, SocialHelperCompleted_EventArgs e)
        {
            if (e.network == SocialHelperBase.SocialNetworkType.Twitter)
            {
                if (socialpointstype == GameSettings.SharedItem.SocialPointsType.follow)
                {
                    if (e.success)
                    {
                        if (socialpointstype == GameSettings.SharedItem.SocialPointsType.follow)
                        {
                            Global.social_AddToShareList_follow(GameSettings.SharedItem.SocialNetworkEnum.Twitter);
                            Global.GlobalServicesManager.SaveInCloudIfNeeded();
                            Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                            SocialScreen.needRefresh = true;
                        }
                    }

                    // The waiting flag is cleared on both success and failure.
                    if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length)
                    {
                        SocialScreen.pleaseWait = false;
                    }
                }
                else
                {
                    if (e.success)
                    {
                        if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length)
                        {
                            if (socialpointstype == GameSettings.SharedItem.SocialPointsType.sharemedalonmywall)
                            {
                                Global.social_AddToShareList_medal(share_key, share_value, GameSettings.SharedItem.SocialNetworkEnum.Twitter);
                                Global.GlobalServicesManager.SaveInCloudIfNeeded();
                                Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                            }
                            else if (socialpointstype == GameSettings.SharedItem.SocialPointsType.sharescoreonmywall)
                            {
                                Global.social_AddToShareList_score(share_key, share_value, GameSettings.SharedItem.SocialNetworkEnum.Twitter);
                                Global.GlobalServicesManager.SaveInCloudIfNeeded();
                                Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                            }
                            else if (socialpointstype == GameSettings.SharedItem.SocialPointsType.sharegameonwall)
                            {
                                Global.social_AddToShareList_sharegame(GameSettings.SharedItem.SocialNetworkEnum.Twitter);
                                Global.GlobalServicesManager.SaveInCloudIfNeeded();
                                Global.SaveManager.SaveLoadRequest(SaveManagerBase.SaveLoadRequestFlag.userdata_save);
                                // The entry is removed before Add because Dictionary.Add throws on
                                // an existing key. Slot 1 holds the tick count for 24 hours from
                                // now, separate from slot 0, which the Facebook dialog uses.
                                if (Global.Social_sharewaitdate.ContainsKey(1))
                                {
                                    Global.Social_sharewaitdate.Remove(1);
                                }
                                Global.Social_sharewaitdate.Add(1, DateTime.Now.AddHours(24).Ticks);
                            }
                            SocialScreen.needRefresh = true;
                        }
                        ExitScreen();
                    }

                    // Lowers the flag whatever the outcome, for every type except length.
                    if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length)
                    {
                        SocialScreen.pleaseWait = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when Update sees focus return and passes the event on to the shared helper.
        /// </summary>
        private void OnGotFocus()
        {
            socialHelper.OnFocus();
        }

        #endregion

        #region tombstoning

        public override void applicationIsTombstoning()
        {
            lastFocus = false;

            ScreenManagerBase.AddTombstoneVariable("twitter_sharemsg_socialpointstype", (int)socialpointstype);
            ScreenManagerBase.AddTombstoneVariable("twitter_sharemsg_title", title);
            ScreenManagerBase.AddTombstoneVariable("twitter_sharemsg_defaultComment", defaultComment == null ? "" : defaultComment);
            ScreenManagerBase.AddTombstoneVariable("twitter_sharemsg_share_value", share_value);
            ScreenManagerBase.AddTombstoneVariable("twitter_sharemsg_share_key", share_key);
            base.applicationIsTombstoning();
        }

        #endregion


        /// <summary>
        /// Update!
        /// </summary>
        /// <param name="elapsedTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Fires once on the frame where focus comes back. Because lastFocus starts true, a
            // fresh screen does not fire; after tombstoning it does.
            if (lastFocus == false && otherScreenHasFocus == false && coveredByOtherScreen == false)
            {
                OnGotFocus();
            }
            lastFocus = !otherScreenHasFocus;

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// When a button is clicked...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Twitter_ShareMsg_Selected(object sender, CommonMsgBtnEventArgs e)
        {
            // The finally block lowers the waiting flag as soon as the request call returns or
            // throws, so the flag covers only the synchronous part. The completion handler lowers
            // it again later.
            if (e.ID_string == "share")
            {
                try
                {
                    if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length)
                    {
                        SocialScreen.pleaseWait = true;
                    }
                    if (commentString == null)
                        commentString = "";
                    // The comment and the description are joined with no separator, and newlines
                    // become spaces. For example, "Nice!" and "A\nB" give "Nice!A B".
                    string totalMsg = commentString + descriptionString;
                    totalMsg = totalMsg.Replace("\n", " ");
                    socialHelper.Init(SocialHelperBase.SocialNetworkType.Twitter);
                    if (socialpointstype == GameSettings.SharedItem.SocialPointsType.follow)
                    {
                        socialHelper.Follow(SocialHelperBase.SocialNetworkType.Twitter);
                    }
                    else
                    {
                        // Title, link and both image arguments are null, so a tweet carries only
                        // the text.
                        socialHelper.Share(SocialHelperBase.SocialNetworkType.Twitter, totalMsg, null, null, null, null);
                    }
                }
                catch
                {
                    // The exception itself is discarded and the user sees a generic message.
                    Global.DisplayMessage("Something went wrong! :(");
                }
                finally
                {
                    if (socialpointstype != GameSettings.SharedItem.SocialPointsType.length)
                    {
                        SocialScreen.pleaseWait = false;
                    }
                }
            }
            else
            {
                ExitScreen();
            }

            
        }

        /// <summary>
        /// Draw 
        /// </summary>
        /// <param name="elapsedTime"></param>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            // SmoothStep of TransitionPosition, scaled by the screen width, slides the preview
            // sideways in step with the dialog.
            float transitionOffsetX = MathHelper.SmoothStep(0, 1, TransitionPosition);
            float transitionWidth = Global.screenResolution.X * transitionOffsetX;
            SpriteBatch sp = screenManager.SpriteBatch;

            // Follow requests draw no preview.
            if (socialpointstype != GameSettings.SharedItem.SocialPointsType.follow)
            {
                {
                    sp.Begin();
                    // The preview starts 170 units below the top of the dialog box on a
                    // translucent background of a fixed 110 units in height.
                    Vector2 inputError_pos = new Vector2(Global.screenResolution.X * 0.5f + transitionWidth - (width * screenScale) * 0.5f,
                    Global.screenResolution.Y * 0.5f - (height * screenScale) * 0.5f + (170) * screenScale);
                    sp.Draw(Global.MenuMaterial.Texture, inputError_pos, blank_srcRec, Color.White * 0.2f * TransitionAlpha, 0, Vector2.Zero, new Vector2(width * screenScale, 110 * screenScale), SpriteEffects.None, 0);
                    inputError_pos.X += 20 * screenScale;
                    inputError_pos.Y += 20 * screenScale;

                    Vector2 primaStrMeasure = message_font.MeasureString(descriptionString);
                    // The text may use the whole inner width, with 20 units of padding on each
                    // side. The scale only shrinks from the normal message scale to fit, and an
                    // empty description gives an infinite fit ratio, so Min keeps the normal
                    // scale.
                    float maxMsgW = (width - 40) * screenScale;
                    float txtScale = Math.Min(message_scale * 0.9f * screenScale, maxMsgW / primaStrMeasure.X);
                    sp.DrawString(message_font, descriptionString, inputError_pos, Color.White * TransitionAlpha, 0, Vector2.Zero, txtScale, SpriteEffects.None, 0);

                    sp.End();
                }
            }
        }

        
    }
}

/*
 * Builds the battle menu as a pivot screen. Loading content creates a content manager and a menu
 * material, then adds one button pivot for starting a new battle and three challenge-list pivots
 * for my-turn, their-turn and completed battles. Scroll direction and item spacing are recomputed
 * on each resolution change. Leaving the screen reopens the main menu unless one is already
 * present. While this screen is focused and uncovered, each update also asks the game's screen
 * manager to show profile info.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using System;
using System.IO;


using System.Linq;
using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
    internal class ChallengesScreen : BattleScreenBase
    {
        /// <summary>
        /// Hands the global services manager's UseTurn flag to the base screen.
        /// </summary>
        public ChallengesScreen()
            : base(GameSettings.Global.GlobalServicesManager.UseTurn)
        {

        }

        public override void LoadContent()
        {
            content = new ThreadSafeContentManager(ScreenManager.Game.Services, "Content");
            // Path.Combine joins the folder and file name, giving Textures\Tiles\MenuBattle on
            // Windows.
            BattleMenuMaterial = Material.LoadMaterial(content, Path.Combine( "Textures\\Tiles", "MenuBattle"));

            categories.Add(new PivotMenuSystem.ChallengesScreen_ButtonPivot(StringsBase.Get("battle_newbattle").ToUpper(), this));

            // categories.Count is read before each Add, so each list pivot gets its own position.
            // If the list started empty, these are 1, 2 and 3, after the button pivot at 0.
            categories.Add(new PivotMenuSystem.ChallengesScreen_ChallengeListPivot(StringsBase.Get("battle_menucat_myturn"), BattlesPivotItemBase.BattleListType.myTurn, categories.Count, isTurn, this));
            categories.Add(new PivotMenuSystem.ChallengesScreen_ChallengeListPivot(StringsBase.Get("battle_menucat_theirturn"), BattlesPivotItemBase.BattleListType.theirTurn, categories.Count, isTurn, this));
            categories.Add(new PivotMenuSystem.ChallengesScreen_ChallengeListPivot(StringsBase.Get("battle_menucat_completed"), BattlesPivotItemBase.BattleListType.completed, categories.Count, isTurn, this));
            // The pivots are added before the base call, so it runs with the complete category
            // list.
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        protected override void DisposeMe()
        {
            // Drops the reference to the material before the base disposal runs.
            BattleMenuMaterial = null;
            base.DisposeMe();
        }

        public override void ResolutionChanged()
        {
            // A phone whose width is not greater than its height always scrolls vertically.
            // Otherwise the UseVerticalMenu setting decides.
            if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
            {
                scrollDirection = PivotMenuScreenBase.ScrollDirection.Vertical;
            }
            else
                if (GameSettings.Global.UseVerticalMenu)
                {
                    scrollDirection = PivotMenuScreenBase.ScrollDirection.Vertical;

                }
                else
                {
                    scrollDirection = PivotMenuScreenBase.ScrollDirection.Horizontal;
                }

            // Spacing is set after the base call, so it overrides whatever the base leaves. For
            // example, with MenuScale 1.5, vertical spacing is 105 and horizontal spacing is 90.
            base.ResolutionChanged();
            if (scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
                spacing = 70.0f * GameSettings.Global.MenuScale;
            else
                spacing = 60.0f * GameSettings.Global.MenuScale;
        }

        protected override void OpenRequiredScreensOnExit()
        {
            // The main menu is added only when this check returns false, which avoids stacking a
            // second one.
            if (!screenManager.ContainsScreen(typeof(MainMenuScreen), true))
            {
                this.ScreenManager.AddScreen(new MainMenuScreen());
            }
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            // Profile info is requested only when no other screen has focus and nothing covers
            // this one.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                TeakGame.screenManager.DisplayProfileInfo();
            }
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }
    }
}

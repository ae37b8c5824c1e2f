/*
 * Runs an in-app purchase with no visuals of its own. Loading the screen starts the purchase for
 * the stored type, and Update then watches the purchase manager for an outcome. When the item
 * shows as owned, it raises AcceptedEH. When no purchase is in progress and loading is done, it
 * raises CancelledEH. In both cases the screen exits.
 */
using SolneRix;
using SharedClasses;
using static TKara.GameSettings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using System;


namespace TKara{
	class InAppPurchaseScreen : GameScreen{
        #region vars
        private InAppPurchaseType purchaseType;
		private bool invisible;
		private bool tryingToBuying;
        #endregion

        #region dispacher event
        public event EventHandler<EventArgs> CancelledEH;
        public event EventHandler<EventArgs> AcceptedEH;
        #endregion


        public InAppPurchaseScreen(InAppPurchaseType _purchaseType, bool _invisible){
			TransitionOnTime = 1f;
			TransitionOffTime = 0.3f;
			invisible = _invisible;
			// Passing false throws, so every instance that gets constructed is invisible and
			// starts its purchase in LoadContent.
			if(!_invisible) throw new System.NotSupportedException("InAppPurchaseScreen does not support visibility");
			purchaseType = _purchaseType;
			EnabledGestures = GestureType.Tap;
		}

        #region content
        public override void LoadContent() {
            if(invisible){
                ConvertTrial_Click();

                base.LoadContent();
            }
		}
		public override void HandleInput(InputState input) {
			base.HandleInput(input);
		}
        #endregion


        #region event
        /// <summary>
		/// Convert trial callback method.
		/// </summary>
		private void ConvertTrial_Click(){
			int myPlayerIndex = GameSettings.Global.Host;
			ConvertTrial_Click(myPlayerIndex);
		}

		/// <summary>
		/// Buy the game.
		/// </summary>
		/// <param name="playerIndex">Player index</param>
		private void ConvertTrial_Click(int playerIndex) {
			// This only starts the purchase; Update reads the result later through
			// InAppPurchasesOwned and IsPurchasing.
			GameSettings.Global.InAppPurchaseManager.Purchase(purchaseType);
			tryingToBuying = false;
		}
        #endregion


        #region update and draw
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen){
			if(!otherScreenHasFocus && !coveredByOtherScreen){
				// ContainsKey is checked before indexing, so an item with no entry counts as not
				// owned instead of throwing. Ownership is tested before the cancel branch, so an
				// owned item is reported as accepted, not cancelled.
				if(!IsExiting && ScreenState == ScreenState.Active && Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey((int)purchaseType) && Global.InAppPurchaseManager.InAppPurchasesOwned[(int)purchaseType]){
					if(AcceptedEH != null) AcceptedEH(this, EventArgs.Empty);
					ExitScreen();
				}else
				if(!IsExiting && ScreenState == ScreenState.Active && !tryingToBuying && !GameSettings.Global.InAppPurchaseManager.IsPurchasing && loadComplete){
					if(CancelledEH != null) CancelledEH(this, EventArgs.Empty);
					ExitScreen();
				}
			}
			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
		}

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }
        #endregion
    }
}

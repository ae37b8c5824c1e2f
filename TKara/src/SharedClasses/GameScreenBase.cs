using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content;
using System.Xml.Serialization;

namespace SharedClasses
{
	internal struct InputHelper
	{
		public static bool ClickedOnObject(Point mousePosition, Rectangle objectRectangle)
		{
			if (objectRectangle.Contains (mousePosition.X, mousePosition.Y)) {
				return true;
			}
			return false;
		}

		public static bool ClickedOnObject(Vector2 mousePosition, Rectangle objectRectangle)
		{
			// Unlike Rectangle.Contains, these checks include the right and bottom edges. For X=0
			// and Width=10, a touch at 10 counts as a hit.
			if (mousePosition.X >= objectRectangle.X && mousePosition.X <= objectRectangle.X + objectRectangle.Width)
			if (mousePosition.Y >= objectRectangle.Y && mousePosition.Y <= objectRectangle.Y + objectRectangle.Height) {
				return true;
			}
			return false;
		}

		public static bool ClickedOnObject(Vector2 mousePosition, Vector2 objectPosition, int objectWidth, int objectHeight)
		{
			if (mousePosition.X >= objectPosition.X && mousePosition.X <= objectPosition.X + objectWidth)
				if (mousePosition.Y >= objectPosition.Y && mousePosition.Y <= objectPosition.Y + objectHeight) {
					return true;
				}
			return false;
		}
	}

    public abstract class GameScreenBase
    {
        #region Properties

        private bool isPopup = false;
        public bool IsPopup
        {
            get { return isPopup; }
            protected set { isPopup = value; }
        }

        private float transitionOnTime = 0;
        public float TransitionOnTime
        {
			get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }

        private float transitionOffTime = 0;
        public float TransitionOffTime
        {
            get { return transitionOffTime; }
            protected set { transitionOffTime = value; }
        }

        private float transitionPosition = 1;
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }

        /// <summary>
        /// TransitionPosition runs from 1, fully off, to 0, fully on, so alpha goes from 0 to 1 as
        /// the screen fades in.
        /// </summary>
        public float TransitionAlpha
        {
            get { return 1f - TransitionPosition; }
        }

        private ScreenState screenState = ScreenState.TransitionOn;
        public ScreenState ScreenState
        {
            get { return screenState; }
            protected set { screenState = value; }
        }

        private bool isNew = false;
        public bool IsNew
        {
            get { return isNew; }
            protected set { isNew = value; }
        }

        private bool isExiting = false;
        public bool IsExiting
        {
            get { return isExiting; }
            protected internal set { isExiting = value; }
        }

        public bool IsActive
        {
            get
            {
				// A screen still fading in already counts as active and may take input, but a
				// screen fading out does not.
				return !otherScreenHasFocus &&
                       (screenState == ScreenState.TransitionOn ||
                        screenState == ScreenState.Active);
            }
        }

        protected ScreenManagerBase screenManager;
        public ScreenManagerBase ScreenManager
        {
            get { return screenManager; }
            internal set { screenManager = value; }
        }

        protected bool loadComplete;
        public bool LoadComplete
        {
            get { return loadComplete; }
        }

        private bool isTopMost = false;
        public bool IsTopMost
        {
            get { return isTopMost; }
            set { isTopMost = value; }
        }

        private GestureType enabledGestures = GestureType.None;
        public GestureType EnabledGestures
        {
            get { return enabledGestures; }
            protected set
            {
                enabledGestures = value;
                // if this is the active screen then the gesture should be applied
                if (ScreenState == ScreenState.Active)
                    TouchPanel.EnabledGestures = value;
            }
        }

        protected InputStateBase.ActionSetName inputActionSet;
        public InputStateBase.ActionSetName InputActionSet
        {
            get { return inputActionSet; }
        }

        float loadAlpha = 0;

        #endregion

        #region Initialization

        /// <summary>
        /// called when added to the screen manager. try to only setup things here that
        /// you need a GraphicsDevice for, not anything that you can setup in LoadContent.
        /// that way LoadContent can be called again independent of this.
        /// </summary>
		[Obfuscation(Feature = "renaming")]
		public virtual void Initialize() { }

        /// <summary>
        /// Load graphics content for the game screen.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual void LoadContent()
        {
            loadComplete = true;
            isNew = true;
        }

        /// <summary>
        /// BackgroundLoad runs on a thread-pool task. Overrides must not touch the GraphicsDevice
        /// without care, and must set loadComplete themselves when done.
        /// </summary>
        protected void Run_BackgroundLoad()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    BackgroundLoad();
                }
                );
        }

        [Obfuscation(Feature = "renaming")]
        protected virtual void BackgroundLoad() { }
        /// <summary>
        /// Unloads graphics content for this screen.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual void UnloadContent()
        {
            loadComplete = false;
        }

        #endregion

        #region Update and Draw

        bool otherScreenHasFocus = false;

        /// <summary>
        /// Allows the screen to run logic, such as updating the transition
        /// position. Unlike HandleInput, this method is called regardless
        /// of whether the screen is active, hidden, or in the middle of a
        /// transition.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The focus flag is recorded even before loading finishes, so IsActive reflects it
            // while the loading display is shown.
            this.otherScreenHasFocus = otherScreenHasFocus;
            if (!loadComplete)
                return;

            if (isExiting)
            {
                // If the screen is going away to die, it should transition off.
				screenState = ScreenState.TransitionOff;
				// UpdateTransition returns false once the fade-out reaches 1. isExiting is cleared
				// so that removal happens only once.
				if (!UpdateTransition(elapsedTime, TransitionOffTime, 1))
				{
					// When the transition finishes, remove the screen.
					ScreenManager.RemoveScreen(this);
					isExiting = false;
				}
            }
            else if (coveredByOtherScreen)
            {
                // If the screen is covered by another, it should transition off.
				if (UpdateTransition(elapsedTime, TransitionOffTime, 1))
				{
					// Still busy transitioning.
					screenState = ScreenState.TransitionOff;
				}
				else
				{
					// Transition finished!
					screenState = ScreenState.Hidden;
				}
			}
			else
			{
				// Otherwise the screen should transition on and become active.
				if (UpdateTransition(elapsedTime, TransitionOnTime, -1))
				{
					// Still busy transitioning.
					screenState = ScreenState.TransitionOn;
				}
				else
				{
					// Transition finished!
					screenState = ScreenState.Active;
					// A screen is only "new" until its first transition on completes.
					isNew = false;
				}
			}
		}


		/// <summary>
		/// Helper for updating the screen transition position.
		/// </summary>
		bool UpdateTransition(float elapsedTime, float time, int direction)
		{
			// How much should we move by?
			float transitionDelta;

			// A zero duration completes the transition in a single frame instead of dividing by
			// zero.
			if (time == 0)
				transitionDelta = 1;
			else
				transitionDelta = elapsedTime / time;

			// Update the transition position.
			transitionPosition += transitionDelta*direction;

			// Did we reach the end of the transition?
			if (((direction < 0) && (transitionPosition <= 0)) ||
				((direction > 0) && (transitionPosition >= 1)))
			{
				// Clamping stops overshoot. For example, 0.95 plus 0.1 gives 1.05, which is stored
				// as 1.
				transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
				return false;
			}

			// Otherwise we are still busy transitioning.
			return true;
		}


        /// <summary>
        /// Handles user input. This method will only be called when the screen is active.
        /// Screen is active but not presently transitioning off - might regret this down
        /// the line.. if we want to allow pausing during transistion off screens
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual void HandleInput(InputState input)
        {
            if (!loadComplete)
                return;
        }

        /// <summary>
        /// after the input has been parsed, you will have a list of clicked on or clicked over
        /// items to check if any outcomes are to be shown (ie menu items changing on highlight)
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual void UpdatePostInput(float elapsedTime)
        {
            if (!loadComplete)
                return;
        }

        public void DrawLoading(float elapsedTime)
        {
			// load splash screen
			if (loadComplete == false)
			{
                if (ScreenManager !=null && ScreenManager.Font != null)
                { 
					// The text fades in at 0.2 per second and is capped at 0.3 alpha, reaching the
					// cap after 1.5 seconds.
					loadAlpha = Math.Min (loadAlpha + elapsedTime * 0.2f, 0.3f);
					ScreenManager.SpriteBatch.Begin();

					if (GameSettings.Global.LoadingTexture != null)
					{
						// The texture is drawn centred on the screen at full opacity, not with
						// loadAlpha.
						screenManager.SpriteBatch.Draw(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, new Color(1f, 1f, 1f), 0, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);
					}
					else
					{
						string drawString = "Loading..";
						screenManager.SpriteBatch.DrawString(ScreenManager.Font, drawString, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), new Color(1f,1f,1f) * loadAlpha, 0, ScreenManager.Font.MeasureString(drawString) * 0.5f, 1, SpriteEffects.None, 0);
					}
					ScreenManager.SpriteBatch.End();
				}
			}
		}

        [Obfuscation(Feature = "renaming")]
        public virtual void Draw(float elapsedTime)
        { }
        
        [Obfuscation(Feature = "renaming")]
        public virtual void PreRender(float elapsedTime)
        { }
        #endregion

        #region System Events

        public virtual void applicationActivated()
        { }

        public virtual void applicationDeactivated()
        { }


        // When exited.
        [Obfuscation(Feature = "renaming")]
        public virtual void applicationWillTerminate()
        { }

        public virtual void applicationWillSave()
        { }

        [Obfuscation(Feature = "renaming")]
        public virtual void applicationIsTombstoning()
        { }

        public virtual void applicationResumeTombstoning()
        { }

        public virtual void ResolutionChanged()
        { }

        public virtual void GraphicsDevice_DeviceReset()
        { }

        #endregion

        #region Manage Screens
        /// <summary>
        /// Informs the screen that it is being removed from the screen manager
        /// and is about to fadeout and then be killed.
        /// </summary>
        [Obfuscation(Feature = "renaming")]
        public virtual void ExitScreen()
        {
            // With no fade-out time, the screen is removed at once and never enters the exiting
            // state.
            if (TransitionOffTime == 0)
            {
                // If the screen has a zero transition time, remove it immediately.
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                // Otherwise flag that it should transition off and then exit.
                isExiting = true;
            }
        }
        #endregion
    }
}

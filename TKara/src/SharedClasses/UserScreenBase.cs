/*
 * Provides the shared base for account screens: colour and size settings, a centred box scaled by
 * MenuScale, an optional back sprite near the top-left corner, and storage for text input fields.
 * LoadContent and ResolutionChanged both run the virtual SetBtnRectangles, so derived layouts
 * follow the screen size. HandleInput exits when the back sprite is tapped and tracks whether it
 * is held. Input popups report through InputPopupClosed, which trims the text and lets the derived
 * DoesStringContainIlligalCharacters reject it before it is stored. Draw paints a full-screen
 * backdrop, then the box with its shadow and border, then the back sprite.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SharedClasses.Helpers;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
#endregion

namespace SharedClasses
{
    abstract class UserScreenBase : GameScreenBase
    {
        #region Variables

        //Colors
        protected Color background_color = new Color(100, 100, 100);

        protected Color box_color = Color.LightGray;
        protected Color boxBorder_color = new Color(128, 128, 128);
        protected Color boxShadow_color = Color.Black;

        protected Color btnColor = new Color(100, 100, 100);
        protected Color btnTouchColor = Color.LightSlateGray;
        protected Color btnBorderColor = Color.White;
        protected Color btnFont_color = Color.White;
        protected Color btnFontTouch_color = new Color(45, 45, 45);

        protected Color inputBack_color = Color.White;
        protected Color inputBackSelect_color = new Color(225, 234, 198);
        protected Color inputBorder_color = Color.White;
        protected Color inputTitle_color = Color.White;
        protected Color inputFont_color = Color.Black;

        //Variables for inputs
        protected int inputBorder_width = 1;

        //variables for btns
        protected int btnBorder_width= 2;

        /// <summary>
        /// A square of 450 MenuScale units per side, centred on screen; derived screens place their
        /// content relative to it.
        /// </summary>
        protected Rectangle box_rectangle;
        protected Rectangle boxBorder_rectangle;
        protected Rectangle boxShadow_rectangle;
        protected bool displayBox;

        protected float fontScale;
        protected SpriteFont font;

        protected ButtonsHelper buttons;

        /// <summary>
        /// One string per input field, allocated by the derived class; selectedInputField names the
        /// slot the open popup will write to.
        /// </summary>
        protected string[] inputValues;
        protected int selectedInputField;

        /// <summary>
        /// When true, the corner back sprite is shown and handled; LoginScreenBase adds text Back
        /// buttons only when it is false.
        /// </summary>
        protected bool DisplayBackBtn;
        Rectangle backBtn_Rectangle;
        public Rectangle BackBtn_Rectangle { get { return backBtn_Rectangle; } }
        /// <summary>
        /// Static, so the tile is looked up once and shared by every screen; a Width of 0 means it
        /// has not been looked up yet.
        /// </summary>
        static Rectangle backBtnSourceRectangle;
        /// <summary>
        /// True while the back sprite is held or was just tapped; it darkens the sprite in Draw and
        /// is reset on each HandleInput.
        /// </summary>
        bool backBtnPressed;
        #endregion
        public override void LoadContent()
        {
            //load content
            try
            {
                // A failed lookup is swallowed and leaves the source rectangle empty, so the
                // sprite gets no size.
                if (DisplayBackBtn)
                {
                    if (backBtnSourceRectangle.Width == 0)
                    {
                        backBtnSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("btn_back").SourceRectangle;
                    }
                    backBtn_Rectangle.Width = (int)((backBtnSourceRectangle.Width * GameSettings.Global.MenuScale));
                    backBtn_Rectangle.Height = (int)(backBtnSourceRectangle.Height * GameSettings.Global.MenuScale);
                }
            }
            catch { }

            // SetBtnRectangles builds backBtn_Rectangle anew and reapplies the size set above.
            SetBtnRectangles();

            base.LoadContent();
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();

            SetBtnRectangles();
        }

        /// <summary>
        /// At scale 1 on a 1280x720 screen the box is 450x450 at (415, 135), the border 452x452 at
        /// (414, 134), and the shadow the same size 5 pixels further right and down.
        /// </summary>
        protected virtual void SetBtnRectangles()
        {
            

            if (DisplayBackBtn)
            {
                if (GameSettings.Global.IsPhone || GameSettings.Global.TinyTablet)
                {
                    // Phones and tiny tablets place the back sprite 10 scaled units from the
                    // corner; other devices place it 50.
                    backBtn_Rectangle = new Rectangle((int)(10 * GameSettings.Global.MenuScale), (int)(10 * GameSettings.Global.MenuScale), 0, 0);
                }
                else
                {
                    backBtn_Rectangle = new Rectangle((int)(50 * GameSettings.Global.MenuScale), (int)(50 * GameSettings.Global.MenuScale), 0, 0);
                }

                if (backBtnSourceRectangle.Width > 0)
                {
                    backBtn_Rectangle.Width = (int)((backBtnSourceRectangle.Width * GameSettings.Global.MenuScale));
                    backBtn_Rectangle.Height = (int)(backBtnSourceRectangle.Height * GameSettings.Global.MenuScale);
                }
            }

            float width = 450f * GameSettings.Global.MenuScale, height = 450f * GameSettings.Global.MenuScale;
            float border = 1;
            float offset = 5 * GameSettings.Global.MenuScale;

            box_rectangle = new Rectangle((int)((GameSettings.Global.screenResolution.X - width) / 2f), (int)((GameSettings.Global.screenResolution.Y - height) / 2f), (int)width, (int)height);

            
            if (displayBox)
            {
                boxBorder_rectangle = new Rectangle(box_rectangle.X - (int)border, box_rectangle.Y - (int)border, box_rectangle.Width + (int)(border * 2f), box_rectangle.Height + (int)(border * 2f));
                boxShadow_rectangle = new Rectangle((int)(boxBorder_rectangle.X + offset), (int)(boxBorder_rectangle.Y + offset), boxBorder_rectangle.Width, boxBorder_rectangle.Height);
            }
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored until any transition in or out has finished.
            if (TransitionPosition != 0)
                return;

            backBtnPressed = false;
            if (DisplayBackBtn)
            {

                if (input.NewClick || input.IsMouseDown() || input.LastMouseDown())
                {
                    // A new tap on the sprite exits the screen, while a mouse held over it only
                    // shows the pressed state.
                    if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, backBtn_Rectangle))
                    {
                        ExitScreen();
                        backBtnPressed = true;
                    }
                    else if (input.IsMouseDown() && InputHelper.ClickedOnObject(input.GetMousePosition(), backBtn_Rectangle))
                    {
                        backBtnPressed = true;
                    }
                }
            }

            base.HandleInput(input);
        }

        /// <summary>
        /// Callback for the input popup; the caller must set selectedInputField before showing the
        /// popup, because the result is written to that slot.
        /// </summary>
        protected void InputPopupClosed(object sender, Input_MessageBoxEventArgs e)
        {
            SetFieldValue(selectedInputField, e.Result);
        }

        /// <summary>
        /// A null value leaves the field unchanged and returns true; otherwise the trimmed text is
        /// stored, unless the derived check rejects it, in which case false is returned.
        /// </summary>
        bool SetFieldValue(int fieldIndex, string value)
        {
            if (value != null)
            {
                value = value.Trim();

                if (DoesStringContainIlligalCharacters(fieldIndex, value))
                    return false;

                inputValues[fieldIndex] = value;
            }

            return true;
        }

        abstract protected bool DoesStringContainIlligalCharacters(int fieldIndex, string value);

        public override void Draw(float elapsedTime)
        {


            base.Draw(elapsedTime);

            screenManager.SpriteBatch.Begin();

            //Draw screen
            DrawingManager.DrawFilledRectangle(1f, new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y), 
                background_color * TransitionAlpha, true, screenManager.SpriteBatch);

            // Painted back to front as shadow, border, then box, so only a 1-pixel border and the
            // offset edge of the shadow remain visible.
            if (displayBox)
            {
                //Draw shadow
                DrawingManager.DrawFilledRectangle(1f, boxShadow_rectangle, boxShadow_color * TransitionAlpha, true, screenManager.SpriteBatch);

                //Draw border
                DrawingManager.DrawFilledRectangle(1f, boxBorder_rectangle, boxBorder_color * TransitionAlpha, true, screenManager.SpriteBatch);

                //Draw rectangle
                DrawingManager.DrawFilledRectangle(1f, box_rectangle, box_color * TransitionAlpha, true, screenManager.SpriteBatch);
            }

            // Tinted black while backBtnPressed is set, white otherwise, both faded by
            // TransitionAlpha.
            if (DisplayBackBtn)
                screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, backBtn_Rectangle, backBtnSourceRectangle, backBtnPressed ? Color.Black * TransitionAlpha : Color.White * TransitionAlpha, 0, Vector2.Zero,
                    SpriteEffects.None, 0.2f);

            screenManager.SpriteBatch.End();
        }
    }
}

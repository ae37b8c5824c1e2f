/*
 * Defines two menu tiles. ThinPivotItem is a wide tile with its name on a shaded strip and an
 * optional inner button. It is drawn at the right edge when the tile has a name, or centred when
 * it has none. Draw records that button's position, and the next HandleInput hit-tests it: a new
 * click raises ButtonInButtonSelected, and a press on it keeps the tile's own input from running.
 * ChallengesInfoItem is the battle tile. It adds a "new" badge and a count of games waiting on the
 * player, re-formatting the count text only when the number changes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;

namespace TKara.PivotMenuSystem
{
	internal class ThinPivotItem : PivotMenuItem
	{
		#region Static Functions
		/// <summary>
		/// Shared by all instances and loaded by the first constructor; a width of zero means it
		/// has not been loaded yet.
		/// </summary>
		static Rectangle blank_srcRec;
		#endregion
		/// <summary>
		/// Having a subscriber also changes the layout: Draw splits the shade into a text strip and
		/// a button area.
		/// </summary>
		public event EventHandler<EventArgs> ButtonInButtonSelected;
		#region ItemData
		public Object Object;
		#endregion
		#region Consturctors
		//Shortcut constructors
		public ThinPivotItem(string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle,
			 Rectangle _backSourceRectangle, object _object)
			: this(_name, _motherPivot, null, _sourceRectangle, _backSourceRectangle, _object) { }
		/// <summary>
		/// The name is passed through ToDrawableString only when an object is attached; otherwise
		/// it is used as given.
		/// </summary>
		public ThinPivotItem(string _name, PivotCategory _motherPivot, Texture2D _tileSetTexture,
			 Rectangle? _sourceRectangle, Rectangle _backSourceRectangle, object _object)
			: base(_object == null ? _name : GameSettings.Global.ToDrawableString(_name, 17),
			_motherPivot, _tileSetTexture,_sourceRectangle, _backSourceRectangle)
		{
			Object = _object;
			if (blank_srcRec.Width == 0) blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
		}
		#endregion
		#region Handle Input
		public override void ResolutionChanged()
		{
            base.ResolutionChanged();
		}
		private bool bibPressed;
		/// <summary>
		/// Set during Draw, so HandleInput always hit-tests the position from the previous frame.
		/// </summary>
		private Vector2 bibPos;
		public override void HandleInput(InputState _input, bool _selected)
		{
			bibPressed = false;
			if (ButtonInButtonSelected != null && sourceRectangle != null)
			{
				bool buttonActivated = false, buttonHeld = false;
				Vector2 mousePos = _input.GetMousePosition();
				// The hit area is half the icon size in each direction around bibPos. For example,
				// a 40x40 icon at scale 1 gives a 40x40 box from bibPos-(20,20).
				Vector2 bibTouchArea = new Vector2(sourceRectangle.Value.Width * GameSettings.Global.MenuScale * 0.5f, sourceRectangle.Value.Height * GameSettings.Global.MenuScale * 0.5f);
				// Only a new click fires the event; holding the mouse over the button just marks
				// it pressed so Draw darkens it.
				if (!buttonActivated && _input.NewClick && SharedClasses.InputHelper.ClickedOnObject(_input.ClickPosition, bibPos - bibTouchArea, (int)(bibTouchArea.X * 2), (int)(bibTouchArea.Y * 2)))
				{
					buttonActivated = true;
				}
				else if (!buttonHeld && _input.IsMouseDown() && SharedClasses.InputHelper.ClickedOnObject(mousePos, bibPos - bibTouchArea, (int)(bibTouchArea.X * 2), (int)(bibTouchArea.Y * 2)))
				{
					buttonHeld = true;
				}

				if (buttonActivated || buttonHeld)
				{
					if (buttonActivated && ButtonInButtonSelected != null)
					{
						ButtonInButtonSelected(this, EventArgs.Empty);
					}
					bibPressed = true;
				}
			}
			// The base tile input is skipped when the inner button is pressed, so tapping the
			// button does not also select the whole tile.
			if (!bibPressed) base.HandleInput(_input, _selected);
		}
		#endregion
		#region Draw
		public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
		{
			lastDrawPosition = _position;
			Rectangle? myrect = backSourceRectangle;
			Color color = Color.White * _alpha;
			Color shadowColor = new Color(0, 0, 0) * 0.6f* _alpha;
			// As selectionAlpha goes from 0 to 1, the tile tint blends from white toward dark
			// grey.
			if (selectionAlpha > 0) color = Color.Lerp(Color.White, new Color(100, 100, 100), selectionAlpha)*_alpha;
			if (isPressed) { isPressed = false; }
			Texture2D textureToUse = texture == null ? GameSettings.Global.MenuMaterial.Texture : texture;

			_spriteBatch.Draw(textureToUse, _position, myrect.Value, color, 0, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0.7f);

			Vector2 buttonOffset = Vector2.Zero;
			if (name != null && name.Length > 0)
			{
				Color textColor = color;
				Vector2 blank_srcRecDrawOffset = new Vector2(blank_srcRec.Width * 0.5f, blank_srcRec.Height * 0.5f);
				// With an inner button, the text shade starts 14 units in and stops 52 scaled
				// units short of the right inset. A separate 52-unit shade is anchored at the
				// right edge and extends leftward. Sizes are divided by the blank tile's width to
				// turn target sizes into scale factors.
				if (ButtonInButtonSelected != null)
				{
					float buttonSize = 52 * GameSettings.Global.MenuScale;
					_spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(14* GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), blank_srcRec, shadowColor * 0.6f, 0, new Vector2(0, blank_srcRecDrawOffset.Y), new Vector2((backSourceRectangle.Width - 30) * GameSettings.Global.MenuScale - buttonSize, (backSourceRectangle.Height - 28) * GameSettings.Global.MenuScale) / blank_srcRec.Width, SpriteEffects.None, 0.55f);
					_spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2((backSourceRectangle.Width - 14) * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), blank_srcRec, shadowColor * 0.6f, 0, new Vector2(blank_srcRecDrawOffset.X * 2, blank_srcRecDrawOffset.Y), new Vector2(buttonSize, (backSourceRectangle.Height - 28) * GameSettings.Global.MenuScale) / blank_srcRec.Width, SpriteEffects.None, 0.6f);
				}
				else _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), blank_srcRec, shadowColor * 0.6f, 0, blank_srcRecDrawOffset, new Vector2((backSourceRectangle.Width - 28) * GameSettings.Global.MenuScale, (backSourceRectangle.Height - 28) * GameSettings.Global.MenuScale) / blank_srcRec.Width, SpriteEffects.None, 0.6f);
				_spriteBatch.DrawString(PivotCategory.font, name, _position + new Vector2(20 * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), textColor, 0,  new Vector2(0,textPivot.Y * 0.5f), GameSettings.Global.MenuScale * PivotCategory.tileFontScale, SpriteEffects.None, 0.1f );
				// With a name, the inner button sits 40 units in from the right edge, centred
				// vertically. Without a name, it is centred on the tile.
				buttonOffset = sourceRectangle != null ? new Vector2((backSourceRectangle.Width - 40f) * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale) : Vector2.Zero;
			}
			else if (sourceRectangle != null)buttonOffset = new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale);
			
			bibPos = _position + buttonOffset;
			if (sourceRectangle != null)
			{
				// A pressed inner button is drawn dark grey.
				if (bibPressed) color = new Color(100, 100, 100);
				_spriteBatch.Draw(textureToUse, bibPos, sourceRectangle, color, 0, texturePivot, GameSettings.Global.MenuScale, SpriteEffects.None, 0.5f);
			}
		}
		#endregion
	}
	#region ChallengesInfoItem
	class ChallengesInfoItem : PivotMenuItem_BotLine
	{
		#region Init
		Rectangle ico_newSrcRec;
		public ChallengesInfoItem(PivotCategory _motherPivot, Rectangle _back_srcRec)
			: base(SharedClasses.StringsBase.Get("battle_battle"), _motherPivot, GameSettings.Global.MenuMaterial.GetTileByName("menuico_challenge").SourceRectangle, _back_srcRec)
		{
            ico_newSrcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_new").SourceRectangle;
		}
        #endregion
        #region Draw
        /// <summary>
        /// Cached count text and its measured size; last_nrofturns starts at -1 so the first Draw
        /// with a count always formats it.
        /// </summary>
        string myturns_string;
        Vector2 myturns_string_pivot;
        int last_nrofturns = -1;
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
		{
            base.Draw(_spriteBatch, _position, _alpha, _selected);
            Color drawColor = PivotCategory.tileFontColor * _alpha;
            // The "new" badge is drawn at the tile's top-left whenever Challenges_HasNews is
            // positive.
            if (GameSettings.Global.GlobalServicesManager.Challenges_HasNews > 0)
            {
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position, ico_newSrcRec, Color.White * _alpha, 0, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0);
            }
            // Challenges take priority over Turn games when both have games waiting; the count comes
            // from whichever list has them.
            if ((GameSettings.Global.GlobalServicesManager.UseChallenges && GameSettings.Global.GlobalServicesManager.Challenges_MyTurn != null && GameSettings.Global.GlobalServicesManager.Challenges_MyTurn.Length > 0) ||
                (GameSettings.Global.GlobalServicesManager.UseTurn && GameSettings.Global.GlobalServicesManager.Turn_MyTurn != null && GameSettings.Global.GlobalServicesManager.Turn_MyTurn.Length > 0))
            {
                int myTurnsNr = (GameSettings.Global.GlobalServicesManager.UseChallenges && GameSettings.Global.GlobalServicesManager.Challenges_MyTurn != null && GameSettings.Global.GlobalServicesManager.Challenges_MyTurn.Length > 0) ? GameSettings.Global.GlobalServicesManager.Challenges_MyTurn.Length : GameSettings.Global.GlobalServicesManager.Turn_MyTurn.Length;
                // Formatting and measuring are redone only when the count changes, for example
                // from 2 to 3, and not on every frame.
                if (myturns_string == null || myTurnsNr != last_nrofturns)
                {
                    myturns_string = string.Format(SharedClasses.StringsBase.Get("battle_myturn"), myTurnsNr);
                    myturns_string_pivot = PivotCategory.font.MeasureString(myturns_string);
                    last_nrofturns = myTurnsNr;
                }
                // The measured text size is used as the origin, so the text's bottom-right corner
                // sits at the offset from the tile's bottom-right.
                _spriteBatch.DrawString(PivotCategory.font, myturns_string, new Vector2(_position.X + (backSourceRectangle.Width - (PivotCategory.tileTextOffset.X + 20)) * GameSettings.Global.MenuScale, _position.Y + (backSourceRectangle.Height - PivotCategory.tileTextOffset.Y) * GameSettings.Global.MenuScale), drawColor, 0, myturns_string_pivot, GameSettings.Global.MenuScale * PivotCategory.tileFontScale, SpriteEffects.None, 0);
            }
           
		}
		#endregion
	}
	#endregion
}

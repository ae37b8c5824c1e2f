/*
 * Shows a scrollable tile listing the game modes for NewChallengeScreen; clicking a row stores
 * that row's index in selectedGameMode. HandleInput turns flicks, wheel scrolls and presses inside
 * the tile into scroll speed. Update applies that speed with decay and clamps the position. Draw
 * lays the rows out with the same offsets that HandleInput hit-tests, so the two must change
 * together. Under UseTurn only index 1 is listed, and index 2 appears only with enough social
 * points.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine.Drawing;

using Microsoft.Xna.Framework.Content;
using SharedClasses;
using SharedClasses.PivotMenuSystem;


namespace TKara.PivotMenuSystem
{
  internal class NewChallengeScreen_MapsPivot : PivotCategory
  {
    /// <summary>
    /// Vertical offset subtracted from the tile's Y when drawing and when hit-testing clicks.
    /// </summary>
    Vector2 scrollPosition;
    /// <summary>
    /// Velocity added to scrollPosition on each Update until it decays.
    /// </summary>
    Vector2 scrollSpeed;
    /// <summary>
    /// Set when a wheel scroll already moved the position in HandleInput, so Update does not also
    /// add the speed that frame.
    /// </summary>
    bool skipAutoScroll;

    /// <summary>
    /// Source rectangle of the dark full-height tile; its width drives the row width and this
    /// category's Width.
    /// </summary>
    Rectangle menuTile_310x472Texture;
    public NewChallengeScreen_MapsPivot(string _name, PivotMenuScreenBase _motherScreen)
      : base(_name, _motherScreen)
    {
      this.maxColumns = 2;
      this.scrollSpeed = Vector2.Zero;
      this.scrollPosition = Vector2.Zero;

    }
    public override void LoadContent(ContentManager _content)
    {
      this.menuTile_310x472Texture = GameSettings.Global.MenuMaterial.GetTileByName("menutile_310xfull_dark").SourceRectangle;

      base.LoadContent(_content);
    }

    public override void UnloadContent()
    {

      base.UnloadContent();
    }

    public override void HandleInput(InputState _input, Vector2 _position)
    {
      skipAutoScroll = false;

      // Input is ignored while any web service action is running.
      if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == SharedClasses.GlobalServicesManagerBase.WebServiceUserAction.none)
      {
        // The hit area is an unscaled 310x472 box placed below the title at the last draw
        // position.
        if (SharedClasses.InputHelper.ClickedOnObject(_input.GetMousePosition(),
          new Rectangle((int)this.lastDrawPosition.X, (int)(this.lastDrawPosition.Y + PivotCategory.titleHeight * GameSettings.Global.MenuScale), 310, 472)))
        {
          if (_input.NewFlick)
            this.scrollSpeed = _input.FlickAmount;
          else if (_input.NewScroll)
          {

            this.scrollSpeed = _input.ScrollAmount;
            // A wheel scroll moves the position at once only when its vertical part dominates.
            if (Math.Abs(this.scrollSpeed.Y) > Math.Abs(this.scrollSpeed.X))
            {
              this.scrollPosition += _input.ScrollAmount;
            }
            skipAutoScroll = true;

          }
          else if (_input.IsMouseDown())
            this.scrollSpeed = Vector2.Zero;

          // A mostly vertical motion tells the mother screen to skip its own scrolling; a mostly
          // horizontal one zeroes the speed, so this tile does not scroll.
          if (Math.Abs(this.scrollSpeed.Y) > Math.Abs(this.scrollSpeed.X))
            this.motherScreen.SkipScrolling = true;
          else
            this.scrollSpeed = Vector2.Zero;
        }

        // Repeats Draw's layout to find which row was clicked: rows are 40*MenuScale tall, start
        // at tileTextOffset plus 5, and skipped modes take no row. For example, with UseTurn only
        // mode 1 is listed, in the first row.
        if (_input.NewClick)
        {
          Vector2 clickPosition = _input.ClickPosition;

          Vector2 textPosition = new Vector2(_position.X, _position.Y - this.scrollPosition.Y +
            PivotCategory.titleHeight * GameSettings.Global.MenuScale);

          textPosition.X += PivotCategory.tileTextOffset.X * GameSettings.Global.MenuScale;
          textPosition.Y += (PivotCategory.tileTextOffset.Y + 5f) * GameSettings.Global.MenuScale;

          for (int d = 0; d < 3; d++)
          {
            if (!GameSettings.Global.GlobalServicesManager.UseTurn || d == 1)
            {
              // Here mode 2 needs at least 300 SocialPoints to take a row.
              if (d != 2 || GameSettings.Global.SocialPoints >= 300)
              {
                Rectangle numberRectangle = new Rectangle((int)(textPosition.X), (int)(textPosition.Y),
                  (int)((this.menuTile_310x472Texture.Width - PivotCategory.tileTextOffset.X * 2f) * GameSettings.Global.MenuScale), (int)(40 * GameSettings.Global.MenuScale));

                if (SharedClasses.InputHelper.ClickedOnObject(clickPosition, numberRectangle))
                {
                  ((NewChallengeScreen)this.motherScreen).selectedGameMode = d;
                }
                textPosition.Y += 40 * GameSettings.Global.MenuScale;
              }
            }
          }

        }
      }

      base.HandleInput(_input, _position);
    }
    /// <summary>
    /// Works only while the vertical speed is nonzero, so the clamp below also runs only then.
    /// </summary>
    public override void Update(float _elapsedTime)
    {
      float speed = this.scrollSpeed.Y;

      if (Math.Abs(speed) > 0f)
      {
        if (skipAutoScroll == false)
        {
          this.scrollPosition += this.scrollSpeed;

          float checkSpeed = 1f;
          // Speed decays by elapsed*2 of itself each update; for example, 10 with 0.016 s elapsed
          // becomes 9.68. At 1 or below it stops, and the position snaps to whole pixels.
          if (speed > checkSpeed || speed < -checkSpeed)
            this.scrollSpeed -= this.scrollSpeed * _elapsedTime * 2f;
          else
          {
            this.scrollSpeed = Vector2.Zero;
            this.scrollPosition = new Vector2((int)(this.scrollPosition.X), (int)(this.scrollPosition.Y));
          }
        }
        // The upper limit is 120 minus half the screen height, and it is positive only for screens
        // under 240 pixels tall. For example, a height of 720 gives -240, so the position is held
        // at 0; a height of 200 gives 20, so the position stays within 0 to 20.
        float check = 120 - GameSettings.Global.screenResolution.Y * 0.5f;
        if (check > 0 && this.scrollPosition.Y > check)
        {
          this.scrollPosition.Y = check;
        }
        else if (check <= 0 || this.scrollPosition.Y < 0)
        {
          this.scrollPosition.Y = 0;
        }
      }

      base.Update(_elapsedTime);
    }

    public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
    {
      base.Draw(_spriteBatch, _position, _selected);

      // Nothing of the tile is drawn before the content is loaded.
      if (!this.contentLoaded)
        return;

      // Reports the scaled tile width as this category's width, for the pivot layout.
      this.Width = this.menuTile_310x472Texture.Width * GameSettings.Global.MenuScale;

      Vector2 drawPosition = new Vector2(_position.X, _position.Y - this.scrollPosition.Y +
        PivotCategory.titleHeight * GameSettings.Global.MenuScale);

      _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, drawPosition, this.menuTile_310x472Texture,
       Color.White * this.alpha, 0f, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0.7f);

      {

        drawPosition.X += PivotCategory.tileTextOffset.X * GameSettings.Global.MenuScale;
        drawPosition.Y += (PivotCategory.tileTextOffset.Y + 5f) * GameSettings.Global.MenuScale;

        for (int d = 0; d < 3; d++)
        {
          if (!GameSettings.Global.GlobalServicesManager.UseTurn || d == 1)
          {
            // Mode 2 is drawn only at or above GameSettings.limitedMoves_socialPoints.
            if (d != 2 || GameSettings.Global.SocialPoints >= GameSettings.limitedMoves_socialPoints)
            {
              string text = null;
              if (d == 0)
                text = StringsBase.Get("menu_timeattack");
              if (d == 2)
                text = StringsBase.Get("menu_limitedmoves");
              if (d == 1)
                text = StringsBase.Get("menu_directhit");

              Color textColor = PivotCategory.tileFontColor;
              // The selected row gets a light filled background and black text.
              if (((NewChallengeScreen)this.motherScreen).selectedGameMode == d)
              {
                textColor = Color.Black;
                Rectangle selectRectangle = new Rectangle((int)(drawPosition.X), (int)(drawPosition.Y),
              (int)((this.menuTile_310x472Texture.Width - PivotCategory.tileTextOffset.X * 2f) * GameSettings.Global.MenuScale),
              (int)(40 * GameSettings.Global.MenuScale));
                DrawingManager.DrawFilledRectangle(0.6f, selectRectangle,
                  new Color(229, 221, 209), true, _spriteBatch);
              }
              _spriteBatch.DrawString(PivotCategory.font, text,
                drawPosition + new Vector2(10f * GameSettings.Global.MenuScale, 3f * GameSettings.Global.MenuScale), textColor,
                0f, Vector2.Zero, PivotCategory.tileFontScale * 1.2f * GameSettings.Global.MenuScale, SpriteEffects.None, 0.1f);

              // Advances only for rows that were drawn, matching the click test in HandleInput.
              drawPosition.Y += 40 * GameSettings.Global.MenuScale;
            }
          }
        }

      }
    }
  }
}

/*
 * Shows a single "create" tile that sends a challenge to the friend chosen on NewChallengeScreen,
 * in the game mode chosen there. Selecting the tile first checks that a game mode is set.
 * SendChallenge then calls GlobalServicesManager, choosing between the turn-based new-game call
 * and the challenge call by UseTurn, and closes the screen. While isGettingAuthTicket is set, Draw
 * fades in a dark overlay and a loading texture, and SendChallenge returns at once.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Content;
using SolneRix;
using SolneRix.MinetixGamesServiceReference;
using SharedClasses.PivotMenuSystem;
using SharedClasses;
using SharedClasses.NoticeItemSystem;
using SharedClasses.StatsManagerData;

namespace TKara.PivotMenuSystem
{
  internal class NewChallengeScreen_ButtonPivot : PivotCategory
  {
    /// <summary>
    /// Blocks SendChallenge and drives the overlay fade in Draw.
    /// </summary>
    bool isGettingAuthTicket;
    /// <summary>
    /// Overlay opacity, kept between 0 and 1 by Draw.
    /// </summary>
    float gettingauth_alpha;
    public NewChallengeScreen_ButtonPivot(string _name, PivotMenuScreenBase _motherScreen)
      : base(_name, _motherScreen)
    {
      this.maxColumns = 2;

    }

    public override void LoadContent(ContentManager _content)
    {
      // Loading goes through Run_BackgroundLoad rather than straight to the base LoadContent.
      this.Run_BackgroundLoad(_content);
    }

    protected override void BackgroundLoad(ContentManager _content)
    {
      this.Load(_content);
      base.BackgroundLoad(_content);
    }

    /// <summary>
    /// Builds the one create item, then runs the base content load.
    /// </summary>
    private void Load(ContentManager _content)
    {
      PivotMenuItem menuItem = null;

      menuItem = new PivotMenuItem(StringsBase.Get("battle_create"), this,
        (GameSettings.Global.MenuMaterial.GetTileByName("menuico_create").SourceRectangle),
        PivotCategory.menuTile_310x150SourceRectangle);
      menuItem.Selected += new EventHandler<EventArgs>(createChallenge_Selected);
      this.AddMenuItem(menuItem);

      base.LoadContent(_content);
    }

    private void createChallenge_Selected(object sender, EventArgs e)
    {
      // A negative selectedGameMode means no mode is chosen, so the user gets a message and
      // nothing is sent.
      if (((NewChallengeScreen)this.motherScreen).selectedGameMode < 0)
      {
        GameSettings.Global.DisplayMessage(StringsBase.Get("battle_gamebeforecreate"));
        return;
      }

      this.SendChallenge();
    }

    /// <summary>
    /// Chooses the recipient in this order: a set PlayID sends to googleService; otherwise a
    /// positive UserID sends to Mexond by that id; otherwise only the display name is sent, with 1
    /// in the turn call and user id 0 in the challenge call. The map hash is always null, and the
    /// options are the mode index as text, for example "1".
    /// </summary>
    private void SendChallenge()
    {
      if (isGettingAuthTicket == true)
        return;

      string selectedMapDataHash = null;
      
      string selectedMapOptions = ((NewChallengeScreen)this.motherScreen).selectedGameMode.ToString();

      if (((NewChallengeScreen)this.motherScreen).selectedFriend.PlayID != null)
      {
        ServiceManagerBase.OnlineFriend localOnlineFriend = ((NewChallengeScreen)this.motherScreen).selectedFriend;

        if (GameSettings.Global.GlobalServicesManager.UseTurn == true)
          GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_NewGame(selectedMapDataHash, localOnlineFriend.PlayID.ToString(), localOnlineFriend.DisplayName, SolneRix.MinetixGamesServiceReference.UserServiceEnum.googleService, 0, selectedMapOptions);
        else
          GameSettings.Global.GlobalServicesManager.GlobalServices_SendChallenge(selectedMapDataHash, localOnlineFriend.UserID, localOnlineFriend.PlayID.ToString(), localOnlineFriend.DisplayName, SolneRix.MinetixGamesServiceReference.UserServiceEnum.googleService, selectedMapOptions);
      }
      else if (((NewChallengeScreen)this.motherScreen).selectedFriend.UserID > 0)
      {
        ServiceManagerBase.OnlineFriend localOnlineFriend = ((NewChallengeScreen)this.motherScreen).selectedFriend;

        if (GameSettings.Global.GlobalServicesManager.UseTurn == true)
          GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_NewGame(selectedMapDataHash, localOnlineFriend.UserID.ToString(), null, UserServiceEnum.Mexond, 0, selectedMapOptions);
        else
          GameSettings.Global.GlobalServicesManager.GlobalServices_SendChallenge(selectedMapDataHash, localOnlineFriend.UserID, null, localOnlineFriend.DisplayName, SolneRix.MinetixGamesServiceReference.UserServiceEnum.Mexond, selectedMapOptions);
      }

      else
      {
        ServiceManagerBase.OnlineFriend localOnlineFriend = ((NewChallengeScreen)this.motherScreen).selectedFriend;
        if (GameSettings.Global.GlobalServicesManager.UseTurn == true)
          GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_NewGame(selectedMapDataHash, null, localOnlineFriend.DisplayName, UserServiceEnum.Mexond, 1, selectedMapOptions);
        else
          GameSettings.Global.GlobalServicesManager.GlobalServices_SendChallenge(selectedMapDataHash, 0, null, localOnlineFriend.DisplayName, UserServiceEnum.Mexond, selectedMapOptions);
      }

      // The screen closes right after the request is issued, without waiting for a result.
      this.motherScreen.ExitScreen();
    }

    public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
    {
      base.Draw(_spriteBatch, _position, _selected);

      // Steps 0.016 per Draw call, so a full fade takes about 63 frames.
      if (isGettingAuthTicket)
        gettingauth_alpha = Math.Min(1f, gettingauth_alpha + 0.016f);
      else
        gettingauth_alpha = Math.Max(0f, gettingauth_alpha - 0.016f);

      if (gettingauth_alpha > 0)
      {
        DrawingManager.DrawFilledRectangle(1f, new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y),
          Color.Black * 0.3f * gettingauth_alpha * alpha, true, _spriteBatch);

        _spriteBatch.Draw(GameSettings.Global.LoadingTexture,
          new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f),
          null, Color.White * gettingauth_alpha * alpha, 0f, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f),
          GameSettings.Global.Scale, SpriteEffects.None, 0f);
      }
    }
  
  }
}

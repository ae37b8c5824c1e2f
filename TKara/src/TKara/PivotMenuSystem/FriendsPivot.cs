/*
 * Shows a pivot list of friends in one of two modes, chosen by FriendType. In Favorit mode, Draw
 * rebuilds the items from GameSettings.Global.ServiceManager.OnlineFriends whenever the item count
 * differs from that list. In PlatformService mode, Draw starts GetFriendsList, which asks Google
 * Play Games for invitable players; GetFriends_OnResult then builds the items when the callback
 * arrives. Each item's inner button either adds the player as a favourite or starts a removal: a
 * question dialog, then a server RemoveFriend call, then local removal in the next Update. The
 * static refreshServiceFriendList flag is raised after a removal or a Favorit rebuild, and it
 * makes every PlatformService instance reload on its next Draw.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine.Helpers;

using SharedClasses.PivotMenuSystem;
using SolneRix;
using SharedClasses;
using Android.Gms.Common;
using Android.Runtime;


namespace TKara.PivotMenuSystem
{
  internal class FriendsPivot : PivotCategory
  {
    /// <summary>
    /// When true, every built item also wires Selected to menuItem_Selected, which casts
    /// motherScreen to FriendsScreen.
    /// </summary>
    bool selectMode;
    FriendType friendType;

    /// <summary>
    /// In PlatformService mode, Draw shows "Loading.." while both of these are false; setting
    /// either one stops further requests until refreshServiceFriendList clears them.
    /// </summary>
    bool hasLoadedFriends;
    bool loadedFriendsFailed;

    /// <summary>
    /// Static, so it is shared by every FriendsPivot; constructing any instance resets it to false.
    /// </summary>
    static bool refreshServiceFriendList;

    /// <summary>
    /// Pending-removal state, captured by menuItem_DeleteSelected and consumed by Update once the
    /// user confirms; a later delete press overwrites it.
    /// </summary>
    string removefriend_ServiceID = null;
    SolneRix.MinetixGamesServiceReference.UserServiceEnum removefriend_UserService = SolneRix.MinetixGamesServiceReference.UserServiceEnum.Mexond;
    int menuItemIndexToRemove;
    /// <summary>
    /// Set only by a confirmed dialog, and cleared by the first Update that acts on it.
    /// </summary>
    bool removefreind_DoNextUpdate = false;

    /// <summary>
    /// Keeps Draw from issuing a second GetFriendsList while a callback is still outstanding.
    /// </summary>
    bool isLoadingServiceFriendList;

    public FriendsPivot(string _name, bool _selectMode, FriendType _friendType, PivotMenuScreenBase _motherScreen)
      : base(_name, _motherScreen)
    {
      this.selectMode = _selectMode;
      this.friendType = _friendType;
      refreshServiceFriendList = false;
      this.sortDirection = SortDirection.TopToBottom;
      hasLoadedFriends = false;
      loadedFriendsFailed = false;
      removefreind_DoNextUpdate = false;
      
      // Halves the vertical spacing and the item height, so rows are thin.
      this.menuItemSpacing = new Vector2(this.menuItemSpacing.X, this.menuItemSpacing.Y * 0.5f);
      this.menuItemSize = new Vector2(this.menuItemSize.X, this.menuItemSize.Y * 0.5f);
    }

    public override void LoadContent(ContentManager _content)
    {
      base.LoadContent(_content);
    }

    public override void UnloadContent()
    {
      base.UnloadContent();
    }

    /// <summary>
    /// Acts only in select mode and only for items that carry an OnlineFriend object.
    /// </summary>
    void menuItem_Selected(object sender, EventArgs e)
    {
      if (this.selectMode == true)
      {
        ThinPivotItem menuItem = (ThinPivotItem)sender;
        if (menuItem.Object != null)
        {
          ServiceManagerBase.OnlineFriend externalAccountID = (ServiceManagerBase.OnlineFriend)menuItem.Object;
          ((FriendsScreen)this.motherScreen).SelectedFriend(new FriendsScreen.SelectFriendEventArgs(externalAccountID));
        }
      }

    }


    /// <summary>
    /// Ignores a null id or one shorter than 3 characters.
    /// </summary>
    private void TryAddFriend(string friend_serviceId, string friend_displayname,
      SolneRix.MinetixGamesServiceReference.UserServiceEnum _userService)
    {
      if (friend_serviceId == null || friend_serviceId.Length < 3)
        return;

      GameSettings.Global.GlobalServicesManager.GlobalServices_AddFriend(friend_serviceId, friend_displayname, _userService);
      // The completion handler only detaches itself, so each call leaves no subscription behind
      // once the event fires.
      GameSettings.Global.GlobalServicesManager.GlobalServices_AddFriendCompletedEH +=
        new FriendDataEventHandler(Global_GlobalServices_AddFriendCompletedEH);
    }

    void Global_GlobalServices_AddFriendCompletedEH(object sender, FriendDataEventArgs e)
    {
      GameSettings.Global.GlobalServicesManager.GlobalServices_AddFriendCompletedEH -=
        new FriendDataEventHandler(Global_GlobalServices_AddFriendCompletedEH);
    }

    /// <summary>
    /// Picks the id for removal. A positive UserID is sent as its decimal string with Mexond (for
    /// example, UserID 42 gives "42"). Otherwise the PlayID is sent with googleService; for
    /// example, UserID -1, as set for non-favourites in GetFriends_OnResult, takes this route. The
    /// item's index is recorded for Update.
    /// </summary>
    void menuItem_DeleteSelected(object sender, EventArgs e)
    {
      ThinPivotItem menuItem = (ThinPivotItem)sender;
      if (menuItem != null)
      {
        ServiceManagerBase.OnlineFriend fr = (ServiceManagerBase.OnlineFriend)menuItem.Object;

        if (fr.UserID > 0)
        {
          removefriend_ServiceID = fr.UserID.ToString();
          removefriend_UserService = SolneRix.MinetixGamesServiceReference.UserServiceEnum.Mexond;
        }
        else
        {
          removefriend_ServiceID = fr.PlayID;
          removefriend_UserService = SolneRix.MinetixGamesServiceReference.UserServiceEnum.googleService;
        }
        this.menuItemIndexToRemove = this.menuItems.IndexOf(menuItem);

        // Subscribes before showing the dialog, so the answer reaches
        // Global_RemoveQuestionMessageEH.
        GameSettings.Global.DisplayQuestionMessageEH += new GameSettingsBase.DisplayQuestionEventHandler(Global_RemoveQuestionMessageEH);
        GameSettings.Global.DisplayQuestionMessage(
          StringsBase.Get("battle_removefavorite_title"),
          string.Format(StringsBase.Get("battle_removefriend_text"), fr.DisplayName),
          StringsBase.Get("com_btn_ok"), StringsBase.Get("com_btn_cancel"));
      }
    }

    void Global_RemoveQuestionMessageEH(object sender, GameSettingsBase.DisplayQuestionEventArgs e)
    {
      // Detaches first, so one dialog answer is handled once, whatever the result.
      GameSettings.Global.DisplayQuestionMessageEH -= new GameSettingsBase.DisplayQuestionEventHandler(Global_RemoveQuestionMessageEH);
      if (e.result == GameSettingsBase.QuestionMessageBoxResult.OK)
      {
        GameSettings.Global.GlobalServicesManager.GlobalServices.RemoveFriend(
          GameSettings.Global.ServiceManager.OnlineUserID, GameSettings.Global.ServiceManager.OnlineUserKey,
          removefriend_ServiceID, removefriend_UserService, GameSettings.Global.GameId);
        // Local list and item changes wait for Update, which runs on the game loop.
        removefreind_DoNextUpdate = true;
      }
    }

    void menuItem_AddFavoritSelected(object sender, EventArgs e)
    {
      ThinPivotItem menuItem = (ThinPivotItem)sender;
      if (menuItem != null)
      {
        ServiceManagerBase.OnlineFriend fr = (ServiceManagerBase.OnlineFriend)menuItem.Object;
        TryAddFriend(fr.PlayID, fr.DisplayName, SolneRix.MinetixGamesServiceReference.UserServiceEnum.googleService);
      }
    }

    /// <summary>
    /// With vertical scrolling, items flow left to right in 2 columns. Otherwise they flow top to
    /// bottom, with 4 rows on a landscape phone (for example 1280x720) and 6 rows elsewhere.
    /// </summary>
    public override void ResolutionChanged()
    {
      if (this.motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
      {
        this.sortDirection = SortDirection.LeftToRight;
        this.maxColumns = 2;
      }
      else
      {
        this.sortDirection = SortDirection.TopToBottom;
        this.maxRows = GameSettings.Global.IsPhone && (GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y) ? 4 : 6;
      }

      base.ResolutionChanged();
    }

    public override void HandleInput(InputState _input, Vector2 _position)
    {
      base.HandleInput(_input, _position);
    }

    public override void Update(float _elapsedTime)
    {
      base.Update(_elapsedTime);

      // Applies a confirmed removal once.
      if (this.removefreind_DoNextUpdate == true)
      {
        removefreind_DoNextUpdate = false;

        if (removefriend_ServiceID != null)
        {
          // A Mexond id was stored as a UserID string, so it is parsed back to compare with
          // UserID; any other service matches on PlayID.
          if (removefriend_UserService == SolneRix.MinetixGamesServiceReference.UserServiceEnum.Mexond)
            GameSettings.Global.ServiceManager.OnlineFriends.RemoveAll(x => x.UserID == Convert.ToInt32(removefriend_ServiceID));
          else
            GameSettings.Global.ServiceManager.OnlineFriends.RemoveAll(x => x.PlayID == removefriend_ServiceID);

          // Uses the item index captured when the delete button was pressed.
          this.menuItems.RemoveAt(menuItemIndexToRemove);
          // Makes PlatformService lists rebuild, so their add and remove buttons reflect the new
          // favourites.
          refreshServiceFriendList = true;
        }
      }
    }

    public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
    {
      if (this.friendType == FriendType.Favorit)
      {
        // Rebuilds when the list is empty while a getfriends action runs, or when the item count
        // differs from OnlineFriends. Even a successful rebuild draws "Loading.." this frame; the
        // next frame, with matching counts, falls through to base.Draw.
        if (((this.menuItems == null || this.menuItems.Count == 0) && GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.getfriends) || (GameSettings.Global.ServiceManager.OnlineFriends != null && this.menuItems.Count != GameSettings.Global.ServiceManager.OnlineFriends.Count))
        {
          // Rebuilds only when OnlineFriends exists and no getfriends fetch is in progress;
          // otherwise it just shows the loading text.
          if ((GameSettings.Global.ServiceManager.OnlineFriends != null) && (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.getfriends))
          {
            Rectangle menuItemCenterPartSourceRectangle = BattleScreenBase.BattleMenuMaterial.GetTileByName("menuitem_long").SourceRectangle;
            Rectangle btnSourceRectangle = BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_favbtn_on").SourceRectangle;

            this.menuItems.Clear();

            int friendCount = GameSettings.Global.ServiceManager.OnlineFriends.Count;
            for (int i = 0; i < friendCount; i++)
            {
              // Abandons the rebuild, leaving a partial list, if the shared list's count changes
              // during the loop.
              if (GameSettings.Global.ServiceManager.OnlineFriends.Count != friendCount)
                return;

              ServiceManagerBase.OnlineFriend onlineFriend = GameSettings.Global.ServiceManager.OnlineFriends[i];
              ThinPivotItem menuItem = new ThinPivotItem(onlineFriend.DisplayName, this,
              BattleScreenBase.BattleMenuMaterial.Texture,
              btnSourceRectangle,
              menuItemCenterPartSourceRectangle,
              onlineFriend);
              // Every favourite gets the delete handler on its inner button.
              menuItem.ButtonInButtonSelected += new EventHandler<EventArgs>(menuItem_DeleteSelected);

              if (this.selectMode == true)
                menuItem.Selected += new EventHandler<EventArgs>(menuItem_Selected);

              this.AddMenuItem(menuItem);
            }

            // Lays out the new items, then flags PlatformService lists for reload.
            this.ResolutionChanged();
            refreshServiceFriendList = true;
          }

          // A zero alpha hides the items while the text stands in for them.
          this.alpha = 0f;
          _spriteBatch.DrawString(PivotCategory.font, "Loading..", _position,
            PivotCategory.titleColor, 0f, Vector2.Zero, GameSettings.Global.MenuScale * PivotCategory.categoryFontScale, SpriteEffects.None, 0f);
          return;
        }
        else
        {
          // An empty, settled Favorit list takes no width and draws nothing.
          if (this.menuItems.Count == 0)
          {
            this.Width = 0;
         
            return;
          }
        }
      } // if favorit
      else // android
      {
        // A pending refresh clears both outcome flags, so the block below requests the list again.
        if (refreshServiceFriendList == true)
        {
          this.hasLoadedFriends = false;
          this.loadedFriendsFailed = false;
          refreshServiceFriendList = false;
        }

        if (hasLoadedFriends == false && loadedFriendsFailed == false)
        {
          // Starts a request only when no getfriends action is running and this pivot has none
          // pending; otherwise it keeps showing the loading text.
          if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.getfriends && isLoadingServiceFriendList == false)
          {
            this.isLoadingServiceFriendList = true;
            this.GetFriendsList();
          }

          this.alpha = 0f;
          _spriteBatch.DrawString(PivotCategory.font, "Loading..", _position,
              PivotCategory.titleColor, 0f, Vector2.Zero, GameSettings.Global.MenuScale * PivotCategory.categoryFontScale, SpriteEffects.None, 0f);
          return;
        }
      }

      base.Draw(_spriteBatch, _position, _selected);

      // While a findfriend action runs, draws the loading texture centred on screen, faded with
      // this category's alpha.
      if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.findfriend)
      {
        _spriteBatch.Draw(GameSettings.Global.LoadingTexture, 
          new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f),
          null, Color.White * alpha, 0f, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0f);
      }
    }

    /// <summary>
    /// Clears the items and issues an asynchronous LoadInvitablePlayers; the outcome flags are then
    /// left for GetFriends_OnResult. If anything throws, ignoreFinalSuccess returns to false with
    /// success false, so loadedFriendsFailed is set and Draw stops retrying until a refresh.
    /// </summary>
    private void GetFriendsList()
    {
      bool success = false;

      bool ignoreFinalSuccess = false;
      
         try
        {
          this.menuItems.Clear();
          ignoreFinalSuccess = true;

          ResultCallBackHelper resultCallBackHelper = new ResultCallBackHelper(GetFriends_OnResult);
          // Requests a page of 25 players without forcing a reload, and routes the result to
          // GetFriends_OnResult.
          Android.Gms.Games.GamesClass.Players.LoadInvitablePlayers(GameSettings.Global.ServiceManager.mGoogleApiClient, 25, false).SetResultCallback(resultCallBackHelper);

        }
        catch
        {
          success = false;
          ignoreFinalSuccess = false;
        }

      if (ignoreFinalSuccess == false)
      {
        if (success == true)
        {
          this.ResolutionChanged();
          this.hasLoadedFriends = true;
          this.isLoadingServiceFriendList = false;
        }
        else
        {
          this.loadedFriendsFailed = true;
          this.isLoadingServiceFriendList = false;
        }
      }
    }

    public enum FriendType
    {
      PlatformService,
      Favorit
    }


    /// <summary>
    /// Casts the callback result to a players result and, when its status succeeds with code 0,
    /// builds one item per player. Any null result, failed status or exception leaves success
    /// false, which sets loadedFriendsFailed. Either way isLoadingServiceFriendList is cleared.
    /// </summary>
    public void GetFriends_OnResult(Java.Lang.Object _result)
    {
      bool success = false;

      try
      {
        var result = _result == null ? null : _result.JavaCast<Android.Gms.Games.IPlayersLoadPlayersResult>();

        if (result != null )
        {
          if ( result.Status.IsSuccess)
          {
            Rectangle menuItemCenterPartSourceRectangle = BattleScreenBase.BattleMenuMaterial.GetTileByName("menuitem_long").SourceRectangle;
            Rectangle btnSourceRectangle = BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_favbtn_on").SourceRectangle;
            Rectangle btnSourceRectangle_isAdd = BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_favbtn_off").SourceRectangle;

            if (result.Status.IsSuccess && result.Status.StatusCode == 0)
            {
              foreach (var d in result.Players)
              {
                string playername = d.DisplayName;

                bool isAdded = false;
                ServiceManagerBase.OnlineFriend onlineFriend;

                // -1 marks a player who is not among the OnlineFriends; a later delete of such an
                // item falls back to the PlayID.
                int userID = -1;
                if (GameSettings.Global.ServiceManager.OnlineFriends != null)
                {
                  // A player already in OnlineFriends by PlayID counts as added and keeps that
                  // entry's UserID.
                  foreach (ServiceManagerBase.OnlineFriend of in GameSettings.Global.ServiceManager.OnlineFriends)
                  {
                    if (of.PlayID == d.PlayerId)
                    {
                      userID = of.UserID;
                      isAdded = true;
                      break;
                    }
                  }
                }

                onlineFriend = new ServiceManagerBase.OnlineFriend() { DisplayName = playername, PlayID = d.PlayerId, UserID = userID };

                ThinPivotItem menuItem = null;

                // Added players get the "on" button wired to removal; the rest get the "off"
                // button wired to add-favourite.
                if (isAdded == true)
                {
                  menuItem = new ThinPivotItem(playername, this,
                  BattleScreenBase.BattleMenuMaterial.Texture,
                  btnSourceRectangle,
                  menuItemCenterPartSourceRectangle,
                  onlineFriend);
                  menuItem.ButtonInButtonSelected += new EventHandler<EventArgs>(menuItem_DeleteSelected);
                }
                else
                {
                  menuItem = new ThinPivotItem(playername, this,
                  BattleScreenBase.BattleMenuMaterial.Texture,
                  btnSourceRectangle_isAdd,
                  menuItemCenterPartSourceRectangle,
                  onlineFriend);
                  menuItem.ButtonInButtonSelected += new EventHandler<EventArgs>(menuItem_AddFavoritSelected);

                }

                if (
                  this.selectMode == true)
                  menuItem.Selected += new EventHandler<EventArgs>(menuItem_Selected);

                this.AddMenuItem(menuItem);
              }
              success = true;
            }
          }
        }
      }
      catch
      {

      }

      // Lays out the new items and marks the load as done, or marks it failed, so Draw stops
      // showing "Loading..".
      if (success == true)
      {
        this.ResolutionChanged();
        this.hasLoadedFriends = true;
        this.isLoadingServiceFriendList = false;
      }
      else
      {
        this.loadedFriendsFailed = true;
        this.isLoadingServiceFriendList = false;
      }

    }

  }
}

/*
 * Builds the rows of a battle list menu. Each item wraps one turn or challenge record, finds that
 * record's position in the matching array held by the global services manager, and decides whether
 * to show a play or a remove button and which opponent name to print. Selection is shared through
 * two static fields on the category class, so items rebuilt on refresh recover their selected
 * state, and other items unselect themselves when they see someone else's selection. Selecting or
 * unselecting starts a flip animation: PreRender draws it into a render target and Draw then blits
 * that target. When no flip is running, Draw calls the abstract tile drawing instead. The category
 * runs a periodic wave across the tiles, the news animation countdown and the refresh flag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Android.Runtime;
using SharedClasses.PivotMenuSystem;

namespace SharedClasses
{
    /// <summary>
    /// Base for one tile in a battle list. Subclasses supply the tile color and the actual drawing.
    /// This class handles selection, the play and remove buttons, the opponent label and the flip
    /// animation.
    /// </summary>
    internal abstract class BattlesPivotItemBase : PivotMenuItem
    {
        /// <summary>
        /// Which list an item belongs to. Length doubles as the "no list" value in
        /// selectedListType, paired with index -1.
        /// </summary>
        public enum BattleListType { myTurn = 0, theirTurn, completed, Length }

        protected bool wantsToPlayAnim;
        protected bool hasPlayedAnimSFX;

        bool isTurn;
        protected BattleListType battleListType;
        /// <summary>
        /// Position of this record in the services manager array for its list. It stays 0 when no
        /// ID matches. It is compared with the static selection to tell whether this item is the
        /// selected one.
        /// </summary>
        int itemListIndex;

        /// <summary>
        /// Source rectangles shared by all tiles. They start empty, and Draw skips drawing while
        /// the background width is 0. Their sizes also set the render target size and the button
        /// hit boxes.
        /// </summary>
        protected static Rectangle puzzleList_BackgroundTexture = new Rectangle();
        protected static Rectangle puzzleList_PlayTexture = new Rectangle();
        protected static Rectangle puzzleList_WaitTexture = new Rectangle();
        protected static Rectangle puzzleList_RemoveTexture = new Rectangle();
        
        /// <summary>
        /// Two-line "VS." label holding the opponent name. vsstring_pivot puts its origin at the
        /// left edge, half the measured height down, so the label centers vertically on the draw
        /// position.
        /// </summary>
        protected string vsstring = null;
        protected Vector2 vsstring_pivot;

        /// <summary>
        /// Holds either a TurnInfo or a ChallengeData. isTurn records which one, and every cast in
        /// this class depends on it.
        /// </summary>
        protected object itemDataObject;

        /// <summary>
        /// The opponent's service player ID, used to fetch a fresh display name. It is null when
        /// the record carries none.
        /// </summary>
        string friend_serviceID = null;
        bool onlyPlayMyTurn = false;
        protected bool isSelected = false;
        protected bool showRemoveBtn;
        protected bool showPlayBtn;
        protected Vector2 playBtnPos;
        protected bool playBtnPressed;
        protected Vector2 removeBtnPos;
        protected bool removeBtnPressed;

        protected abstract Color tileColor { get; }

        /// <summary>
        /// isRotating is true while the flip animation runs, and rotationTime goes from 0 to pi
        /// during it. wantToUnselect defers an unselect requested mid-flip until Draw sees that the
        /// flip has ended.
        /// </summary>
        protected bool isRotating = false;
        protected float rotationTime = 0;
        bool wantToUnselect = false;
        /// <summary>
        /// Both are created lazily in PreRender on the first flip. The render target is released on
        /// device reset; both are released on Dispose.
        /// </summary>
        protected RenderTarget2D renderTarget = null;
        protected BasicEffect effect = null;

        /// <summary>
        /// Each item is built from one record and its list. The mother pivot is used right away for
        /// IsPlayingAnimForBattleID and MotherScreen.
        /// </summary>
        public BattlesPivotItemBase(BattleListType _battleListType, object _itemDataObject, bool _onlyPlayMyTurn, BattlesPivotBase _motherPivot)
            : base(null, _motherPivot, null, Rectangle.Empty)
        {
            itemDataObject = _itemDataObject;
            onlyPlayMyTurn = _onlyPlayMyTurn;
            // The record's runtime type decides every later cast and which service arrays are
            // searched.
            isTurn = _itemDataObject is SolneRix.MinetixGamesServiceReference.TurnInfo;
            battleListType = _battleListType;

            if (isTurn)
            {
                SolneRix.MinetixGamesServiceReference.TurnInfo[] theturns;
                // Picks the array for this list. Any value other than myTurn and theirTurn,
                // completed included, falls to the completed array. A linear search by turn ID
                // then gives the item its position.
                switch (_battleListType)
                {
                    case BattleListType.myTurn:
                        theturns = GameSettings.Global.GlobalServicesManager.Turn_MyTurn;
                        break;
                    case BattleListType.theirTurn:
                        theturns = GameSettings.Global.GlobalServicesManager.Turn_Waiting;
                        break;
                    default:
                        theturns = GameSettings.Global.GlobalServicesManager.Turn_Completed;
                        break;
                }
                if (theturns != null)
                {
                    for (int i = 0; i < theturns.Length; ++i)
                    {
                        if (theturns[i].turnID == ((SolneRix.MinetixGamesServiceReference.TurnInfo)_itemDataObject).turnID)
                        {
                            itemListIndex = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                SolneRix.MinetixGamesServiceReference.ChallengeData[] thechallenges;
                // Same lookup for challenges, matched by challenge ID. A null array leaves
                // itemListIndex at 0.
                switch (_battleListType)
                {
                    case BattleListType.myTurn:
                        thechallenges = GameSettings.Global.GlobalServicesManager.Challenges_MyTurn;
                        break;
                    case BattleListType.theirTurn:
                        thechallenges = GameSettings.Global.GlobalServicesManager.Challenges_Waiting;
                        break;
                    default:
                        thechallenges = GameSettings.Global.GlobalServicesManager.Challenges_Completed;
                        break;
                }
                if (thechallenges != null)
                {
                    for (int i = 0; i < thechallenges.Length; ++i)
                    {
                        if (thechallenges[i].challengeID == ((SolneRix.MinetixGamesServiceReference.ChallengeData)_itemDataObject).challengeID)
                        {
                            itemListIndex = i;
                            break;
                        }
                    }
                }
            }

            hasPlayedAnimSFX = false;
            wantsToPlayAnim = false;
            // Handles completed records flagged as news. The item asks for its reveal animation.
            // The first such item built while the pivot has no animation running (ID -1) claims
            // the slot by its ID. Later news items keep wantsToPlayAnim but do not take over.
            if (_battleListType == BattleListType.completed)
            {
                if (isTurn)
                {
                    SolneRix.MinetixGamesServiceReference.TurnInfo ti = (SolneRix.MinetixGamesServiceReference.TurnInfo)_itemDataObject;
                    if (ti.isNews)
                    {
                        wantsToPlayAnim = true;

                        if (_motherPivot.IsPlayingAnimForBattleID == -1)
                        {
                            _motherPivot.IsPlayingAnimForBattleID = ti.turnID;
                        }
                    }
                }
                else
                {
                    SolneRix.MinetixGamesServiceReference.ChallengeData cd = (SolneRix.MinetixGamesServiceReference.ChallengeData)_itemDataObject;
                    if (cd.isNews)
                    {
                        wantsToPlayAnim = true;

                        if (_motherPivot.IsPlayingAnimForBattleID == -1)
                        {
                            _motherPivot.IsPlayingAnimForBattleID = cd.challengeID;
                        }
                    }
                }
            }

            // Restores selection across rebuilds. If the static selection names this list and
            // position, the new item starts selected without flipping.
            if (BattlesPivotBase.selectedListItemIndex == itemListIndex && BattlesPivotBase.selectedListType == battleListType)
            {
                isSelected = true;
            }

            showRemoveBtn = false;
            showPlayBtn = false;
            // Buttons appear only when the record has no passcode (null or empty). Play shows on
            // the myTurn and theirTurn lists. Remove shows only for turns on the completed list,
            // so completed challenges get neither button.
            string thepasscode = isTurn ? ((SolneRix.MinetixGamesServiceReference.TurnInfo)itemDataObject).passcode : ((SolneRix.MinetixGamesServiceReference.ChallengeData)itemDataObject).passcode;
            if (thepasscode == null || thepasscode.Length == 0)
            {
                if (battleListType != BattleListType.completed)
                {
                    showPlayBtn = true;
                }
                else
                {
                    if (isTurn)
                    {
                        showRemoveBtn = true;
                    }
                }
            }

            string theNames = null;
            vsstring = null;
            if (isTurn)
            {
                SolneRix.MinetixGamesServiceReference.TurnInfo tiface = (SolneRix.MinetixGamesServiceReference.TurnInfo)_itemDataObject;
                if (tiface.playerIDs.Length > 1)
                {
                    // Picks the opponent among the first two players: index 0 unless player 0 is
                    // the signed-in user. For example, playerIDs {me, X} gives idx 1, and {X, me}
                    // gives 0. Turns with fewer than two players get no name and no label.
                    int idx = tiface.playerIDs[0] != GameSettings.Global.ServiceManager.OnlineUserID ? 0 : 1;
                    theNames = tiface.playerNames[idx];
                    // The service ID is taken only when the array is long enough and the entry is
                    // non-empty. Otherwise friend_serviceID stays null.
                    if (tiface.serviceIDs != null && tiface.serviceIDs.Length > idx && tiface.serviceIDs[idx] != null && tiface.serviceIDs[idx].Length > 0)
                    {
                        friend_serviceID = tiface.serviceIDs[idx];
                    }
                }
            }
            else
            {
                SolneRix.MinetixGamesServiceReference.ChallengeData cdt = (SolneRix.MinetixGamesServiceReference.ChallengeData)_itemDataObject;
                theNames = cdt.challangerName;
                if (cdt.challangerServiceID != null && cdt.challangerServiceID.Length > 0)
                {
                    friend_serviceID = cdt.challangerServiceID;
                }
            }
            // Asks the owning screen to refresh this opponent's display name. MotherScreen must be
            // a BattleScreenBase, or the cast throws.
            if (friend_serviceID != null && friend_serviceID.Length > 0)
            {
                ((BattleScreenBase)motherPivot.MotherScreen).RefreshDisplayNameFor(friend_serviceID);
            }
            // Without a name, vsstring stays null.
            if (theNames != null)
                RefreshString(theNames);
        }
        /// <summary>
        /// Builds the label from the name after the global helper makes it drawable. An empty
        /// result prints "?" instead. This runs from the constructor and again from the player load
        /// callback.
        /// </summary>
        private void RefreshString(string _displayName)
        {
            _displayName = GameSettings.Global.ToDrawableString(_displayName);
            vsstring = string.Format("VS.\n{0}", _displayName.Length > 0 ? _displayName : "?");
            vsstring_pivot = new Vector2(0, motherPivot.MotherScreen.ScreenManager.Font.MeasureString(vsstring).Y * 0.5f);
        }
        /// <summary>
        /// Starts an asynchronous player lookup through the Android Games API, using the shared API
        /// client. The result arrives in LoadPlayer_OnResult. Nothing happens without a service ID,
        /// and any exception is swallowed, leaving the current label.
        /// </summary>
        public void RefreshDisplayNames()
        {
            if (friend_serviceID != null && friend_serviceID.Length > 0)
            {
                try
                {
                    Android.Gms.Common.Apis.PendingResult pr = Android.Gms.Games.GamesClass.Players.LoadPlayer(GameSettings.Global.ServiceManager.mGoogleApiClient, friend_serviceID);
                    ResultCallBackHelper rcbh = new ResultCallBackHelper(LoadPlayer_OnResult);
                    pr.SetResultCallback(rcbh);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Callback for the player lookup. It casts the Java result and, only on a successful
        /// status with at least one player, uses the first player's display name. Failures and
        /// exceptions leave the label unchanged.
        /// </summary>
        public void LoadPlayer_OnResult(Java.Lang.Object _result)
        {
            Android.Gms.Games.IPlayersLoadPlayersResult playersResult = _result != null ? _result.JavaCast<Android.Gms.Games.IPlayersLoadPlayersResult>() : null;
            try
            {
                if (playersResult != null && playersResult.Players != null && playersResult.Players.Count > 0 && playersResult.Status.IsSuccess)
                {
                    foreach (Android.Gms.Games.IPlayer ip in playersResult.Players)
                    {
                        RefreshString(ip.DisplayName);
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// After base input handling, a press that is not a new click goes to Clicked. Its return
        /// value is dropped here, so this path can only mark a button as pressed for drawing.
        /// </summary>
        public override void HandleInput(InputState _input, bool _selected)
        {
            base.HandleInput(_input, _selected);

            if (isPressed && !_input.NewClick)
            {
                Clicked(_input);
            }
        }
        /// <summary>
        /// Returns 1 for play, 0 for remove and -1 otherwise. Clicks are ignored during a flip or a
        /// pending unselect. An unselected item reacts only to a new click, by becoming selected
        /// and starting a flip. A selected item tests its buttons.
        /// </summary>
        public int Clicked(InputState _input)
        {
            if (isRotating)
            {
                return -1;
            }

            if (isSelected)
            {
                if (!wantToUnselect)
                {
                    bool movedSinceStart = false;

                    bool touched = false;

                    // A new click uses the click position. Otherwise the current mouse position is
                    // used, so a held pointer can light a button.
                    Vector2 clickingPosition = _input.NewClick ? _input.ClickPosition : _input.GetMousePosition();
                    if (showPlayBtn)
                    {
                        // The hit box is the play texture scaled by MenuScale and centered on
                        // playBtnPos. For example, a 40x40 texture at scale 1.5 gives a 60x60 box
                        // starting 30 left of and 30 above playBtnPos.
                        if (InputHelper.ClickedOnObject(clickingPosition, new Vector2(playBtnPos.X - puzzleList_PlayTexture.Width * GameSettings.Global.MenuScale * 0.5f, playBtnPos.Y - puzzleList_PlayTexture.Height * GameSettings.Global.MenuScale * 0.5f), (int)(puzzleList_PlayTexture.Width * GameSettings.Global.MenuScale), (int)(puzzleList_PlayTexture.Height * GameSettings.Global.MenuScale))
                            || touched || movedSinceStart)
                        {
                            // When only my-turn battles may be played, a hit on another list is
                            // ignored.
                            if (onlyPlayMyTurn && battleListType != BattleListType.myTurn)
                            {
                            }
                            else
                            {
                                // A new click on the button plays at once. A press that is not a
                                // new click only sets playBtnPressed.
                                if (_input.NewClick || touched)
                                {
                                    return 1;
                                }
                                else
                                {
                                    playBtnPressed = true;
                                }
                            }
                        }
                    }
                    // Same box test around removeBtnPos, using the remove texture. Play is tested
                    // first, so a new click on play returns before remove is checked.
                    if (showRemoveBtn)
                    {
                        if (InputHelper.ClickedOnObject(clickingPosition, new Vector2(removeBtnPos.X - puzzleList_RemoveTexture.Width * GameSettings.Global.MenuScale * 0.5f, removeBtnPos.Y - puzzleList_RemoveTexture.Height * GameSettings.Global.MenuScale * 0.5f)
                            , (int)(puzzleList_RemoveTexture.Width * GameSettings.Global.MenuScale), (int)(puzzleList_RemoveTexture.Height * GameSettings.Global.MenuScale))
                            || touched || movedSinceStart)
                        {
                            if (_input.NewClick || touched)
                            {
                                return 0;
                            }
                            else
                            {
                                removeBtnPressed = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Records this item as the global selection. Any other selected item then
                // unselects itself in its Draw.
                if (_input.NewClick)
                {
                    BattlesPivotBase.selectedListItemIndex = itemListIndex;
                    BattlesPivotBase.selectedListType = battleListType;
                    isSelected = !isSelected;

                    isRotating = true;
                    return -1;
                }
            }

            return -1;
        }
        /// <summary>
        /// Unselects with a flip. During a flip the request is stored, and Draw replays it once the
        /// flip ends. The static selection is cleared only when it still names this item, so a
        /// newer selection made by another item survives.
        /// </summary>
        public void UnSelect()
        {
            if (isRotating)
            {
                if (isSelected)
                {
                    wantToUnselect = true;
                }
            }
            else
            {
                if (isSelected)
                {
                    if (BattlesPivotBase.selectedListItemIndex == itemListIndex && BattlesPivotBase.selectedListType == battleListType)
                    {
                        BattlesPivotBase.selectedListItemIndex = -1;
                        BattlesPivotBase.selectedListType = BattleListType.Length;
                    }

                    isSelected = !isSelected;

                    isRotating = true;
                }

            }
        }

        /// <summary>
        /// Drops the render target after a device reset, so PreRender builds a new one at the next
        /// flip.
        /// </summary>
        public void GraphicsDevice_DeviceReset()
        {
            if (renderTarget != null)
            {
                renderTarget.Dispose();
                renderTarget = null;
            }
        }
        /// <summary>
        /// Releases the GPU resources only when they are not already disposed, then disposes the
        /// base.
        /// </summary>
        public override void Dispose()
        {
            if (renderTarget != null && !renderTarget.IsDisposed)
            {
                renderTarget.Dispose();
                renderTarget = null;
            }
            if (effect != null && !effect.IsDisposed)
            {
                effect.Dispose();
                effect = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// While isRotating, renders the flipping tile into the render target each frame.
        /// rotationTime grows by six radians per second and is capped at pi, so a flip lasts about
        /// 0.52 s. On the last frame isRotating is cleared, but the tile is still drawn once more
        /// at angle 0, its resting pose.
        /// </summary>
        public override void PreRender(SpriteBatch _spriteBatch, float _elapsedTime)
        {
            base.PreRender(_spriteBatch, _elapsedTime);

            if (!isRotating)
            {
                return;
            }
            rotationTime += _elapsedTime * 6;
            rotationTime = Math.Min(rotationTime, (float)Math.PI);
            if (rotationTime == (float)Math.PI)
            {
                rotationTime = 0;
                isRotating = false;
            }

            if (renderTarget == null)
            {
                // The target is the background size plus 20 pixels of width.
                renderTarget = new RenderTarget2D(_spriteBatch.GraphicsDevice, puzzleList_BackgroundTexture.Width + 20, puzzleList_BackgroundTexture.Height, false, SurfaceFormat.Color, DepthFormat.None);
            }
            if (effect == null)
            {
                effect = new BasicEffect(_spriteBatch.GraphicsDevice);
                effect.TextureEnabled = true;
                effect.VertexColorEnabled = true;
            }
            _spriteBatch.GraphicsDevice.SetRenderTarget(renderTarget);
            Viewport _viewport = _spriteBatch.GraphicsDevice.Viewport;

            // A camera 1000 units away with a 2.5 degree field of view gives a nearly flat
            // projection of the tile.
            Vector3 cameraPosition = new Vector3(0, 50.0f, 1000.0f);
            Vector3 viewdirection = new Vector3(0, 0, -1);
            Matrix viewMatrix = Matrix.CreateLookAt(cameraPosition, cameraPosition + viewdirection, Vector3.Up);
            Matrix projectionMatrix = Matrix.CreatePerspectiveFieldOfView(5.0f * 0.5f * ((float)Math.PI / 180.0f), _viewport.AspectRatio, 1, 10000.0f);
            Vector3 toPosition = new Vector3(-160, 94.0f, 1.0f);
            // The angle runs from 0 to pi/2, then jumps to -pi/2 and returns to 0. The tile turns
            // edge-on and comes back front-facing instead of showing its back. For example,
            // rotationTime 2.0 gives 2.0 - pi, about -1.14.
            float angleToNegative = rotationTime > MathHelper.PiOver2 ? (-MathHelper.Pi + rotationTime) : rotationTime;
            // Scale -1 on Y turns the SpriteBatch's downward Y axis into the 3D upward one. The
            // tile is then shifted by half of toPosition.Y, turned about the X axis, and moved to
            // toPosition.
            effect.World = Matrix.CreateScale(1.0f, -1.0f, 1.0f) * Matrix.CreateTranslation(new Vector3(0, toPosition.Y * 0.5f, 0)) * Matrix.CreateRotationX(angleToNegative) * Matrix.CreateTranslation(new Vector3(toPosition.X, toPosition.Y * 0.5f, toPosition.Z));
            effect.Projection = projectionMatrix;
            effect.View = viewMatrix;

            _viewport = _spriteBatch.GraphicsDevice.Viewport;
            // A transparent clear means only the tile shows when the target is blitted.
            _spriteBatch.GraphicsDevice.Clear(Color.Transparent);

            _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, effect);

            float alpha = 1.0f;
            Vector2 position = Vector2.Zero;
            Color colorWhite = Color.White;
            float scale = 1.0f;
            float thumbScale = 0.5f;
            float bigRectanglePart = 0.75f;
            Vector2 tlPos = position;
            bool selected = true;

            // Draws the tile at scale 1 from the origin, with prerender and selected both true.
            // The menu scale is applied later, when Draw blits the target.
            DrawTile(_spriteBatch, alpha, position, colorWhite, scale, thumbScale, 1.0f, bigRectanglePart, tlPos, true, selected);


            _spriteBatch.End();

            _spriteBatch.GraphicsDevice.SetRenderTarget(null);

        }
        /// <summary>
        /// Draws either the pre-rendered flip or the live tile. First, when no flip is running, it
        /// reconciles this item with the static selection.
        /// </summary>
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            if (puzzleList_BackgroundTexture.Width == 0)
            {
                return;
            }

            if (!isRotating)
            {
                // Replays an unselect that arrived during the flip.
                if (wantToUnselect)
                {
                    wantToUnselect = false;
                    UnSelect();
                }
                else
                {
                    if (isSelected)
                    {
                        // Another item took the selection, so this one flips back.
                        if (BattlesPivotBase.selectedListItemIndex != itemListIndex || BattlesPivotBase.selectedListType != battleListType)
                        {
                            UnSelect();
                        }
                    }
                    else
                    {
                        // The static selection names this item, but the item is not selected, so
                        // the selection is cleared.
                        if (BattlesPivotBase.selectedListItemIndex == itemListIndex && BattlesPivotBase.selectedListType == battleListType)
                        {
                            BattlesPivotBase.selectedListItemIndex = -1;
                            BattlesPivotBase.selectedListType = BattleListType.Length;
                        }
                    }
                }
            }

            lastDrawPosition = _position;
            Color colorWhite = Color.White * _alpha;

            // Stays 1 except during the wave, when it dips for one tile or column at a time.
            float inactive_animtime = 1;

            // Wave effect: the sweep time from 0 to 1 is split into numMax+1 slots. This item's
            // value rises for one slot after its start and falls over the next. For example, with
            // 4 vertical items the slot is 0.2; item 1 at time 0.3 gets 0.1, so inactive_animtime
            // = 1 - 0.1*0.5*4 = 0.8. The lowest value, at 0.2, is 0.6.
            if (((BattlesPivotBase)motherPivot).inactiveTileAnimationTime > 0)
            {
                int numMax;
                int numThis;
                if (((BattlesPivotBase)motherPivot).ScrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical)
                {
                    numMax = ((BattlesPivotBase)motherPivot).MenuItems.Count;
                    numThis = itemListIndex;
                }
                else
                {
                    // Horizontal scrolling animates by column. For example, 10 items with MaxRows
                    // 4 give 3 columns, and item 5 falls in column 1.
                    numMax = (((BattlesPivotBase)motherPivot).MenuItems.Count - 1) / ((BattlesPivotBase)motherPivot).MaxRows + 1;
                    numThis = itemListIndex / ((BattlesPivotBase)motherPivot).MaxRows;
                }
                float elementTime = 1.0f / (numMax + 1.0f);
                float thistime = MathHelper.Clamp(((BattlesPivotBase)motherPivot).inactiveTileAnimationTime - elementTime * numThis, 0, elementTime * 2);
                if (thistime > elementTime)
                {
                    thistime = elementTime - (thistime - elementTime);
                }
                if (thistime > 0)
                {
                    inactive_animtime = 1.0f - thistime * 0.5f * numMax;
                }
            }

            // isPressed is reset on every draw.
            isPressed = false;
            
            float thescale = GameSettings.Global.MenuScale;
            float thumbScale = 0.5f;

            Vector2 tlPos = _position;
            // The render target is used only while intact. If its content was lost or it is
            // disposed, the live tile is drawn instead.
            if (isRotating && renderTarget != null && !renderTarget.IsContentLost && !renderTarget.IsDisposed)
            {
                // The target is drawn around its own center at the tile's center, scaled by
                // MenuScale.
                _position = new Vector2(_position.X + puzzleList_BackgroundTexture.Width * 0.5f * thescale, _position.Y + puzzleList_BackgroundTexture.Height * 0.5f * thescale);
                _spriteBatch.Draw(renderTarget, _position, null, colorWhite, 0, new Vector2(0.5f * renderTarget.Width, 0.5f * renderTarget.Height), new Vector2(thescale), SpriteEffects.None, 0);
            }
            else
            {
                DrawTile(_spriteBatch, _alpha, _position, colorWhite, thescale, thumbScale, inactive_animtime, 0.75f, tlPos, false, _selected);

                DrawGamePadSelection(_spriteBatch, _position, _alpha, _selected);

            }
        }

        protected abstract void DrawTile(SpriteBatch _spriteBatch, float _alpha, Vector2 _position, Color colorWhite, float scale, float thumbScale, float inactive_animtime,
            float bigRectanglePart, Vector2 tlPos, bool prerender, bool _selected);

        protected abstract void DrawGamePadSelection(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected);

    }

    /// <summary>
    /// Category holding the battle items of one list. It owns the shared selection, the refresh
    /// flag, the wave timer and the news animation timer that the items read.
    /// </summary>
    internal abstract class BattlesPivotBase : PivotCategory
    {
        /// <summary>
        /// Set by RefreshAsap. Being static, it is consumed by the first pivot whose Update runs
        /// afterwards: that pivot turns it into its own NeedRefresh and clears it.
        /// </summary>
        static bool setNeedRefresh = false;
        public bool NeedRefresh = false;
        protected bool firstLoad = true;
        protected bool isTurn;
        
        /// <summary>
        /// Wave progress from 0 to 1, where 0 means idle. nextInactiveTileAnimationTime counts down
        /// the seconds between waves.
        /// </summary>
        public float inactiveTileAnimationTime = 0;
        float nextInactiveTileAnimationTime = 6.0f;
        const float nextInactiveTileAnimationTimeMax = 6.0f;
        
        protected BattlesPivotItemBase.BattleListType battleListType;
        
        /// <summary>
        /// The record ID whose news animation is running, or -1 when none. BattleAnimTime counts
        /// down from 1 while it runs.
        /// </summary>
        public int IsPlayingAnimForBattleID = -1;
        public float BattleAnimTime = 1.0f;
        protected float changeWidth_animtime = 0;
        protected float last_width = 0;

        /// <summary>
        /// Selection shared by all items and pivots: a list position plus a list type, with -1 and
        /// Length meaning none.
        /// </summary>
        public static int selectedListItemIndex = -1;
        public static BattlesPivotItemBase.BattleListType selectedListType = BattlesPivotItemBase.BattleListType.Length;

        public BattlesPivotItemBase.BattleListType BattleListType { get { return battleListType; } }
        public List<PivotMenuItem> MenuItems { get { return menuItems; } set { menuItems = value; } }
        public PivotMenuScreenBase.ScrollDirection ScrollDirection { get { return motherScreen.scrollDirection; } }
        public int MaxRows { get { return maxRows; } }
        protected abstract int nrOfListItems { get; }
        protected int justClickedIndex = -1;

        /// <summary>
        /// Each new pivot resets the static selection and refresh flag. It also halves the heights
        /// of item spacing and item size left by the base constructor.
        /// </summary>
        public BattlesPivotBase(string _name, BattlesPivotItemBase.BattleListType _listType, int _categoryIndex, bool _isTurn, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            battleListType = _listType;
            isTurn = _isTurn;
            NeedRefresh = true;
            firstLoad = true;
            setNeedRefresh = false;
            IsPlayingAnimForBattleID = -1;
            BattleAnimTime = 1.0f;
            changeWidth_animtime = 0;
            last_width = 0;
            selectedListItemIndex = -1;
            selectedListType = BattlesPivotItemBase.BattleListType.Length;
            menuItemSpacing = new Vector2(menuItemSpacing.X, menuItemSpacing.Y * 0.5f);
            menuItemSize = new Vector2(menuItemSize.X, menuItemSize.Y * 0.5f);
        }

        /// <summary>
        /// Vertical scrolling lays items out left to right in 2 columns. Horizontal scrolling lays
        /// them out top to bottom, with 4 rows on a landscape phone and 6 otherwise.
        /// </summary>
        public override void ResolutionChanged()
        {
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SortDirection.TopToBottom;
                maxRows = (GameSettings.Global.IsPhone ? GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y : false) ? 4 : 6;
            }
            base.ResolutionChanged();
        }
        public override void UnloadContent()
        {
            base.UnloadContent();
        }
        
        public static void RefreshAsap()
        {
            setNeedRefresh = true;
        }
        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);

            // NeedRefresh is raised by a pending RefreshAsap, by a mismatch between the record
            // count and the built items, or whenever the screen is not active. This method never
            // clears it.
            if (setNeedRefresh)
            {
                NeedRefresh = true;
                setNeedRefresh = false;
            }
            else if (nrOfListItems != menuItems.Count)
            {
                NeedRefresh = true;
            }
            if (motherScreen.ScreenState != ScreenState.Active)
            {
                NeedRefresh = true;
            }

            if (inactiveTileAnimationTime > 0)
            {
                // A running wave advances by half a unit per second, so it lasts about 2 s before
                // resetting to 0.
                inactiveTileAnimationTime += _elapsedTime * 0.5f;
                if (inactiveTileAnimationTime > 1.0f)
                {
                    inactiveTileAnimationTime = 0;
                }
            }
            // Between waves, and only while fully visible, a 6 s countdown runs. On expiry it
            // restarts and nudges the wave above 0, so the branch above takes over.
            if (alpha == 1 && inactiveTileAnimationTime == 0)
            {
                if (nextInactiveTileAnimationTime > 0)
                {
                    nextInactiveTileAnimationTime -= _elapsedTime;
                }
                else
                {
                    nextInactiveTileAnimationTime = nextInactiveTileAnimationTimeMax;
                    inactiveTileAnimationTime += _elapsedTime * 0.5f;
                }
            }
            // The news animation ticks only when no refresh is pending and the list is fully
            // visible. It takes about 3 s to go from 1 to 0, then frees the slot.
            if (!NeedRefresh && alpha == 1 && IsPlayingAnimForBattleID != -1)
            {
                BattleAnimTime -= _elapsedTime * 0.33f;
                if (BattleAnimTime <= 0)
                {
                    IsPlayingAnimForBattleID = -1;
                    BattleAnimTime = 1.0f;
                }
            }
            // changeWidth_animtime counts down to 0 and never below.
            if (changeWidth_animtime > 0)
            {
                changeWidth_animtime = Math.Max(0, changeWidth_animtime - _elapsedTime);
            }
        }
        /// <summary>
        /// On a new click, every item except the one at justClickedIndex is unselected. Resetting
        /// the index to -1 first means no item is spared unless the value is set during
        /// base.HandleInput.
        /// </summary>
        public override void HandleInput(InputState _input, Vector2 _position)
        {
            justClickedIndex = -1;
            base.HandleInput(_input, _position);

            if (_input.NewClick)
            {
                for (int i = 0; i < menuItems.Count; ++i)
                {
                    if (justClickedIndex == i)
                    {
                        continue;
                    }
                    else
                    {
                        ((BattlesPivotItemBase)menuItems[i]).UnSelect();
                    }
                }
            }
        }

        protected float refreshingAlpha = 0;
    }
}

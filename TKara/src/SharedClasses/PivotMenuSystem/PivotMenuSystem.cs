/*
 * Lays out, animates, hit-tests and draws a tiled pivot menu: a category holds tiles, and each
 * tile spans a whole number of grid cells. PreLoadContent first fills the shared static fonts,
 * colors and tile rectangles. Items are then added to a category, and each item works out its cell
 * span when it is added. LoadContent places the items, and Update, HandleInput, PreRender and Draw
 * act as per-frame entry points that forward to every item. Draw records the screen positions and
 * the Width extent that the next HandleInput uses for culling and hit tests, so input reacts to
 * where things were last drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Threading.Tasks;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace SharedClasses.PivotMenuSystem
{
	/// <summary>
	/// A titled group of menu tiles that shares one cell size and spacing and places its items by
	/// one of four sort modes.
	/// </summary>
	class PivotCategory
    {
        /// <summary>
        /// Source rectangles of the standard tile backgrounds in the menu material, filled by
        /// PreLoadContent. Any whose material tile is missing stays an empty rectangle, and the
        /// 150x150 one falls back to (0,0,150,150).
        /// </summary>
        public static Rectangle menuTile_150x150SourceRectangle;
        public static Rectangle menuTile_310x150SourceRectangle;
        public static Rectangle menuTile_310x310SourceRectangle;
        public static Rectangle menuTile_472xFullSourceRectangle;

        /// <summary>
        /// Cell size and gap that new categories copy at construction. PreLoadContent replaces the
        /// size with the 150x150 tile's size, so categories built before that call keep the old
        /// value.
        /// </summary>
        public static Vector2 default_menuItemSize = new Vector2(150.0f, 150.0f);
        public static Vector2 default_menuItemSpacing = new Vector2(10.0f, 10.0f);
        
        /// <summary>
        /// Unscaled height reserved above the tiles when titles are drawn; Draw, HandleInput and
        /// the vertical Width measure all multiply it by MenuScale.
        /// </summary>
        public static float titleHeight = 80;

		public static int btn_offset_smallscreen = 10;
		public static int btn_offset_largescreen = 50;
		public static float btn_touch_scale = 1.0f;
		public static float btn_draw_scale = 1.0f;

		/// <summary>
		/// Fade-in factor for the title and tiles. Update raises it once content is loaded, and
		/// Draw skips a measured, fully transparent category.
		/// </summary>
		protected float alpha;
		/// <summary>
		/// Opacity of the loading indicator. It starts rising only after loadingDelay runs out
		/// while content is still unloaded, and it fades back to 0 after loading finishes.
		/// </summary>
		protected float loadingAlpha;
		protected float loadingDelay;
        protected float loadingDelayMax = 2.0f;

        /// <summary>
        /// Extent of the category along the screen's scroll direction: pixel width when scrolling
        /// horizontally, height including the title when scrolling vertically. It is 0 until
        /// measured; while it is 0, Draw does not cull, so the first draw can measure it.
        /// </summary>
        public float Width;
        
        public enum SortDirection
		{
			TopToBottom,
			LeftToRight,
            FillSpotLTR,
            FillSpotTTB
		}
        protected SortDirection sortDirection = SortDirection.LeftToRight;
		/// <summary>
		/// -1 means unset. The FillSpot modes replace a non-positive limit with 50, while the
		/// LeftToRight and TopToBottom layouts in DrawMenuItems divide by these values directly.
		/// </summary>
		protected int maxColumns = -1;
		protected int maxRows = -1;
        
		protected string name;
		protected bool isNamePressed;
		protected Vector2 nameSize;

		protected bool contentLoaded;

		protected Vector2 menuItemSize = default_menuItemSize;
		protected Vector2 menuItemSpacing =default_menuItemSpacing;

		/// <summary>
		/// Screen position passed to the last Draw; HandleInput uses it as the top-left of the
		/// title's hit area.
		/// </summary>
		protected Vector2 lastDrawPosition;
		
		protected List<PivotMenuItem> menuItems;
		
		public static bool drawTitle = false;
		public static bool drawTitleShadow = true;
		public static Color titleColor = Color.White;
		public static Color tileFontColor = Color.Black;
		public static float categoryFontScale = 1;
		public static float tileFontScale = 0.5f;
		public static Vector2 tileTextOffset = new Vector2(10);
		public static SpriteFont font;

		protected PivotMenuScreenBase motherScreen;

		public static bool drawLoadingTextureForPivots = false;

		protected bool isLoadingInBackground;

		/// <summary>
		/// Sound cue indices cast to SoundName when played; a negative value means no sound.
		/// </summary>
		public static int menuSFX_select =-1;
		public static int menuSFX_cancel = -1;

		public static bool drawGamepadSelection = true;

		/// <summary>
		/// Raised by HandleInput on a new click over the title. It is only tested while drawTitle
		/// is on and no gamepad is in use.
		/// </summary>
		protected event EventHandler<EventArgs> NameClicked;

		public bool ContentLoaded
		{
			get { return contentLoaded; }
		}
		public Vector2 MenuItemSize
		{
			get { return menuItemSize; }
		}
        public Vector2 MenuItemSpacing
        {
            get { return menuItemSpacing; }
        }
		public PivotMenuScreenBase MotherScreen
		{
			get{ return motherScreen;}
		}

        /// <summary>
        /// Builds an empty, unloaded, invisible category. The loading indicator waits the full
        /// loadingDelayMax before it may appear.
        /// </summary>
        public PivotCategory(string _name, PivotMenuScreenBase _motherScreen)
		{
            name = _name;
            
			contentLoaded = false;
			isNamePressed = false;

			alpha = 0;

            motherScreen = _motherScreen;
            lastDrawPosition = Vector2.Zero;
         
            menuItems = new List<PivotMenuItem>();
            
			// Copies the current static defaults, so later changes to the defaults do not affect
			// this category.
			menuItemSize = default_menuItemSize;
			menuItemSpacing = default_menuItemSpacing;

			loadingDelay = loadingDelayMax;
			loadingAlpha = 0;
		}

		/// <summary>
		/// Takes effect on the next SortMenuItems, which only runs from LoadContent, so it should
		/// be set before loading.
		/// </summary>
		public void SetSort(int _maxRows, int _maxCols, SortDirection _sortMode)
		{
			maxRows = _maxRows; 
			maxColumns = _maxCols;
			sortDirection = _sortMode;
		}
		/// <summary>
		/// Pixel span of a run of cells with gaps only between them, before MenuScale. With 150
		/// cells and 10 spacing, 3 tiles give 160*3-10 = 470.
		/// </summary>
		public float GetWidthFromNrTiles(Int32 tilesX)
		{
			return ((menuItemSize.X + menuItemSpacing.X) * tilesX) - menuItemSpacing.X;
		}

		public float GetHeightFromNrTiles(Int32 tilesY)
		{
			return ((menuItemSize.Y + menuItemSpacing.Y) * tilesY) - menuItemSpacing.Y;
		}
		/// <summary>
		/// Sets the static state shared by every category and item. It must run before any item
		/// with a name is added, because Initialize measures text with the static font.
		/// </summary>
		public static void PreLoadContent( 
										ContentManager _content, 
										SpriteFont _font,
										bool _drawTitle,
										bool _drawTitleShadow,
                                        Color _selectedTileBackColor,
										Color _titleColor,
										Color _tileFontColor,
										float _tileFontScale,
										float _categoryFontScale,
										Vector2 _tileTextOffset
			)
        {
            menuTile_150x150SourceRectangle = new Rectangle(0, 0, 150, 150);

            // Each lookup is wrapped separately so a missing or failing material tile leaves only
            // that rectangle at its fallback; the exception is discarded.
            try
            {
                MaterialTile t = GameSettings.Global.MenuMaterial.GetTileByName("menutile_150x150");
                if (t != null)
                    menuTile_150x150SourceRectangle = t.SourceRectangle;
            }
            catch { }
			// The cell size follows the single-cell tile, so multi-cell backgrounds such as
			// 310x150 divide into whole cells when items compute their spans.
			default_menuItemSize = new Vector2(
				menuTile_150x150SourceRectangle.Width,
				menuTile_150x150SourceRectangle.Height);
           

            try
            {
                MaterialTile t = GameSettings.Global.MenuMaterial.GetTileByName("menutile_310x150");
                if (t != null)
                    menuTile_310x150SourceRectangle = t.SourceRectangle;
				
            }
            catch { }
            try
            {
                MaterialTile t = GameSettings.Global.MenuMaterial.GetTileByName("menutile_310x310");
                if (t != null)
                    menuTile_310x310SourceRectangle = t.SourceRectangle;

            }
            catch { }
            try
            {
                MaterialTile t = GameSettings.Global.MenuMaterial.GetTileByName("menutile_472xfull");
                if (t != null)
                    menuTile_472xFullSourceRectangle = t.SourceRectangle;

            }
            catch { }

			font = _font;
			drawTitleShadow = _drawTitleShadow;
			titleColor = _titleColor;
			tileFontColor = _tileFontColor;
			tileFontScale = _tileFontScale;
			categoryFontScale = _categoryFontScale;
			tileTextOffset = _tileTextOffset;

			drawTitle = _drawTitle;
		}
        /// <summary>
        /// Places the items and measures the title, then marks the category loaded. Width is reset
        /// so the next Draw measures it again.
        /// </summary>
        public virtual void LoadContent(ContentManager _content)
        {
            SortMenuItems();

			if (name != null)
				nameSize = font.MeasureString(name);

			alpha = 0;
			contentLoaded = true;
            Width = 0;
			
        }
		/// <summary>
		/// Runs BackgroundLoad on a thread-pool task and keeps isLoadingInBackground true until it
		/// returns; the caller does not wait.
		/// </summary>
		protected void Run_BackgroundLoad(ContentManager _content)
		{
			isLoadingInBackground = true;
			Task.Factory.StartNew(() =>
			{ BackgroundLoad(_content); isLoadingInBackground = false; }
			);
		}

		/// <summary>
		/// Empty hook for subclasses, run off the calling thread by Run_BackgroundLoad.
		/// </summary>
		[System.Reflection.ObfuscationAttribute (Feature = "renaming")]
		protected virtual void BackgroundLoad(ContentManager _content)
		{
		}

		/// <summary>
		/// Disposes every item and then drops the list. After this, AddMenuItem ignores new items
		/// and sorting, input, pre-rendering and item drawing all return early.
		/// </summary>
		public virtual void UnloadContent()
		{
			if (menuItems != null)
			{
                // The count is captured up front, and the extra bound check stops the loop if
                // disposing an item shrinks the list.
                for (int i = menuItems.Count, j=0; j<i; j++)
				{
                    if (j >= menuItems.Count)
                        break;
                    PivotMenuItem m = menuItems[j];
					if (m != null)
					{
						m.Dispose();
					}
				}
                
				
				if (menuItems != null)
					menuItems.Clear();
		
				menuItems = null;
			}
		
		}
       

        public void Add()
        {
			
        }
		
		/// <summary>
		/// Initialize computes the item's cell span from its background size and this category's
		/// cell size. Items must therefore be added before LoadContent so that SortMenuItems sees
		/// real spans.
		/// </summary>
		public void AddMenuItem(PivotMenuItem _menuitem)
		{
			if (menuItems != null)
			{
                
                menuItems.Add(_menuitem);
                _menuitem.Initialize();
           

			}
		}
		/// <summary>
		/// Only the FillSpot modes assign DedicatedPoint. They use an occupancy grid of rows by
		/// columns and give each item in list order the first free spot. LeftToRight and
		/// TopToBottom are laid out later, as each frame is drawn.
		/// </summary>
		protected void SortMenuItems()
		{
            if (menuItems == null)
                return;

            int j = menuItems.Count;
			if (sortDirection == SortDirection.FillSpotLTR)
			{
                if (maxColumns <= 0)
                    maxColumns = 50;
                if (maxRows <= 0)
                    maxRows = 50;

                // The grid is indexed [row, column], while DedicatedPoint stores X as the column
                // and Y as the row.
                bool[,] grid = new bool[maxRows, maxColumns];
                for (int i = 0; i<j;i++)
				{
                    if (i >= menuItems.Count)
                        break;
                    PivotMenuItem menuitem = menuItems[i];
                    if (menuitem == null)
                        continue;

                    int foundRow = 0;
                    int foundCol = 0;
                    bool foundFit = false;
                    // Scans row by row and then column by column. Example with 4 columns and
                    // single-row items of widths 2,1,2,1: they land at (0,0), (2,0), (0,1) and
                    // (3,0); the third one does not fit at column 3 and moves to the next row.
                    for (foundRow=0; foundRow<maxRows; foundRow++)
                    {
                        for (foundCol=0; foundCol<maxColumns; foundCol++)
                        {
                            foundFit = true;
                            // A horizontal overflow ends this row, because every later column
                            // would overflow as well.
                            if(foundCol + menuitem.Width > maxColumns)
                            {
                                foundFit = false;
                                break;

                            }
                            // Vertical overflow is allowed: rows past maxRows are not checked, so
                            // a tall item may hang below the grid.
                            for(int x=foundRow; x< Math.Min(foundRow + menuitem.Height, maxRows); x++)
                            {
                                for(int y=foundCol; y< foundCol + menuitem.Width; y++)
                                {
                                    if (grid[x,y])
                                    {
                                        foundFit = false;
                                        break;
                                    }
                                }
                                if (!foundFit)
                                {
                                    break;
                                }
                            }
                            
                            if (foundFit)
                                break;
                        }
                        if (foundFit)
                            break;
                    }

                    // If no spot was found, foundRow ends at maxRows, so nothing is marked and the
                    // item's point lies just below the grid.
                    for (int x = foundRow; x < Math.Min(foundRow + menuitem.Height, maxRows); x++)
                    {
                        for (int y = foundCol; y < Math.Min(foundCol + menuitem.Width, maxColumns); y++)
                        {
                            grid[x,y]=true;
                        }
                    }
                    menuitem.DedicatedPoint = new Microsoft.Xna.Framework.Point(foundCol, foundRow);
				}
			}
            else if (sortDirection == SortDirection.FillSpotTTB)
            {
                if (maxColumns <= 0)
                    maxColumns = 50;
                if (maxRows <= 0)
                    maxRows = 50;

                bool[,] grid = new bool[maxRows, maxColumns];
                for (int i = 0; i < j; i++)
                {
                    if (i >= menuItems.Count)
                        break;
                    PivotMenuItem menuitem = menuItems[i];
                    if (menuitem == null)
                        continue;

                    int foundRow = 0;
                    int foundCol = 0;
                    bool foundFit = false;

                    // Same search as FillSpotLTR but column-major: a column is filled downwards
                    // before the next one is tried, and items are still stored as (column, row).
                    for (foundCol = 0; foundCol < maxColumns; foundCol++)
                    {
                        for (foundRow = 0; foundRow < maxRows; foundRow++)
                        {
                            foundFit = true;
                            // Breaking here only leaves the row scan for this column; the outer
                            // loop still moves on to the next column.
                            if (foundCol + menuitem.Width > maxColumns)
                            {
                                foundFit = false;
                                break;

                            }
                            for (int x = foundRow; x < Math.Min(foundRow + menuitem.Height, maxRows); x++)
                            {
                                for (int y = foundCol; y < foundCol + menuitem.Width; y++)
                                {
                                    if (grid[x, y])
                                    {
                                        foundFit = false;
                                        break;
                                    }
                                }
                                if (!foundFit)
                                {
                                    break;
                                }
                            }

                            if (foundFit)
                                break;
                        }
                        if (foundFit)
                            break;
                    }

                    for (int x = foundRow; x < Math.Min(foundRow + menuitem.Height, maxRows); x++)
                    {
                        for (int y = foundCol; y < Math.Min(foundCol + menuitem.Width, maxColumns); y++)
                        {
                            grid[x, y] = true;
                        }
                    }
                    menuitem.DedicatedPoint = new Microsoft.Xna.Framework.Point(foundCol, foundRow);
                }
            }
		}

        /// <summary>
        /// Lets every item recompute its scaled offsets and cell span, then remeasures the title.
        /// Width is reset so the next Draw remeasures it.
        /// </summary>
        public virtual void ResolutionChanged()
        {
            if (menuItems != null)
            {
                int j = menuItems.Count;
                for( int i=0;i<j;i++)
                {
                    if (i >= menuItems.Count)
                        break;
                    PivotMenuItem m= menuItems[i];
                    if (menuItems[i] != null)
                        m.ResolutionChanged();
                }
            }
            if (name!=null && font != null)
                nameSize = font.MeasureString(name);
            Width = 0;
        }
        public void SetMenuItemSize(Vector2 _menuItemSize)
        {
           
            menuItemSize = _menuItemSize;
            
        }
		/// <summary>
		/// Ignores input until the category is loaded or while it was last measured as lying wholly
		/// off-screen along the scroll axis. Then it handles the title and passes input to the
		/// items.
		/// </summary>
		public virtual void HandleInput(InputState _input, Vector2 _position)
		{
			if (!contentLoaded)
				return;

			if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
			{
				if (_position.X > GameSettings.Global.screenResolution.X)
					return;
			
				// The near-edge test only applies once Width is measured; an unmeasured category
				// always gets input.
				if (_position.X + Width < 0 && Width>0)
					return;

			}
			else
			{
				if (_position.Y > GameSettings.Global.screenResolution.Y)
					return;

				if (_position.Y + Width < 0 && Width > 0)
					return;
			}

			// Title hit-testing uses lastDrawPosition and the scaled text size, so it matches what
			// the previous Draw showed.
			if (NameClicked != null && drawTitle)
			{
				isNamePressed = false;
				if (!GameSettings.Global.useGamePad)
				{
					// A new click fires NameClicked. A held mouse over the title only sets
					// isNamePressed, which makes Draw show the title in black.
					if ((_input.NewClick && InputHelper.ClickedOnObject(
                        _input.ClickPosition, lastDrawPosition,
                        (int)(nameSize.X * GameSettings.Global.MenuScale * categoryFontScale),
                        (int)(nameSize.Y * GameSettings.Global.MenuScale * categoryFontScale))) ||
                        (_input.IsMouseDown() && InputHelper.ClickedOnObject(
                        _input.GetMousePosition(), lastDrawPosition,
                        (int)(nameSize.X * GameSettings.Global.MenuScale * categoryFontScale),
                        (int)(nameSize.Y * GameSettings.Global.MenuScale * categoryFontScale))))
                   
					{
						if (_input.NewClick)
						{
							if (NameClicked != null)
								NameClicked(this, EventArgs.Empty);
						}
						else
							isNamePressed = true;

					}
				}
			}

			// Moves the origin below the title the same way Draw does, so both agree on where the
			// tiles begin.
			if(drawTitle)
                _position.Y += titleHeight * GameSettings.Global.MenuScale;
            
			HandleMenuItemInput(_input);
        }
        /// <summary>
        /// Passes input to each item with isSelected set to false; each item hit-tests against its
        /// own last draw position. The loop stops if the list's count changes during a call.
        /// </summary>
        protected virtual void HandleMenuItemInput(InputState _input)
        {
			int drawIndex = 0;

			int trueDrawIndex = 0;

			if (menuItems == null)
				return;

			int j = menuItems.Count;
            for (int i = 0; i < j; i++)
            {
                if (j !=  menuItems.Count)
                    break;

                PivotMenuItem menuitem = menuItems[i];

                bool isSelected = false;
               
                menuitem.HandleInput(_input, isSelected);

                drawIndex += menuitem.Width * menuitem.Height;
				trueDrawIndex++;
            }
           
        }
        /// <summary>
        /// Runs the fades. Example: alpha rises at 3 per second, so tiles reach full opacity about
        /// 0.33 s after loading; it keeps rising even while the loading indicator is still fading
        /// out.
        /// </summary>
        public virtual void Update(float _elapsedTime)
        {
            if (contentLoaded && alpha != 1.0f)
                alpha = Math.Min(1.0f, alpha + (_elapsedTime * 3.0f));

            // While unloaded, the indicator waits out loadingDelay (2 s by default) and then fades
            // in at 1 per second. Once loaded, it fades out at 2 per second, and Draw keeps
            // showing it until it reaches 0.
            if(!contentLoaded || loadingAlpha>0)
            {
                if (contentLoaded)
                {
                    loadingAlpha = Math.Max(0, loadingAlpha - _elapsedTime * 2);
                    return;
                }
                
                if (loadingDelay > 0)
                {
                    loadingDelay -= _elapsedTime;
                    return;
                }
                loadingAlpha = Math.Min(1.0f, loadingAlpha + _elapsedTime * 1.0f);
                
            }
            

        }
        /// <summary>
        /// Lets items update their press highlight, but only while the category is loaded and at
        /// least partly visible.
        /// </summary>
        public virtual void PreRender(SpriteBatch _spriteBatch, float _elapsedTime)
        {
            if (!contentLoaded)
                return;

            if (alpha == 0)
                return;

            if (menuItems == null)
                return;

            foreach( PivotMenuItem m in menuItems)
                m.PreRender(_spriteBatch, _elapsedTime);

        }
		/// <summary>
		/// Draws the loading indicator, or the title and the tiles. The position is stored first,
		/// so the title hit test follows the latest frame even when the rest of the draw is
		/// skipped.
		/// </summary>
		public virtual void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
		{
			
			
			lastDrawPosition = _position;

			// An unmeasured category (Width 0) is always drawn so DrawMenuItems can measure it;
			// after that it is culled when invisible or off-screen.
			if (alpha == 0 && Width>0)
				return;
			if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
			{
				if(Width >0){
					if (_position.X > GameSettings.Global.screenResolution.X)
						return;

					if (_position.X + Width < 0 && Width > 0)
						return;
				}
			}
			else
			{
				if(Width >0){
					if (_position.Y > GameSettings.Global.screenResolution.Y)
						return;

					if (_position.Y + Width < 0 && Width > 0)
						return;
				}
			}

            // The tiles are hidden until the loading indicator has fully faded out, even after
            // content has loaded.
            if (!contentLoaded || loadingAlpha>0)
            {
                if (loadingAlpha > 0)
                {
					if (drawLoadingTextureForPivots && GameSettings.Global.LoadingTexture!=null)
					{
						// Centres the loading texture on the middle of one 150-pixel scaled cell,
						// at half the global scale.
						_spriteBatch.Draw(GameSettings.Global.LoadingTexture, _position + new Vector2(150 * GameSettings.Global.MenuScale * 0.5f),
							null, Color.White * loadingAlpha, 0, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f),
							GameSettings.Global.Scale * 0.5f, SpriteEffects.None, 0
							);
					}
					else
					{
						if (drawTitleShadow)
						{
							// The shadow is offset (-2,2) and uses depth 0.15 against the text's
							// 0.1. The depth values only order the draws if the SpriteBatch was
							// begun with a depth-based sort mode.
							_spriteBatch.DrawString(font, "Loading..", _position + new Vector2(-2, 2), Color.Black * loadingAlpha, 0.0f, Vector2.Zero, GameSettings.Global.MenuScale * categoryFontScale, SpriteEffects.None, 0.15f);
						}
						_spriteBatch.DrawString(font, "Loading..", _position, titleColor * loadingAlpha, 0.0f, Vector2.Zero, GameSettings.Global.MenuScale * categoryFontScale, SpriteEffects.None, 0.1f);
					}
                    
                }
                // While loading, the category reports one scaled cell as its extent, so the screen
                // has a non-zero size to lay out and cull.
                Width = 150 * GameSettings.Global.MenuScale;
                return;
            }
			
			if (name != null && drawTitle && alpha>0)
			{
				Color titleDrawColor = titleColor * alpha;
                

				if (isNamePressed)
					titleDrawColor = Color.Black * alpha;

                if (drawTitleShadow)
                {
					_spriteBatch.DrawString(font, name, _position + new Vector2(-2, 2), Color.Black * alpha, 0.0f, Vector2.Zero, 
						GameSettings.Global.MenuScale * categoryFontScale, SpriteEffects.None, 0.15f);
                }
					_spriteBatch.DrawString(font, name, _position, titleDrawColor, 0.0f, Vector2.Zero, 
						GameSettings.Global.MenuScale * categoryFontScale, SpriteEffects.None, 0.1f);
				
			}

			if(drawTitle)
                _position.Y += titleHeight * GameSettings.Global.MenuScale;

			DrawMenuItems(_spriteBatch, _position, _selected);
		}
		/// <summary>
		/// Computes each tile's screen position from the sort mode, grows Width to the furthest
		/// tile edge, and draws only the tiles that overlap the screen.
		/// </summary>
		protected virtual void DrawMenuItems(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
		{
			int drawIndex = 0;

			int trueDrawIndex = 0;

			if (menuItems == null)
				return;

            int j = menuItems.Count;
            for( int i=0;i<j;i++)
			{
                if (menuItems == null || j !=  menuItems.Count)
                    break;
                // trueDrawIndex advances once per pass, so it matches i.
                PivotMenuItem menuitem = menuItems[trueDrawIndex];

                Vector2 drawPosition = Vector2.Zero;
                if (sortDirection == SortDirection.LeftToRight)
                {
                    // drawIndex is a flat count of cells, advanced by each item's area. Example
                    // with 4 columns: at drawIndex 3 an item of width 2 would overflow, so
                    // drawIndex moves to 4 and the item goes to (0,1). Afterwards drawIndex is 6.
                    int x = drawIndex % maxColumns;
                    int y = drawIndex / maxColumns;

                    if (x + menuitem.Width > maxColumns)
                    {
                        drawIndex += maxColumns - x;
                        y++;
                        x = 0;
                    }
                    drawPosition.X = _position.X + x * (menuItemSize.X + menuItemSpacing.X) * GameSettings.Global.MenuScale;
                    drawPosition.Y = _position.Y + y * (menuItemSize.Y + menuItemSpacing.Y) * GameSettings.Global.MenuScale;
                }
                else if (sortDirection == SortDirection.TopToBottom)
                {
                    // Here x counts vertical slots in units of this item's width, x % maxRows is
                    // the row, and y is the column. Example with 3 rows and width-1 items:
                    // drawIndex 4 gives row 1, column 1.
                    int x = menuitem.Width > 0 && drawIndex > 0 ? drawIndex / menuitem.Width : 0;
                    int y = x > 0 ? x / maxRows : 0;

                    // An item taller than the rows left in its column moves to the top of the next
                    // column. Example with 3 rows: a height-2 item at drawIndex 2 is moved to
                    // drawIndex 3, which is row 0 of column 1.
                    if (x % maxRows + menuitem.Height > maxRows)
                    {
                        drawIndex += maxRows - (x % maxRows);
                        x = (menuitem.Width > 0 && drawIndex > 0 ? drawIndex / menuitem.Width : 0);
                        y = x > 0 ? x / maxRows : 0;
                    }

                    drawPosition.Y = _position.Y + ((x % maxRows) * (menuItemSize.Y + menuItemSpacing.Y)) * GameSettings.Global.MenuScale;
                    drawPosition.X = _position.X + y * ((menuItemSize.X + menuItemSpacing.X) * menuitem.Width) * GameSettings.Global.MenuScale;
                }
                else if (sortDirection == SortDirection.FillSpotLTR || sortDirection == SortDirection.FillSpotTTB)
                {
                    // FillSpot positions come only from SortMenuItems; drawIndex does not affect
                    // them.
                    drawPosition.Y = _position.Y + (menuitem.DedicatedPoint.Y) * (menuItemSize.Y + menuItemSpacing.Y) * GameSettings.Global.MenuScale;
                    drawPosition.X = _position.X + (menuitem.DedicatedPoint.X) * (menuItemSize.X + menuItemSpacing.X) * GameSettings.Global.MenuScale;
                }

                // check for Width
                if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
                {
                    // Horizontal extent is the tile's offset plus its cells, spacing included.
                    // Example with 150 cells, 10 spacing and scale 1: a one-cell tile in column 2
                    // gives 320+160 = 480.
                    if (drawPosition.X - _position.X + menuitem.Width * (menuItemSize.X + menuItemSpacing.X) * GameSettings.Global.MenuScale > Width)
                    {
                        Width = drawPosition.X - _position.X + menuitem.Width * (menuItemSize.X + menuItemSpacing.X) * GameSettings.Global.MenuScale;
                    }
                }
                else
                {
					// The vertical extent adds back the title height, because Draw shifted
					// _position below the title before calling this method.
					float _titlespace = drawTitle ? titleHeight :0;

                    if (drawPosition.Y - _position.Y + _titlespace * GameSettings.Global.MenuScale + menuitem.Height * (menuItemSize.Y + menuItemSpacing.Y) * GameSettings.Global.MenuScale > Width)
                    {
                        Width = drawPosition.Y - _position.Y + _titlespace * GameSettings.Global.MenuScale + menuitem.Height * (menuItemSize.Y + menuItemSpacing.Y) * GameSettings.Global.MenuScale;
                    }
                }

                bool selected = false;
                // Visibility uses the tile's cell size without spacing, tested against the screen
                // resolution on both axes.
                if( drawPosition.X <  GameSettings.Global.screenResolution.X && drawPosition.X+ menuitem.Width * menuItemSize.X * GameSettings.Global.MenuScale >0 &&
                    drawPosition.Y < GameSettings.Global.screenResolution.Y && drawPosition.Y + menuitem.Height * menuItemSize.Y * GameSettings.Global.MenuScale >0)
                {
					menuitem.Draw(_spriteBatch, new Vector2(drawPosition.X, drawPosition.Y), alpha, selected);
                }
                else
                {
                    // Off-screen items park their last position at (-1000,-1000), so their hit
                    // tests miss until they are drawn again.
                    menuitem.NoDraw();
                }

                drawIndex += menuitem.Width * menuitem.Height;
                trueDrawIndex++;
            }
		}


    }
    /// <summary>
    /// One tile spanning Width by Height cells of its category. It draws a background from the menu
    /// material or its own texture, an optional centred icon and a bottom-left label, and raises
    /// Selected when tapped.
    /// </summary>
    class PivotMenuItem
    {
        
        /// <summary>
        /// Grid cell (column, row) assigned by the FillSpot sort modes; the other modes ignore it.
        /// </summary>
        public Point DedicatedPoint;
        /// <summary>
        /// Cell span, recomputed in ResolutionChanged from the background size divided by the
        /// category's cell size.
        /// </summary>
        public int Width = 1;
        public int Height = 1;

        protected string name;
        protected Vector2 textOffset;
        protected Vector2 textPivot = new Vector2(0,1);
        

		protected Rectangle? sourceRectangle;
        protected Vector2 texturePivot;
        protected Vector2 textureOffset;
        protected Rectangle backSourceRectangle;

        protected Texture2D texture;
        
        protected bool isPressed;
        protected float selectionAlpha = 0;

        /// <summary>
        /// Starts off-screen so no hit test succeeds before the first draw.
        /// </summary>
        protected Vector2 lastDrawPosition = new Vector2(-1000, -1000);

        protected float nameScale;

        protected PivotCategory motherPivot;

        public event EventHandler<EventArgs> Selected;

        protected bool hasSelectedMethod
        {
            get { return Selected != null; }
        }

		public PivotMenuItem(string _name,
				PivotCategory _motherPivot,
				Rectangle? _sourceRectangle, 
				Rectangle _backSourceRectangle) :
			this(_name, _motherPivot, null, _sourceRectangle, _backSourceRectangle)
		{ }
        /// <summary>
        /// A texture together with a zero-width source rectangle means the icon uses the whole
        /// texture.
        /// </summary>
        public PivotMenuItem(string _name, 
			PivotCategory _motherPivot,
            Texture2D _texture, 
            Rectangle? _sourceRectangle, 
            Rectangle _backSourceRectangle)
        {
			
            name = _name;
            sourceRectangle = _sourceRectangle;
            texture = _texture;
			
			if (_texture != null && _sourceRectangle.HasValue && _sourceRectangle.Value.Width == 0)
				sourceRectangle = new Rectangle(0, 0, _texture.Width, _texture.Height);
           
			motherPivot = _motherPivot;
            backSourceRectangle = _backSourceRectangle;

        }
        public virtual void Initialize()
        {

            ResolutionChanged();
			
        }
        /// <summary>
        /// Needs PivotCategory.font whenever name is set, and needs the category. The label's pivot
        /// is its bottom-left corner, placed tileTextOffset in from the background's bottom-left.
        /// </summary>
        public virtual void ResolutionChanged()
        {
            if (name != null)
            {
                Vector2 measure = PivotCategory.font.MeasureString(name);
                textPivot = measure * new Vector2(0, 1);
                textOffset = (new Vector2(PivotCategory.tileTextOffset.X, backSourceRectangle.Height - PivotCategory.tileTextOffset.Y)) * GameSettings.Global.MenuScale;

                // The label shrinks to fit between the side margins. Example: a 150-wide
                // background with offset 10 leaves 130, so a 400-wide string gets min(0.5, 0.325)
                // = 0.325 before MenuScale.
                nameScale = Math.Min(PivotCategory.tileFontScale, (backSourceRectangle.Width - PivotCategory.tileTextOffset.X * 2) / measure.X) * GameSettings.Global.MenuScale;

            }


            if (sourceRectangle.HasValue)
            {
				texturePivot = new Vector2(sourceRectangle.Value.Width * 0.5f, sourceRectangle.Value.Height * 0.5f);
                textureOffset = (new Vector2(backSourceRectangle.Width * 0.5f, backSourceRectangle.Height * 0.5f)) * GameSettings.Global.MenuScale;
            }
			


            // Truncating division. Example with 150 cells: a 310x150 background gives 2x1 (two
            // cells plus one 10 gap), and 310x310 gives 2x2.
            Width = (int)(backSourceRectangle.Width / motherPivot.MenuItemSize.X);
            Height = (int)(backSourceRectangle.Height / motherPivot.MenuItemSize.Y);


        }
        /// <summary>
        /// Clears the press flag and, when something listens to Selected and no gamepad is used,
        /// hit-tests the click or held mouse against the last drawn area.
        /// </summary>
        public virtual void HandleInput(InputState _input, bool _selected)
        {

            isPressed = false;


			if (Selected != null)
			{
				if (!GameSettings.Global.useGamePad)
				{
					Vector2 _menuItemSize = motherPivot.MenuItemSize;
					Vector2 _menuItemSpacing = motherPivot.MenuItemSpacing;
					
					bool newclick = _input.NewClick;
					bool pressed = _input.IsMouseDown();

					if(newclick || pressed) {
						bool clickedOnObject = false;
						bool pressedOnObject = false;
						Vector2 _fingerClickPosition = newclick? _input.ClickPosition : _input.GetMousePosition();

						// The hit area is Width times the truncated scaled cell size; the gaps
						// between cells are not included.
						if (InputHelper.ClickedOnObject(_fingerClickPosition,
							lastDrawPosition,
							Width * (int)(_menuItemSize.X * GameSettings.Global.MenuScale),
							Height * (int)(_menuItemSize.Y * GameSettings.Global.MenuScale)))
						{
							if (newclick)
								clickedOnObject = true;
							else if(pressed)
								pressedOnObject = true;
						}
                        if (clickedOnObject || pressedOnObject)
						{
							
							if (clickedOnObject)
							{
								if (Selected != null)
									ClickedItem(this, EventArgs.Empty);
							}
							// While the mouse is held, a horizontal drift beyond the jitter
							// tolerance from the press point counts as a drag. That stops the
							// pressed highlight, while a finished click still selects. Only X is
							// compared.
							if(!clickedOnObject)
							{
								if(_input.IsNewMousePress())
								{
									touchDownPos = _fingerClickPosition;
									hasMoved = false;
								}
								else if(!hasMoved && Math.Abs(touchDownPos.X - _fingerClickPosition.X) > _input.MaxTapJitterTolerance){
									hasMoved = true;
								}
								
							}
                            if(!hasMoved || clickedOnObject)
							    isPressed = true;
                        }
					}
				}
			}
        }
		/// <summary>
		/// Press point and drag flag survive between frames so a held touch can be tracked over
		/// several calls.
		/// </summary>
		private Vector2 touchDownPos;
		private bool hasMoved;

        /// <summary>
        /// Plays the select cue if one is configured, then raises Selected.
        /// </summary>
        protected virtual void ClickedItem(object sender, EventArgs e)
        {
            if (Selected != null)
            {
				if (PivotCategory.menuSFX_select >= 0)
					AudioManagerBase.PlayCue(SoundType.SFX, (SoundName)PivotCategory.menuSFX_select);
				Selected(this, EventArgs.Empty);
					
            }
        }
        /// <summary>
        /// Raises Selected without the sound cue.
        /// </summary>
        protected void InvokeSelected(object sender, EventArgs e)
        {
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs between HandleInput, which sets isPressed, and Draw, which clears it. The highlight
        /// rises at 10 per second (0.1 s to full) and fades at 5 per second (0.2 s).
        /// </summary>
        public virtual void PreRender(SpriteBatch _spriteBatch, float _elapsedTime)
        {
            if (isPressed)
                selectionAlpha = Math.Min(1.0f, selectionAlpha + _elapsedTime * 10.0f);
            else
            {
                if (selectionAlpha > 0)
                    selectionAlpha = Math.Max(0.0f, selectionAlpha - _elapsedTime * 5.0f);
            }
        }
        /// <summary>
        /// Stores the position for the next hit test, then draws the tinted background, the
        /// subclass layer, the icon and the label at depths 0.4, 0.3 and 0.1.
        /// </summary>
        public virtual void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            
			lastDrawPosition = _position;
			Color tileColor = Color.White * _alpha;
			Color fontColor = PivotCategory.tileFontColor * _alpha;
            if (selectionAlpha > 0)
                tileColor = Color.Lerp(Color.White, new Color(100, 100, 100), selectionAlpha) * _alpha;

            if (isPressed)
            {
                isPressed = false;
            }

            Texture2D _useTexture;
            // The item's own texture supplies the background only when it has no icon rectangle;
            // otherwise the background comes from the menu material.
            if(texture != null && (! sourceRectangle.HasValue))
                _useTexture = texture;
             else
                _useTexture = GameSettings.Global.MenuMaterial.Texture;

			_spriteBatch.Draw(_useTexture, _position, backSourceRectangle,
                tileColor, 0.0f, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0.4f);
            
            DrawOnBackground(_spriteBatch, _position, _alpha, _selected);
			
            if(sourceRectangle.HasValue)    {
            
                if(texture != null)
                    _useTexture = texture;

                float scaling = GameSettings.Global.MenuScale;

                // An icon larger than the background is scaled down to fit with a 10% margin.
                // Example: a 300x200 icon on 150x150 gives min(0.5, 0.75)*0.9 = 0.45 before
                // MenuScale.
                if (sourceRectangle.Value.Width > backSourceRectangle.Width || sourceRectangle.Value.Height > backSourceRectangle.Height)
                {
					scaling = Math.Min((1.0f * backSourceRectangle.Width) / (1.0f * sourceRectangle.Value.Width),
						(1.0f * backSourceRectangle.Height) / (1.0f * sourceRectangle.Value.Height)) * 0.9f * GameSettings.Global.MenuScale;
                }

				_spriteBatch.Draw(_useTexture, _position + textureOffset,
					sourceRectangle, tileColor, 0.0f, texturePivot, scaling, SpriteEffects.None, 0.3f);
			}

            if (name!=null)
            {
                _spriteBatch.DrawString(PivotCategory.font, name, _position + textOffset, fontColor, 0.0f, textPivot, nameScale, SpriteEffects.None, 0.1f);
            }
        }
        /// <summary>
        /// Empty hook where subclasses draw between the background and the icon.
        /// </summary>
        protected virtual void DrawOnBackground(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {

        }
        public virtual void NoDraw()
        {
            lastDrawPosition.X = -1000;
            lastDrawPosition.Y = -1000;
        }

        /// <summary>
        /// Drops the event subscribers and the texture and category references. Only the fields are
        /// cleared; the texture object itself is left untouched.
        /// </summary>
        public virtual void Dispose()
        {
            Selected =null;
            texture = null;
            motherPivot = null;
        }
    }
}

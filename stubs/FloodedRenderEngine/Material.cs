// Stand-in for the FloodedRenderEngine renderer (not available here): a tile atlas material; tile names without a known rectangle get a cell of the size the name gives (menutile_310x150_dark; "full" is the 472 px height of menutile_310xfull; the battle lists' row menuitem_long is as wide as two cells and their gap and half a cell high); "blank", the solid tile callers stretch by pixels, is one pixel; any other covers the whole texture (the menu atlases' placeholders are the size of a touch button).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace FloodedRenderEngine
{
    /// <summary>An atlas texture and its named tiles.</summary>
    public class Material
    {
        public Texture2D Texture { get; set; }

        /// <summary>Tiles in the order they were first asked for; a tile's TileIndex is its place here.</summary>
        public MaterialTile[] Tiles = new MaterialTile[0];

        private readonly Dictionary<string, MaterialTile> tilesByName = new Dictionary<string, MaterialTile>();

        /// <summary>Cells whose names give no size, as their callers lay them out (FriendsPivot, BattlesPivotBase: rows of 150x75 cells).</summary>
        static readonly Dictionary<string, Rectangle> knownCells = new Dictionary<string, Rectangle> { { "menuitem_long", new Rectangle(0, 0, 310, 75) } };
        private Rectangle bounds;

        /// <summary>
        /// Loads the atlas texture through the content manager; a texture that cannot be loaded
        /// is replaced by a 1x1 white texture.
        /// </summary>
        public static Material LoadMaterial(ContentManager content, string path)
        {
            Texture2D texture;
            try
            {
                texture = content.Load<Texture2D>(path.Replace('\\', '/'));
            }
            catch (ContentLoadException)
            {
                IGraphicsDeviceService service = content.ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                GraphicsDevice device = service != null && service.GraphicsDevice != null ? service.GraphicsDevice : DrawingManager.GraphicsDevice;
                texture = DrawingManager.CreateTexture(device, Color.White);
            }

            Material material = new Material();
            material.Texture = texture;
            material.bounds = texture.Bounds;
            return material;
        }

        /// <summary>The tile of that name; never null: a name with no rectangle gets a cell of the size it gives, "blank" one pixel, else one covering the whole texture.</summary>
        public MaterialTile GetTileByName(string name)
        {
            lock (tilesByName)
            {
                MaterialTile tile;
                if (!tilesByName.TryGetValue(name, out tile))
                {
                    System.Text.RegularExpressions.Match size = System.Text.RegularExpressions.Regex.Match(name, @"_(\d+)x(\d+|full)");
                    Rectangle cell = knownCells.ContainsKey(name) ? knownCells[name] : size.Success ? new Rectangle(0, 0, int.Parse(size.Groups[1].Value), size.Groups[2].Value == "full" ? 472 : int.Parse(size.Groups[2].Value)) : name == "blank" ? new Rectangle(0, 0, 1, 1) : bounds;
                    tile = new MaterialTile { SourceRectangle = cell, TileIndex = Tiles.Length };
                    MaterialTile[] tiles = Tiles;
                    Array.Resize(ref tiles, tiles.Length + 1);
                    tiles[tiles.Length - 1] = tile;
                    Tiles = tiles;
                    tilesByName[name] = tile;
                }
                return tile;
            }
        }
    }

}

namespace FloodedRenderEngine.SceneItems.TileGridClasses
{
    /// <summary>One cell of a material's atlas.</summary>
    public class MaterialTile
    {
        public Rectangle SourceRectangle;
        public int TileIndex;
    }
}

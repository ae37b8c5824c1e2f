// Stand-in for the FloodedRenderEngine renderer (not available here): namespaces the game only names in using directives.
namespace FloodedRenderEngine.DI
{
}

namespace FloodedRenderEngine.Utility
{
}

namespace FloodedRenderEngine.Progression
{
}

namespace FloodedRenderEngine.Items
{
}

namespace FloodedRenderEngine.GameScreens
{
}

namespace FloodedRenderEngine.DrawingPlanes
{
}

namespace FloodedRenderEngine.SceneItems.TileGridClasses
{
}

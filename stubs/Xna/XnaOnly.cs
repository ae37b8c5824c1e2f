// Stand-in for the XNA-only namespaces MonoGame lacks: files still import them, nothing in them is used.
namespace Microsoft.Xna.Framework.GamerServices { }
namespace Microsoft.Xna.Framework.Net { }
namespace Microsoft.Xna.Framework.Storage { }

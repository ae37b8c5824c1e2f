// Stand-in: namespaces of outside libraries (and of parts of the project that are not here) of which
// only a `using` line is left in the code. Each is declared empty so those lines compile.
namespace Analytics { }
namespace AndroidCommon { }
namespace FlexibleGameAds.Enums { }
namespace Flood_Game { }
namespace FloodedEngineHandling.Helpers { }
namespace FloodedHelperEngine { }
namespace GameAnalyticsSDK.Net.Setup { }
namespace GameStateManagement { }
namespace MexondGames.Game { }
namespace Minetix.Core { }
namespace MinetixGames.Core { }
namespace MinetixGames.Graphics { }
namespace MinetixGames.TKara { }
namespace MonoGameHelpers.MyGUI { }
namespace SharedClasses.GameStates { }
namespace SharedClasses.NoticeItemSystem { }
namespace SharedClasses.Screens.MainMenuHelper { }
namespace SharedClasses.Sound { }
namespace SharedClasses.StatsManagerData { }
namespace TKara.Backend_Online_Interface { }
namespace TKara.Core { }
namespace TKara.Save { }
namespace TransferencePowered { }
namespace TripleTriadRunner.Draw { }
namespace xact { }

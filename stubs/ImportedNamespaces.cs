// Namespaces that the game's code only imports (nothing from them is used): each holds one placeholder type so the
// using directives resolve.
namespace Selroro.Kitty { static class Placeholder { } }
namespace KartGame.KartSystems { static class Placeholder { } }
namespace Scatter.Common { static class Placeholder { } }
namespace EdyCommonTools { static class Placeholder { } }
namespace AD.TouchScreen.Events { static class Placeholder { } }
namespace Belberel.Quickplay { static class Placeholder { } }
namespace UnityEngine.Playables { static class Placeholder { } }
namespace UnityEngine.iOS { static class Placeholder { } }
namespace UnityEngine.Advertisements { static class Placeholder { } }
namespace GooglePlayGames.BasicApi.Events { static class Placeholder { } }
namespace UnityEngine.Serialization { static class Placeholder { } }

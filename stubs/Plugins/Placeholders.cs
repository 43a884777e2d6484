// Stand-in namespaces of third-party plug-ins that the project only imports (no type of theirs is used): RSG promises,
// Zenject, WebSocket, Ookii.Dialogs, AsImpL, DevionGames UIWidgets, sh.sample, zxing.unity, GoogleDriveIOS, SimpleJSON.
namespace RSG { internal static class __NamespacePlaceholder { } }
namespace Zenject { internal static class __NamespacePlaceholder { } }
namespace WebSocket { internal static class __NamespacePlaceholder { } }
namespace Ookii.Dialogs { internal static class __NamespacePlaceholder { } }
namespace AsImpL { internal static class __NamespacePlaceholder { } }
namespace DevionGames.UIWidgets { internal static class __NamespacePlaceholder { } }
namespace sh.sample { internal static class __NamespacePlaceholder { } }
namespace zxing.unity { internal static class __NamespacePlaceholder { } }
namespace GoogleDriveIOS { internal static class __NamespacePlaceholder { } }
namespace SimpleJSON { internal static class __NamespacePlaceholder { } }

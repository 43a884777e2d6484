// Stand-ins for Unity namespaces the project imports but takes nothing from (one internal placeholder each),
// and UnityEngine.Device.Application, which a file aliases.
namespace UnityEditor { internal static class __NamespacePlaceholder { } }
namespace UnityEngine.SceneManagement { internal static class __NamespacePlaceholder { } }
namespace UnityEngine.Assertions { internal static class __NamespacePlaceholder { } }
namespace UnityEngine.TestTools { internal static class __NamespacePlaceholder { } }
namespace UnityEngine.Networking.Match { internal static class __NamespacePlaceholder { } }
namespace UnityEngine.XR.WSA { internal static class __NamespacePlaceholder { } }
namespace UnityEngine.Device { public static class Application { } }

// Namespaces that the CMS names in a using directive and takes nothing from.
namespace ralmeVio.Log.DTO { internal static class NamespaceMarker { } }
namespace ralmeVio.Log.LogInfo { internal static class NamespaceMarker { } }
namespace ralmeVio.Log.ExceptionLogging { internal static class NamespaceMarker { } }

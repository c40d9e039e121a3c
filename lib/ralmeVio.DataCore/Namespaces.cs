// Namespaces that the CMS names in a using directive and takes nothing from.
namespace ralmeVio.DataCore.Repository { internal static class NamespaceMarker { } }
namespace ralmeVio.DataCore.ValueProviders { internal static class NamespaceMarker { } }
namespace ralmeVio.DataCore.Utils { internal static class NamespaceMarker { } }
namespace ralmeVio.DataCore.Operators { internal static class NamespaceMarker { } }
namespace ralmeVio.DataCore.Data { internal static class NamespaceMarker { } }

// Namespaces that the CMS names in a using directive and takes nothing from.
namespace ralmeVio.Files.ExceptionHandling { internal static class NamespaceMarker { } }
namespace ralmeVio.Resources { internal static class NamespaceMarker { } }

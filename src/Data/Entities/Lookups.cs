// Setting.cs names this namespace in a using directive and takes nothing from it.
namespace ralmeVio.CMS.Data.Entities.Lookups { internal static class NamespaceMarker { } }

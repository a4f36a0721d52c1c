// Pendant namespaces that the panel imports and takes no type from; an empty marker type in each makes it
// exist.
namespace DRAVEVIO.Robotics.Tps.Base { internal sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Tps.Viewer { internal sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Tps.Resources.Base { internal sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Tps.DataModelInterface { internal sealed class NamespaceMarker { } }

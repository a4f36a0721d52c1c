// Stand-in for the robot controller SDKs: namespaces that the code imports and takes no type from.
// Each holds one empty marker type so that the namespace exists.
namespace DRAVEVIO.Robotics.Dcl.Base { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Dcl.Data { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Dcl.Robot { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Dcl.SettingsXmlDomain { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Controllers.Messaging { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Controllers.Discovery { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Controllers.BaseDomain { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Controllers.RobotDomain { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Controllers.ConfigurationDomain { public sealed class NamespaceMarker { } }
namespace DRAVEVIO.Robotics.Controllers.SpotWelding { public sealed class NamespaceMarker { } }

// The TAF's internal namespace, which the browser imports and takes no type from; an empty marker type
// makes it exist.
namespace DRAVEVIO.Robotics.Taf.BaseInternal { internal sealed class NamespaceMarker { } }

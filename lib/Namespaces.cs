// Namespaces the program names only in `using` lines: nothing in them is used.
// A namespace reaches another assembly only through a type in it (an empty `namespace X { }` is not emitted, and
// `using X;` in WSObjects/PublicAPI then fails with CS0246), so each holds one internal, empty class.

namespace DBAccess { internal static class NamespaceMarker { } }
namespace COLib { internal static class NamespaceMarker { } }
namespace COMLIB { internal static class NamespaceMarker { } }
namespace DG.AR.Utils { internal static class NamespaceMarker { } }
namespace DG.BA.Utils { internal static class NamespaceMarker { } }
namespace DG.DB.Interfaces { internal static class NamespaceMarker { } }
namespace DG.DB.ORM { internal static class NamespaceMarker { } }
namespace DG.DB.Query { internal static class NamespaceMarker { } }
namespace DG.EA.BL.Fixtures { internal static class NamespaceMarker { } }
namespace DG.GL { internal static class NamespaceMarker { } }
namespace DG.PA.BL { internal static class NamespaceMarker { } }
namespace DG.SH { internal static class NamespaceMarker { } }
namespace DG.SH.Utils { internal static class NamespaceMarker { } }
namespace DG.UTL { internal static class NamespaceMarker { } }
namespace ea.BL { internal static class NamespaceMarker { } }
namespace ENTLIB { internal static class NamespaceMarker { } }
namespace LM { internal static class NamespaceMarker { } }
namespace LMDataAccessLayer { internal static class NamespaceMarker { } }
namespace LMWrapper { internal static class NamespaceMarker { } }
namespace Logging { internal static class NamespaceMarker { } }
namespace OrderPlacement.Core { internal static class NamespaceMarker { } }
namespace UTILITIES { internal static class NamespaceMarker { } }
namespace WSObjects.WSErrors { internal static class NamespaceMarker { } }

// Namespaces of the support library that the program imports but from which it uses no type.
// Declaring them lets those using directives compile.

namespace BelsaTra.Utils.Configuration { }
namespace BelsaTra.BaseServices.GUI { }
namespace BelsaTra.BaseServices.ManagedConfig { }
namespace BelsaTra.ManagedInterfaces.Attributes { }
namespace BelsaTra.WPF.DragDropHelpers { }
namespace BelsaTra.UI.Controls { }
namespace BelsaTra.Renderers { }
namespace BelsaTra.Portalizer { }
namespace BelsaTra.Log { }
namespace BelsaTra.Log.Enums { }
namespace BelsaTra.Localization { }
namespace BelsaTra.Handlers { }
namespace BelsaTra.Events { }
namespace BelsaTra.Data { }
namespace BelsaTra.Core.Models { }
namespace BelsaTra.Controls { }
namespace BelsaTra.Controls.Primitives { }

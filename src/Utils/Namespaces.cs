// Namespaces of the top-level Utils library that the program imports but from which it uses no
// type. Declaring them lets those using directives compile.

namespace Utils { }
namespace Utils.Extensions { }
namespace Utils.WebApiClient { }

// Namespaces the client imports without using a type of them.

namespace jData.context
{
}

namespace jData.management
{
}

namespace jData.types
{
}

namespace jData.broadcast.context
{
}

namespace jData.broadcast.orm
{
}

namespace jData.Holders
{
}

namespace jData.phones
{
}

namespace jData.jRapidObjects
{
}

namespace jData.fulfillment
{
}

namespace jData.event_log
{
}

namespace jData.TVPrograms
{
}

namespace jData.ErrorCodes
{
}

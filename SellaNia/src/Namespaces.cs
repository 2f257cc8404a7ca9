// Namespaces that the client files import and that hold nothing they use. A namespace without
// types exists only in the compilation that declares it, so they are declared here.
namespace SellaNia.Configuration
{
}

namespace SellaNia.Base
{
}

namespace VelviTix.API
{
}

namespace VelviTix.Extensions
{
}

namespace VelviTix.Serialization
{
}

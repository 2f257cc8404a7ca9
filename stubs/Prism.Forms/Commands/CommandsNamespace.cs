// Stands in for the namespace Prism.Commands of Prism.Core (not served here): DalsaVia only imports
// it, and a namespace from a referenced assembly needs one type to be seen.
namespace Prism.Commands
{
    internal static class CommandsNamespace
    {
    }
}

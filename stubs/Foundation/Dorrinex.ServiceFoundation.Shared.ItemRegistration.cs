// Stand-in for the maker's shared foundation assembly (outside). 002's CommandRouter imports this
// namespace but calls nothing in it; the type below only lets the namespace exist.
namespace Dorrinex.ServiceFoundation.Shared.ItemRegistration
{
    internal static class NamespaceMarker
    {
    }
}

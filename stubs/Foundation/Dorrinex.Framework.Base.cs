// Stand-in for the maker's framework assembly (Dorrinex.Framework.Base): the document message types.
namespace Dorrinex.Framework.Base
{
    public enum DocumentMessageType
    {
        SCMessageType_Freetext = 0
    }
}

// Stand-in for the maker's MEF helper (outside): one composition container for the process, set up
// by the host, that plug-ins use to have their imports filled.
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Dorrinex.ServiceFoundation.ComponentModel.Composition
{
    public static class MEFSingleton
    {
        /// <summary>The host's container; it holds the host's exports.</summary>
        public static CompositionContainer Container { get; set; }

        /// <summary>Fills the imports of <paramref name="part"/> from the host's container, without recomposition.</summary>
        public static void ComposePartsOnce(object part)
        {
            Container.SatisfyImportsOnce(part);
        }
    }
}

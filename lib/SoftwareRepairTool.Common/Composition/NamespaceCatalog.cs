namespace SoftwareRepairTool.Composition
{
    using System;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;
    using System.ComponentModel.Composition.ReflectionModel;

    /// <summary>
    /// Keeps the parts of a catalog whose type's namespace satisfies the predicate.
    /// </summary>
    public class NamespaceCatalog : FilteredCatalog
    {
        public NamespaceCatalog(ComposablePartCatalog catalog, Func<string, bool> namespacePredicate)
            : base(catalog, part => namespacePredicate(ReflectionModelServices.GetPartType(part).Value.Namespace))
        {
        }
    }
}

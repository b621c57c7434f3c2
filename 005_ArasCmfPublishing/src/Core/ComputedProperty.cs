/*
 * Holds a method name and the collection of related property names given at construction;
 * relatedProperties has a private setter, so only the constructor assigns it.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Cmf.Publishing.Core
{
    public class ComputedProperty
    {
        public ComputedProperty(Collection<string> relatedProperties)
        {
            this.relatedProperties = relatedProperties;
        }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public string method { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public Collection<string> relatedProperties { get; private set; }
    }
}

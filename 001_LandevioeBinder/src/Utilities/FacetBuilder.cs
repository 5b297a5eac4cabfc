using System.Collections.Generic;

namespace Landevio.eBinder.Utilities
{
    /// <summary>
    /// This utility class is used to build a list of name value pairs that is 
    /// used as facets in the binder document filter.
    /// </summary>
    public class FacetBuilder
    {
        /// <summary>
        /// Duplicate names are kept, and pairs stay in the order they were added.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> facets = new List<KeyValuePair<string, string>>();

        public List<KeyValuePair<string, string>> Facets
        {
            get { return facets; }
        }

        public void AddFacet(string facet, string value)
        {
            facets.Add(new KeyValuePair<string, string>(facet, value));
        }

        /// <summary>
        /// Prefixes the name with "tags.", so AddTagsFacet("phase", "2") adds ("tags.phase", "2").
        /// </summary>
        public void AddTagsFacet(string facet, string value)
        {
            facets.Add(new KeyValuePair<string, string>($"tags.{facet}", value));
        }

        /// <summary>
        /// Prefixes the name with "attributes.", so ("site", "A") becomes ("attributes.site", "A").
        /// </summary>
        public void AddAttributesFacet(string facet, string value)
        {
            facets.Add(new KeyValuePair<string, string>($"attributes.{facet}", value));
        }

        public void Clear()
        {
            facets.Clear();
        }
    }
}

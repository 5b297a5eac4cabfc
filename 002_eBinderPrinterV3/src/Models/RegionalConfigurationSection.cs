/*
 * Reads per-region connection settings from the application configuration file. The section holds
 * its region elements directly as its default collection, and each element is keyed by its name
 * attribute. All six attributes must be present. A caller picks a region by passing its name to
 * the collection's indexer.
 */
using System.Configuration;
using System.Linq;

namespace eBinderPrinterV3.Models
{
    public class RegionalConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The empty property name together with IsDefaultCollection lets region elements sit
        /// directly inside the section without a wrapping collection element.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true, IsRequired = true)]
        public RegionalInstanceCollection Instances
        {
            get => (RegionalInstanceCollection)this[""];
            set => this[""] = value;
        }
    }

    public class RegionalInstanceCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new RegionalConfigInstanceElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The name attribute is the key the base collection uses to tell elements apart.
            return ((RegionalConfigInstanceElement)element).Name;
        }

        public new RegionalConfigInstanceElement this[string elementName]
        {
            // Linear search by exact, case-sensitive name; returns null when no region has that
            // name.
            get => this.OfType<RegionalConfigInstanceElement>().FirstOrDefault(item => (item.Name == elementName));
        }
    }

    public class RegionalConfigInstanceElement : ConfigurationElement
    {
        /// <summary>
        /// IsKey marks this attribute as the element's identity within the collection.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }
        [ConfigurationProperty("serverUrl", IsRequired = true)]
        public string ServerUrl
        {
            get { return (string)this["serverUrl"]; }
            set { this["serverUrl"] = value; }
        }
        [ConfigurationProperty("domain", IsRequired = true)]
        public string Domain
        {
            get { return (string)this["domain"]; }
            set { this["domain"] = value; }
        }
        [ConfigurationProperty("clientId", IsRequired = true)]
        public string ClientId
        {
            get { return (string)this["clientId"]; }
            set { this["clientId"] = value; }
        }
        [ConfigurationProperty("redirectUri", IsRequired = true)]
        public string RedirectUri
        {
            get { return (string)this["redirectUri"]; }
            set { this["redirectUri"] = value; }
        }
        [ConfigurationProperty("apiAudience", IsRequired = true)]
        public string ApiAudience
        {
            get { return (string)this["apiAudience"]; }
            set { this["apiAudience"] = value; }
        }
    }
}

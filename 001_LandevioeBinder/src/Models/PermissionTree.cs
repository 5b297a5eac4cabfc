/*
 * Models a permission tree: a root node holding privilege leaves, each with a has flag, a client
 * id and its own child leaves. A custom converter reads every permissions list from a JSON object,
 * keeping each property's value as a leaf and dropping the keys. Nested lists recurse through the
 * same converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Landevio.eBinder.Models
{
    public class PermissionTree : ICloneable
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("fullPath")]
        public string FullPath { get; set; }

        [JsonProperty("permissions")]
        [JsonConverter(typeof(PrivilegeListConverter))]
        public List<PrivilegeLeaf> Permissions { get; set; }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the same Permissions list and leaf objects,
        /// so flag changes on one tree show in the other.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone() as PermissionTree;
        }
    }

    public class PrivilegeLeaf : ICloneable
    {
        public PrivilegeLeaf()
        {
            // ObjectPermission still checks for null because the converter returns null for a JSON
            // null or string.
            Permissions = new List<PrivilegeLeaf>();
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("has")]
        public bool Has { get; set; }

        [JsonProperty("isHidden")]
        public bool IsHidden { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("parents")]
        public List<string> Parents { get; set; }

        [JsonConverter(typeof(PrivilegeListConverter))]
        public List<PrivilegeLeaf> Permissions { get; set; }

        public object Clone()
        {
            return MemberwiseClone() as PrivilegeLeaf;
        }

        public override string ToString()
        {
            // Gives e.g. "edit Y" for a held privilege and "edit N" otherwise.
            return this.ClientId + (this.Has ? " Y" : " N");
        }
    }

    internal class PrivilegeListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<PrivilegeLeaf>);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                // We are going to ignore string tokens.
                return null;
            }

            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var permissions = new List<PrivilegeLeaf>();

            // The service sends an empty array for a privilege with no children, which gives an
            // empty list.
            var jsonObject = JToken.Load(reader);

            // For a JSON object each child is a property, and First() takes its value;
            // {"a":{...},"b":{...}} yields two leaves, and the keys a and b are dropped.
            foreach (JToken item in jsonObject.Children())
            {
                var leaf = serializer.Deserialize<PrivilegeLeaf>(item.Children().First().CreateReader());
                permissions.Add(leaf);
            }

            return permissions;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Copies the serializer's indentation setting onto the writer.
            writer.Formatting = serializer.Formatting;

            var list = (List<PrivilegeLeaf>)value;

            if (list == null || list.Count == 0)
            {
                return;
            }

            writer.WriteStartObject();

            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                serializer.Serialize(writer, item);
            }

            writer.WriteEndObject();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landevio.eBinder.Models
{
    /// <summary>
    /// Reads and writes a PrivilegeLeaf as a single-property JSON object keyed by its ClientId,
    /// whose value holds the fields and a nested "permissions" object of child leaves in the same
    /// shape.
    /// </summary>
    internal class PrivilegeConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The writer takes the serializer's formatting so nested leaves indent the same way as
            // the surrounding document.
            writer.Formatting = serializer.Formatting;
            WritePermissionsObject(writer, (PrivilegeLeaf) value);
        }

        /// <summary>
        /// Writes the property name before the object, so the caller must already be inside an open
        /// JSON object; WriteJson relies on that context.
        /// </summary>
        private void WritePermissionsObject(JsonWriter writer, PrivilegeLeaf value)
        {
            writer.WritePropertyName(value.ClientId);

            writer.WriteStartObject();
            writer.WritePropertyName("name");
            writer.WriteValue(value.Name);
            writer.WritePropertyName("has");
            writer.WriteValue(value.Has);
            writer.WritePropertyName("isHidden");
            writer.WriteValue(value.IsHidden);
            writer.WritePropertyName("clientId");
            writer.WriteValue(value.ClientId);

            // An empty or null parents list writes no "parents" property at all, and reading that
            // back gives a null Parents rather than an empty list.
            if (value.Parents != null && value.Parents.Count > 0)
            {
                writer.WritePropertyName("parents");
                writer.WriteStartArray();
                value.Parents.ForEach(x => writer.WriteValue(x));
                writer.WriteEndArray();
            }

            // A leaf with no children, or with the null Permissions that reading a null or string
            // value leaves, writes no "permissions" property, and reading that back leaves
            // Permissions empty.
            if (value.Permissions != null && value.Permissions.Count() > 0)
            {
                writer.WritePropertyName("permissions");
                writer.WriteStartObject();

                foreach (var permission in value.Permissions)
                {
                    // Each child writes its own ClientId as the key, so two children sharing a
                    // ClientId produce duplicate keys in one object.
                    WritePermissionsObject(writer, permission);
                }
                writer.WriteEndObject();
            }


            writer.WriteEndObject();
        }

        /// <summary>
        /// A null token or an array token yields null instead of a leaf; the service sends an empty
        /// array for a privilege with no children.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var payload = new PrivilegeLeaf();

            // Exit if we are getting an empty reader
            if (reader.TokenType == JsonToken.Null) return null;

            // Exit if we are getting an empty array
            // This means a privilege with no children, in this situation we need to return null
            if (reader.TokenType == JsonToken.StartArray) return null;

            var obj = JObject.Load(reader);

            return ParsePermissionsObject(obj);
        }

        /// <summary>
        /// Takes the value of the first property of the token, so only the first key of a wrapper
        /// object is read and any further keys are dropped.
        /// </summary>
        private PrivilegeLeaf ParsePermissionsObject(JToken permissionToken)
        {
            var payload = new PrivilegeLeaf();
            var permissionNode = permissionToken.Values().First();

            // Missing fields fall back to null for strings and false for flags instead of
            // throwing.
            payload.Name = permissionNode["name"] != null ? (string)permissionNode["name"] : null;
            payload.IsHidden = permissionNode["isHidden"] != null ? (bool)permissionNode["isHidden"] : false;
            payload.Has = permissionNode["has"] != null ? (bool)permissionNode["has"] : false;
            payload.ClientId = permissionNode["clientId"] != null ? (string)permissionNode["clientId"] : null;

            if (permissionNode["parents"] != null)
            {
                // Assumes "parents" is an array; any other token type makes this cast throw.
                var parents = ((JArray)permissionNode["parents"]).Values<string>();

                payload.Parents = new List<string>(parents);
            }

            if (permissionNode["permissions"] != null)
            {
                var permissions = permissionNode["permissions"];

                if (permissions.HasValues)
                {
                    // Each child is a property keyed by the child's ClientId; it is wrapped in an
                    // object of its own, so it is parsed recursively the same way as the root.
                    foreach (var permission in permissions.Children())
                    {
                        payload.Permissions.Add(ParsePermissionsObject(new JObject(permission)));
                    }
                }
            }


            return payload;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof (PrivilegeLeaf);
        }
    }
}

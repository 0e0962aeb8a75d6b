// Stand-in for Windows.Data.Json, the Windows Runtime JSON API, which exists only on Windows.
// It holds only what BradaTra calls; System.Text.Json does the parsing and writing.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Windows.Data.Json
{
    /// <summary>
    /// A JSON value that a JsonObject can hold.
    /// </summary>
    public interface IJsonValue
    {
        /// <summary>
        /// The value as compact JSON text.
        /// </summary>
        string Stringify();
    }

    /// <summary>
    /// A JSON string or number.
    /// </summary>
    public sealed class JsonValue : IJsonValue
    {
        private readonly string json;

        private JsonValue(string json)
        {
            this.json = json;
        }

        /// <summary>
        /// A string value; null counts as the empty string.
        /// </summary>
        public static JsonValue CreateStringValue(string input)
        {
            return new JsonValue(JsonSerializer.Serialize(input ?? string.Empty));
        }

        /// <summary>
        /// A number value.
        /// </summary>
        public static JsonValue CreateNumberValue(double input)
        {
            return new JsonValue(JsonSerializer.Serialize(input));
        }

        /// <summary>
        /// The value as compact JSON text.
        /// </summary>
        public string Stringify()
        {
            return json;
        }
    }

    /// <summary>
    /// A JSON object: named values.
    /// </summary>
    public sealed class JsonObject : IJsonValue
    {
        private readonly System.Text.Json.Nodes.JsonObject node;

        /// <summary>
        /// An empty object.
        /// </summary>
        public JsonObject() : this(new System.Text.Json.Nodes.JsonObject())
        {
        }

        private JsonObject(System.Text.Json.Nodes.JsonObject node)
        {
            this.node = node;
        }

        /// <summary>
        /// Reads a JSON object from text; throws when the text is not one.
        /// </summary>
        public static JsonObject Parse(string input)
        {
            if (JsonNode.Parse(input) is System.Text.Json.Nodes.JsonObject parsed)
            {
                return new JsonObject(parsed);
            }
            throw new FormatException("The text is not a JSON object.");
        }

        /// <summary>
        /// The number under the name; throws when the name is missing or its value is not a number.
        /// </summary>
        public double GetNamedNumber(string name)
        {
            if (node[name] is System.Text.Json.Nodes.JsonValue value && value.GetValueKind() == JsonValueKind.Number)
            {
                return value.GetValue<double>();
            }
            throw new KeyNotFoundException("No number named '" + name + "'.");
        }

        /// <summary>
        /// Sets the value under the name, replacing any that was there.
        /// </summary>
        public void SetNamedValue(string name, IJsonValue value)
        {
            node[name] = JsonNode.Parse(value.Stringify());
        }

        /// <summary>
        /// The object as compact JSON text.
        /// </summary>
        public string Stringify()
        {
            return node.ToJsonString();
        }

        /// <summary>
        /// The object as compact JSON text.
        /// </summary>
        public override string ToString()
        {
            return Stringify();
        }
    }
}

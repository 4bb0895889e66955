// Replacement for Windows.Data.Json: the members that src/ calls, with the JSON text written by
// System.Text.Json.
using System.Text.Json.Nodes;

namespace Windows.Data.Json
{
    public interface IJsonValue
    {
        string Stringify();
    }

    public sealed class JsonValue : IJsonValue
    {
        private readonly JsonNode node;

        private JsonValue(JsonNode node)
        {
            this.node = node;
        }

        public static JsonValue CreateStringValue(string input)
        {
            return new JsonValue(System.Text.Json.Nodes.JsonValue.Create(input));
        }

        public static JsonValue CreateBooleanValue(bool input)
        {
            return new JsonValue(System.Text.Json.Nodes.JsonValue.Create(input));
        }

        public string Stringify()
        {
            return node.ToJsonString();
        }
    }

    public sealed class JsonObject : IJsonValue
    {
        private readonly System.Text.Json.Nodes.JsonObject node = new System.Text.Json.Nodes.JsonObject();

        public void Add(string key, IJsonValue value)
        {
            // The value is copied as JSON text when added, so later Adds to a child object or
            // array do not show in this one; the Windows JsonObject keeps the added value itself.
            node.Add(key, JsonNode.Parse(value.Stringify()));
        }

        public string Stringify()
        {
            return node.ToJsonString();
        }
    }

    public sealed class JsonArray : IJsonValue
    {
        private readonly System.Text.Json.Nodes.JsonArray node = new System.Text.Json.Nodes.JsonArray();

        public void Add(IJsonValue value)
        {
            node.Add(JsonNode.Parse(value.Stringify()));
        }

        public string Stringify()
        {
            return node.ToJsonString();
        }
    }
}

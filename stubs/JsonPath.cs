// Stand-in for the outside JSON library's JsonParser, JsonPathSelection and JsonPathNode (namespace
// System.Text.Json.JsonPath), compiled into GaltaNor. Only the members the agent calls are here; the
// parsing and the path selection are handed to Newtonsoft.Json.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace System.Text.Json
{
    public class JsonParser
    {
        public object Parse(string text)
        {
            return JToken.Parse(text);
        }
    }
}

namespace System.Text.Json.JsonPath
{
    public class JsonPathNode
    {
        public JsonPathNode(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    public class JsonPathSelection : IJsonPathContext
    {
        private readonly JToken root;

        public JsonPathSelection(object root)
        {
            this.root = (JToken)root;
        }

        public JsonPathNode[] SelectNodes(string expression)
        {
            return root.SelectTokens(expression)
                .Select(t => new JsonPathNode(t is JValue ? ((JValue)t).Value : t))
                .ToArray();
        }
    }
}

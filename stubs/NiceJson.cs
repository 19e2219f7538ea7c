// Replacement for NiceJson, which AdMediatorACS reads the config with and no registry serves. It
// holds only the members that the library calls and hands the parsing on to System.Text.Json.Nodes.
using Nodes = System.Text.Json.Nodes;

namespace NiceJson
{
    public class JsonNode
    {
        readonly Nodes.JsonNode _node;

        JsonNode (Nodes.JsonNode node)
        {
            _node = node;
        }

        static JsonNode Wrap (Nodes.JsonNode node)
        {
            return node != null ? new JsonNode (node) : null;
        }

        public static JsonNode ParseJsonString (string json)
        {
            return Wrap (Nodes.JsonNode.Parse (json));
        }

        /// <summary>
        /// The member of an object, or null where there is none.
        /// </summary>
        public JsonNode this [string key]
        {
            get {
                Nodes.JsonObject jobject = _node as Nodes.JsonObject;
                Nodes.JsonNode value;
                if (jobject != null && jobject.TryGetPropertyValue (key, out value))
                        return Wrap (value);
                return null;
            }
        }

        public JsonNode this [int index]
        {
            get {
                return Wrap (_node.AsArray () [index]);
            }
        }

        public int Count
        {
            get {
                return _node.AsArray ().Count;
            }
        }

        /// <summary>
        /// The member of that name where it is an array, else null.
        /// </summary>
        public JsonNode GetArray (string key)
        {
            JsonNode node = this [key];
            return node != null && node._node is Nodes.JsonArray ? node : null;
        }

        public static explicit operator string (JsonNode node)
        {
            return node != null ? node.ToString () : null;
        }

        /// <summary>
        /// A string value gives its text; any other node, its JSON.
        /// </summary>
        public override string ToString ()
        {
            string text;
            if (_node is Nodes.JsonValue && _node.AsValue ().TryGetValue (out text))
                    return text;
            return _node.ToJsonString ();
        }
    } // JsonNode
} // NiceJson

using System.Collections.Generic;
using NiceJson;

namespace ralnoBex.AppConfigurator
{
    /// <summary>
    /// The app config's JSON object, read node by node; each name keeps one node, so what a
    /// service stores in it is what it reads later.
    /// </summary>
    public class AppConfig
    {
        JsonNode _json;
        Dictionary<string, AppConfigNode> _nodes = new Dictionary<string, AppConfigNode> ();

        public AppConfig (JsonNode json)
        {
            _json = json;
        }

        public AppConfigNode GetNode (string name)
        {
            AppConfigNode node;
            if (!_nodes.TryGetValue (name, out node)) {
                node = new AppConfigNode ();
                node.Json = _json != null ? _json [name] : null;
                _nodes.Add (name, node);
            }

            return node;
        }
    } // AppConfig

    public class AppConfigNode
    {
        /// <summary>
        /// Null where the config lacks the node.
        /// </summary>
        public JsonNode Json { get; set; }
    }

    /// <summary>
    /// One file under the config server's Url that belongs to the named service.
    /// </summary>
    public class AppConfigPackage
    {
        public readonly string PackageName;
        public readonly string ServiceName;

        public AppConfigPackage (string packageName, string serviceName)
        {
            PackageName = packageName;
            ServiceName = serviceName;
        }

        public bool IsUpdated { get; internal set; }
    } // AppConfigPackage
} // ralnoBex.AppConfigurator

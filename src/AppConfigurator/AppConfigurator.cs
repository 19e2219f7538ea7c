using System.Collections.Generic;
using UnityEngine;

namespace ralnoBex.AppConfigurator
{
    /// <summary>
    /// Holds the app config and the services plugged into it; a service starts on the current
    /// Config when it is added, and updates its packages from the config server at Url.
    /// </summary>
    public class AppConfigurator : MonoBehaviour
    {
        List<AppConfigService> _services = new List<AppConfigService> ();

        /// <summary>
        /// The config server's base; a package is fetched from Url + "/" + PackageName.
        /// </summary>
        public string Url { get; set; }

        public AppConfig Config { get; set; }

        public void AddService (AppConfigService service)
        {
            _services.Add (service);
            service.InvokeStart (this);
        }

        /// <summary>
        /// Runs the UpdatePackage of the service that the package belongs to as a coroutine.
        /// </summary>
        public void UpdatePackage (AppConfigPackage package)
        {
            for (int i = 0; i < _services.Count; ++i) {
                if (_services [i].ServiceName == package.ServiceName)
                        StartCoroutine (_services [i].InvokeUpdate (this, package));
            }
        }
    } // AppConfigurator
} // ralnoBex.AppConfigurator

using System.Collections;

namespace ralnoBex.AppConfigurator
{
    /// <summary>
    /// A part of the app that is set up from the config and updated with its own packages.
    /// </summary>
    public abstract class AppConfigService
    {
        public abstract string ServiceName { get; }

        protected abstract void StartService (AppConfigurator configurator);
        protected abstract IEnumerator UpdatePackage (AppConfigurator configurator, AppConfigPackage package);

        protected void SetPackageIsUpdated (AppConfigPackage package)
        {
            package.IsUpdated = true;
        }

        internal void InvokeStart (AppConfigurator configurator)
        {
            StartService (configurator);
        }

        internal IEnumerator InvokeUpdate (AppConfigurator configurator, AppConfigPackage package)
        {
            return UpdatePackage (configurator, package);
        }
    } // AppConfigService
} // ralnoBex.AppConfigurator

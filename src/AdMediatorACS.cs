/*
 * Configures the mediator from the "ads" node of the app config: named waterfall entries listing
 * network names, and per-type cycles listing entry names in order. At service start it reads the
 * config already present; on a package update it downloads a replacement, stores it back into the
 * config and rebuilds. Network names resolve through AdMediator.Instance.FindNetwork, so networks
 * must be registered before either path runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NiceJson;
using UnityEngine;

using ralnoBex.AppConfigurator;

namespace ralnoBex.Ads
{
    public class AdMediatorACS : AppConfigService
    {
        public override string ServiceName
        {
            get {
                return "uxAdMediator";
            }
        }

        protected override void StartService (AppConfigurator.AppConfigurator configurator)
        {
            ParseAndSetup (configurator.Config.GetNode ("ads").Json);
        }

        protected override IEnumerator UpdatePackage (AppConfigurator.AppConfigurator configurator, AppConfigPackage package)
        {
            // The package is fetched from the configurator's Url joined with the package name; a
            // download error is logged and leaves the current setup and stored config as they
            // were.
            using (WWW www = new WWW (configurator.Url + "/" + package.PackageName)) {
                yield return www;

                if (www.error != null) {
                    Debug.LogErrorFormat ("An error has occurred while loading config of service '{0}': {1}", ServiceName, www.error);
                    yield break;
                }

                JsonNode json = JsonNode.ParseJsonString (www.text);
                configurator.Config.GetNode ("ads").Json = json;

                ParseAndSetup (json, package);
            } // www
        }

        void ParseAndSetup (JsonNode json, AppConfigPackage package = null)
        {
            if (json == null)
                    return;

            var jentries = json.GetArray ("entries");
            var jcycles = json.GetArray ("cycles");

            // Clearing happens before the arrays are checked, so a config lacking "entries" or
            // "cycles" leaves both cycles empty, and in-flight loads are aborted.
            AdMediator.Instance.Clear ();

            if (jentries == null || jcycles == null)
                    return;

            int count = jentries.Count;
            // Entries are keyed by name; a repeated name makes Dictionary.Add throw, and an
            // unnamed entry is built but no cycle can reference it.
            var entries = new Dictionary<string, AdEntry> (count);
            for (int i = 0; i < count; ++i) {
                JsonNode jentry = jentries [i];
                string entryName = (string)jentry ["name"];
                AdEntry entry = ParseEntry (jentry);

                if (entryName != null) // If the entryName is 'null', then Dictionary will throw an exception.
                        entries.Add (entryName, entry);
            }

            count = jcycles.Count;
            for (int i = 0; i < count; ++i)
                    ParseAndFillEntriesCycle (jcycles [i], entries);

            // Only a downloaded package is marked updated; the start-time setup passes none.
            if (package != null)
                    SetPackageIsUpdated (package);
        }

        AdTypes ParseAdType (string adtype)
        {
            // The config spells rewarded video as "video"; any other unknown string throws
            // InvalidCastException out of the parse.
            if (adtype == "interstitial")
                    return AdTypes.Interstitial;
            else if (adtype == "video")
                    return AdTypes.RewardedVideo;
            else if (adtype == "banner")
                    return AdTypes.Banner;
            else
                    throw new InvalidCastException (string.Format ("Invalid conversion from string '{0}' to AdTypes", adtype));
        }

        AdEntry ParseEntry (JsonNode jentry)
        {
            string type = (string)jentry ["type"];
            AdTypes adtype = ParseAdType ((string)jentry ["adtype"]);

            JsonNode jnetworks = jentry ["networks"];
            int count = jnetworks.Count;
            List<AdNetwork> networks = new List<AdNetwork> (count);

            for (int i = 0; i < count; ++i) {
                string networkName = (string)jnetworks [i];
                // Unknown network names are skipped with a warning, so an entry may end up with
                // fewer networks or none, and then loads as EmptyRequest.
                AdNetwork network = AdMediator.Instance.FindNetwork (networkName);
                if (network != null)
                        networks.Add (network);
                else
                        Debug.LogWarningFormat ("A network with name '{0}' is not found", networkName);
            }

            // Only "waterfall" builds an entry; other types log a warning and yield null.
            if (type == "waterfall")
                    return new AdEntry (adtype, networks.ToArray ());
            else
                    Debug.LogWarningFormat ("There is no AdEntry associated with type '{0}'", type);

            return null;
        }

        void ParseAndFillEntriesCycle (JsonNode jcycle, Dictionary<string, AdEntry> entries)
        {
            AdTypes adtype = ParseAdType ((string)jcycle ["adtype"]);
            // A banner cycle has no AdEntriesCycle in the mediator and is skipped with a warning.
            AdEntriesCycle cycle = AdMediator.Instance.GetEntriesCycle (adtype);
            if (cycle == null) {
                Debug.LogWarningFormat ("There is no AdEntriesCycle associated with AdType '{0}'", adtype.ToString ());
                return;
            }

            JsonNode jentries = jcycle ["entries"];
            int count = jentries.Count;
            for (int i = 0; i < count; ++i) {
                AdEntry entry;
                // Entries are appended in config order, which is the order the cycle rotates
                // through them.
                if (entries.TryGetValue ((string)jentries [i], out entry))
                        cycle.Add (entry);
                else
                        Debug.LogWarningFormat ("AdEntry with name '{0}' is not found in config", jentries [i]);
            }
        }
    } // AdMediatorACS
} // ralnoBex.Ads

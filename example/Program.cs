// The start: plays the engine's and the game's part around the library, through its real classes.
// Usage: Example [config.json [package]]; the package is a file beside the config, updated first.
using System;
using System.IO;
using NiceJson;
using ralnoBex.Ads;
using ralnoBex.AppConfigurator;
using UnityEngine;

static class Program
{
    static void AddNetwork (string name, AdTypes types, bool fill)
    {
        StandInAdNetwork network = new GameObject (name).AddComponent<StandInAdNetwork> ();
        network.Name = name;
        network.Types = types;
        network.Fill = fill;
        network.Init ();
        AdMediator.Instance.AddNetwork (network);
    }

    static void Main (string[] args)
    {
        // With no argument the config is config.json beside the executable; the full path gives a
        // folder that can be turned into a file URL below.
        string configPath = Path.GetFullPath (args.Length > 0 ? args [0] : Path.Combine (AppContext.BaseDirectory, "config.json"));
        AppConfig config = new AppConfig (JsonNode.ParseJsonString (File.ReadAllText (configPath)));

        // One network fills both ad types, one never fills and one serves interstitials only.
        AddNetwork ("FullNetwork", AdTypes.Interstitial | AdTypes.RewardedVideo, true);
        AddNetwork ("NoFillNetwork", AdTypes.Interstitial | AdTypes.RewardedVideo, false);
        AddNetwork ("InterstitialNetwork", AdTypes.Interstitial, true);

        // Config is set before AddService, since AddService starts the service on the current
        // Config at once.
        AppConfigurator configurator = new GameObject ("AppConfigurator").AddComponent<AppConfigurator> ();
        configurator.Config = config;
        configurator.Url = new Uri (Path.GetDirectoryName (configPath)).AbsoluteUri;
        AdMediatorACS service = new AdMediatorACS ();
        configurator.AddService (service);

        if (args.Length > 1) {
            AppConfigPackage package = new AppConfigPackage (args [1], service.ServiceName);
            // The service's update runs to its first yield here; one more frame steps it before
            // IsUpdated is read.
            configurator.UpdatePackage (package);
            Engine.PlayFrame (0.1f);
            Console.WriteLine ("Package '{0}' updated: {1}", package.PackageName, package.IsUpdated);
        }

        int results = 0;
        AdEventHandler report = (object sender, AdEventArgs e) => {
            Console.WriteLine (e);
            results++;
        };
        AdMediator.Instance.ShowAd (AdTypes.Interstitial, report);
        AdMediator.Instance.ShowAd (AdTypes.Interstitial, report);
        AdMediator.Instance.ShowAd (AdTypes.RewardedVideo, report);

        // Plays 0.1 s frames until the handler has run three times, giving up after 1000 frames,
        // which is 100 s of game time.
        for (int frame = 0; results < 3 && frame < 1000; ++frame)
                Engine.PlayFrame (0.1f);
    }
} // Program

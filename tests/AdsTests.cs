using System;
using System.Collections.Generic;
using System.IO;
using NiceJson;
using ralnoBex.Ads;
using ralnoBex.AppConfigurator;
using UnityEngine;
using Xunit;

// The tests share AdMediator.Instance and the stand-in engine's live objects.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class AdsTests
{
    const AdTypes Interstitial = AdTypes.Interstitial;
    const AdTypes Video = AdTypes.RewardedVideo;

    readonly AdMediator _mediator = AdMediator.Instance;
    /// <summary>
    /// The mediator's interstitial cycle, which several tests fill and check directly.
    /// </summary>
    readonly AdEntriesCycle _interstitials;

    /// <summary>
    /// Add has the handler's shape, so calls.Add can be passed as the handler; Last is the newest
    /// call's result code and throws while the list is empty.
    /// </summary>
    class Calls : List<(object Sender, AdEventArgs Args)>
    {
        public void Add (object sender, AdEventArgs args) { Add ((sender, args)); }
        public AdResultCodes Last { get { return this [Count - 1].Args.ResultCode; } }
    }

    public AdsTests ()
    {
        _interstitials = _mediator.GetEntriesCycle (Interstitial);
        // Undoes a delay that an earlier test set; CycleAutoloadsOnSchedule expects the schedule
        // that goes with null.
        _interstitials.AutoloadingDelayCalculator = null;
        _mediator.Clear ();
        foreach (AdNetwork network in _mediator.GetNetworks ())
                _mediator.RemoveNetwork (network);
    }

    static StandInAdNetwork Network (string name, bool fill = true, AdTypes types = Interstitial | Video)
    {
        StandInAdNetwork network = new GameObject (name).AddComponent<StandInAdNetwork> ();
        network.Name = name;
        network.Fill = fill;
        network.Types = types;
        network.Init ();
        return network;
    }

    /// <summary>
    /// Converts seconds to 0.1 s frames, rounded: 20.5 gives 205 frames and 0.2 gives 2.
    /// </summary>
    static void Frames (double seconds)
    {
        for (int i = 0; i < Math.Round (seconds * 10); ++i)
                Engine.PlayFrame (0.1f);
    }

    [Fact]
    public void NetworksAreRegisteredAndFound ()
    {
        StandInAdNetwork both = Network ("Alpha"), interstitials = Network ("Beta", types: Interstitial);
        _mediator.AddNetwork (both);
        _mediator.AddNetwork (interstitials);
        // The null is expected to be skipped, since the count below is 2.
        _mediator.AddNetwork (null);

        // Lookup ignores case: "BETA" finds "Beta".
        Assert.Same (interstitials, _mediator.FindNetwork ("BETA"));
        Assert.Null (_mediator.FindNetwork ("Gamma"));
        // Only Alpha serves video, so only Alpha is returned.
        Assert.Equal (new AdNetwork[] { both }, _mediator.GetNetworks (Video));
        Assert.Equal (2, _mediator.GetNetworks ().Length);
        Assert.Throws<ArgumentException> (() => _mediator.AddNetwork (both));
    }

    [Fact]
    public void NetworkLoadsThenShows ()
    {
        StandInAdNetwork network = Network ("Alpha");
        Calls calls = new Calls ();

        network.LoadAd (Interstitial, calls.Add);
        Frames (0.5);
        Assert.Equal ((network, AdResultCodes.Ok), (calls [0].Sender, calls.Last));
        Assert.Equal (AdStates.Loaded, network.GetAdState (Interstitial));

        // After the show the state is Empty again: a shown ad is used up.
        network.ShowAd (Interstitial, calls.Add);
        Frames (0.1);
        Assert.Equal (AdResultCodes.Ok, calls.Last);
        Assert.Equal (AdStates.Empty, network.GetAdState (Interstitial));

        // A show asked before any load loads first.
        network.ShowAd (Video, calls.Add);
        Frames (0.5);
        // Three calls in all, so the load run before the video show does not report to the
        // handler; only the show does.
        Assert.Equal ((3, AdResultCodes.Ok), (calls.Count, calls.Last));
        Assert.Equal (AdStates.Empty, network.GetAdState (Video));
    }

    [Fact]
    public void NetworkRefusesWithoutFillInitOrType ()
    {
        Calls calls = new Calls ();
        StandInAdNetwork network = Network ("Alpha", fill: false, types: Interstitial);
        network.LoadAd (Interstitial, calls.Add);
        Frames (0.5);
        Assert.Equal (AdResultCodes.NoFill, calls.Last);
        Assert.Equal (AdStates.Failed, network.GetAdState (Interstitial));

        // The network serves only interstitials, so it answers NotSupported at once, with no
        // frames played.
        network.LoadAd (Video, calls.Add);
        Assert.Equal (AdResultCodes.NotSupported, calls.Last);

        // Init is never called here, so the load is refused as InvalidState.
        StandInAdNetwork notInited = new GameObject ().AddComponent<StandInAdNetwork> ();
        notInited.LoadAd (Interstitial, calls.Add);
        Assert.Equal (AdResultCodes.InvalidState, calls.Last);
    }

    [Fact]
    public void TimedOutLoadFailsAndLoadsAgain ()
    {
        StandInAdNetwork network = Network ("Alpha");
        // A 25 s load outlasts the 20 s loading timeout, so by 20.5 s the network itself reports
        // Timeout.
        network.LoadTime = 25;
        Calls calls = new Calls ();

        network.LoadAd (Interstitial, calls.Add);
        Frames (20.5);
        Assert.Equal ((network, AdResultCodes.Timeout), (calls [0].Sender, calls.Last));
        Assert.Equal (AdStates.Failed, network.GetAdState (Interstitial));

        network.LoadTime = 0.3f;
        // This load replaces the pending one's countdown with 0.3 s; two calls means the first
        // load's late result never reaches the handler.
        network.LoadAd (Interstitial, calls.Add);
        Frames (0.5);
        Assert.Equal ((2, AdResultCodes.Ok), (calls.Count, calls.Last));
    }

    /// <summary>
    /// Runs with MaxPreloads 1 and 2; the expected results are the same for both.
    /// </summary>
    [Theory]
    [InlineData (1)]
    [InlineData (2)]
    public void WaterfallFallsThroughItsNetworks (int maxPreloads)
    {
        StandInAdNetwork noFill = Network ("NoFill", fill: false), fill = Network ("Fill");
        AdEntry entry = new AdEntry (Interstitial, noFill, fill) { MaxPreloads = maxPreloads };
        Calls calls = new Calls ();
        entry.LoadAd (calls.Add);
        Frames (1);
        Assert.Equal ((entry, AdResultCodes.Ok), (calls [0].Sender, calls.Last));
        // NoFill fails, so the waterfall moves on and ends on Fill.
        Assert.Same (fill, entry.CurrentNetwork);

        entry = new AdEntry (Interstitial, Network ("NoFill1", fill: false), Network ("NoFill2", fill: false)) { MaxPreloads = maxPreloads };
        entry.LoadAd (calls.Add);
        Frames (1);
        // calls[1] is the second entry's result, so the first entry reported only once.
        Assert.Equal ((entry, AdResultCodes.AllNetworksFailed), (calls [1].Sender, calls.Last));

        // An entry with no networks answers EmptyRequest at once.
        new AdEntry (Interstitial).LoadAd (calls.Add);
        Assert.Equal (AdResultCodes.EmptyRequest, calls.Last);
    }

    [Fact]
    public void CycleHandsOnAdvancesAndAborts ()
    {
        AdEntry failing = new AdEntry (Interstitial, Network ("NoFill", fill: false));
        AdEntry filling = new AdEntry (Interstitial, Network ("Fill"));
        _interstitials.Add (failing);
        _interstitials.Add (filling);
        Calls calls = new Calls ();

        _interstitials.LoadAd (calls.Add);
        Frames (1);
        // The first entry fails, so the cycle's load lands on the second.
        Assert.Equal ((AdResultCodes.Ok, filling), (calls.Last, _interstitials.Current));

        _interstitials.ShowAd (calls.Add);
        Frames (0.1);
        // After a show the cycle advances, and with two entries it wraps back to the first.
        Assert.Equal ((AdResultCodes.Ok, failing), (calls.Last, _interstitials.Current));

        _interstitials.LoadAd (calls.Add);
        _interstitials.Clear ();
        // Clearing while a load is pending reports Aborted, sent by the cycle.
        Assert.Equal ((_interstitials, AdResultCodes.Aborted), (calls [2].Sender, calls.Last));

        _interstitials.LoadAd (calls.Add);
        Assert.Equal (AdResultCodes.EmptyRequest, calls.Last);
    }

    [Fact]
    public void CycleAutoloadsOnSchedule ()
    {
        StandInAdNetwork network = Network ("Alpha", fill: false);
        _interstitials.Add (new AdEntry (Interstitial, network));

        Frames (3.5);
        // With the default delay, no autoload has finished by 3.5 s, but a failed attempt shows by
        // 5 s.
        Assert.Equal (AdStates.Empty, _interstitials.GetAdState ());
        Frames (1.5);
        Assert.Equal (AdStates.Failed, _interstitials.GetAdState ());

        // After a failed attempt the next waits 20 s.
        network.Fill = true;
        Frames (18);
        Assert.Equal (AdStates.Failed, _interstitials.GetAdState ());
        Frames (2);
        Assert.Equal (AdStates.Loaded, _interstitials.GetAdState ());

        // A one-second delay makes a fresh filling entry load within 1.5 s.
        _interstitials.AutoloadingDelayCalculator = attempt => 1;
        _interstitials.Clear ();
        _interstitials.Add (new AdEntry (Interstitial, Network ("Beta")));
        Frames (1.5);
        Assert.Equal (AdStates.Loaded, _interstitials.GetAdState ());
    }

    [Fact]
    public void MediatorLoadsAndShowsByType ()
    {
        StandInAdNetwork network = Network ("Alpha");
        _interstitials.Add (new AdEntry (Interstitial, network));
        _mediator.GetEntriesCycle (Video).Add (new AdEntry (Video, network));
        Calls calls = new Calls ();

        _mediator.LoadAd (Interstitial, calls.Add);
        Frames (0.5);
        Assert.Equal (AdResultCodes.Ok, calls.Last);
        _mediator.ShowAd (Interstitial, calls.Add);
        _mediator.ShowAd (Video, calls.Add);
        Frames (1);
        // One load and two shows give three Ok results, in order.
        Assert.Equal (new[] { AdResultCodes.Ok, AdResultCodes.Ok, AdResultCodes.Ok }, calls.ConvertAll (call => call.Args.ResultCode));

        // Banner is answered NotSupported at once, for both load and show.
        _mediator.LoadAd (AdTypes.Banner, calls.Add);
        Assert.Equal (AdResultCodes.NotSupported, calls.Last);
        _mediator.ShowAd (AdTypes.Banner, calls.Add);
        Assert.Equal (AdResultCodes.NotSupported, calls.Last);
    }

    [Fact]
    public void QueueShowsOneAtATime ()
    {
        AdEntry first = new AdEntry (Interstitial, Network ("Alpha"));
        AdEntry second = new AdEntry (Interstitial, Network ("Beta"));
        AdStates? secondWhenFirstEnded = null;
        Calls calls = new Calls ();

        _mediator.ShowAd (first, (sender, args) => secondWhenFirstEnded = second.GetAdState ());
        _mediator.ShowAd (second, calls.Add);
        Frames (1);
        // The second entry is still Empty when the first show ends, so it does not load while the
        // first is showing.
        Assert.Equal (AdStates.Empty, secondWhenFirstEnded);
        Assert.Equal (AdResultCodes.Ok, calls.Last);

        // MaxDepth counts the one being shown.
        AdQueue queue = new AdQueue { MaxDepth = 1 };
        queue.Show (new AdEntry (Interstitial, Network ("Gamma")), null);
        queue.Show (first, calls.Add);
        // Gamma is showing and MaxDepth is 1, so first overflows at once.
        Assert.Equal (AdResultCodes.Overflow, calls.Last);
    }

    /// <summary>
    /// Entry "main" names Alpha and the unregistered Ghost; "video" names "alpha" in lower case;
    /// the one interstitial cycle lists the entries passed in.
    /// </summary>
    static JsonNode Ads (string cycleEntries)
    {
        return JsonNode.ParseJsonString ("{\"entries\": [{\"name\": \"main\", \"type\": \"waterfall\", \"adtype\": \"interstitial\", \"networks\": [\"Alpha\", \"Ghost\"]},"
                + "{\"name\": \"video\", \"type\": \"waterfall\", \"adtype\": \"video\", \"networks\": [\"alpha\"]}],"
                + "\"cycles\": [{\"adtype\": \"interstitial\", \"entries\": [" + cycleEntries + "]}]}");
    }

    static string StandardError (Action action)
    {
        TextWriter error = Console.Error;
        StringWriter writer = new StringWriter ();
        Console.SetError (writer);
        try {
            action ();
        } finally {
            Console.SetError (error);
        }
        return writer.ToString ();
    }

    /// <summary>
    /// Registers Alpha and sets an "ads" config whose cycle holds "main" once; the service is added
    /// by each test.
    /// </summary>
    AppConfigurator Configurator (string url)
    {
        StandInAdNetwork network = Network ("Alpha");
        _mediator.AddNetwork (network);
        AppConfigurator configurator = new GameObject ().AddComponent<AppConfigurator> ();
        configurator.Url = url;
        configurator.Config = new AppConfig (JsonNode.ParseJsonString ("{\"ads\": " + Ads ("\"main\"") + "}"));
        return configurator;
    }

    [Fact]
    public void ConfigServiceFillsCyclesOnStart ()
    {
        AppConfigurator configurator = Configurator (null);
        string error = StandardError (() => configurator.AddService (new AdMediatorACS ()));

        // Ghost is not registered, so the service logs it and keeps Alpha.
        Assert.Contains ("'Ghost' is not found", error);
        Assert.Equal (1, _interstitials.Count);
        Assert.Same (_mediator.FindNetwork ("Alpha"), _interstitials.Current.CurrentNetwork);
    }

    [Fact]
    public void ConfigServiceUpdatesItsPackage ()
    {
        DirectoryInfo folder = Directory.CreateTempSubdirectory ();
        File.WriteAllText (Path.Combine (folder.FullName, "ads.json"), Ads ("\"main\", \"main\"").ToString ());
        AppConfigurator configurator = Configurator (new Uri (folder.FullName).AbsoluteUri);
        AdMediatorACS service = new AdMediatorACS ();
        configurator.AddService (service);

        AppConfigPackage missing = new AppConfigPackage ("missing.json", service.ServiceName);
        string error = StandardError (() => {
            configurator.UpdatePackage (missing);
            // Two frames: the update yields its fetch, then goes on at the next frame.
            Frames (0.2);
        });
        Assert.Contains ("An error has occurred while loading config of service 'uxAdMediator'", error);
        // A failed fetch leaves the package not updated and the cycle unchanged.
        Assert.Equal ((false, 1), (missing.IsUpdated, _interstitials.Count));

        AppConfigPackage package = new AppConfigPackage ("ads.json", service.ServiceName);
        configurator.UpdatePackage (package);
        Frames (0.2);
        // The package lists "main" twice, so the cycle now has two entries.
        Assert.Equal ((true, 2), (package.IsUpdated, _interstitials.Count));
        // GetNode returns the stored node, so the config now shows the package's cycles.
        Assert.Equal (2, configurator.Config.GetNode ("ads").Json.GetArray ("cycles") [0] ["entries"].Count);
        folder.Delete (true);
    }
}

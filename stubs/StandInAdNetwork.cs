// Stand-in for an ad provider's SDK: ad services are not rebuilt here. One AdNetwork that loads
// after LoadTime seconds of frames, filling or not, and ends each show Ok on its next frame. It
// derives from AdNetwork, so it builds with the example and the tests.
using System;
using System.Collections.Generic;
using ralnoBex.Ads;
using UnityEngine;

public class StandInAdNetwork : AdNetwork
{
    public string Name = "StandIn";
    public AdTypes Types = AdTypes.Interstitial | AdTypes.RewardedVideo;
    public bool Fill = true;
    // Over 20 seconds lets the mediation's loading timeout fire first.
    public float LoadTime = 0.3f;

    Dictionary<AdTypes, float> _loads = new Dictionary<AdTypes, float> ();
    List<AdTypes> _shows = new List<AdTypes> ();

    public override string AdNetworkName
    {
        get {
            return Name;
        }
    }

    public void Init ()
    {
        IsInited = true;
    }

    protected override AdContext[] CreateAdContexts ()
    {
        List<AdContext> contexts = new List<AdContext> ();
        foreach (AdTypes type in new[] { AdTypes.Interstitial, AdTypes.RewardedVideo, AdTypes.Banner }) {
            if ((Types & type) != 0)
                    contexts.Add (new AdContext (type));
        }
        return contexts.ToArray ();
    }

    protected override void LoadAdFromNetwork (AdTypes type)
    {
        Console.WriteLine ("{0}: loading {1}", Name, type);
        _loads [type] = LoadTime;
    }

    protected override void ShowAdFromNetwork (AdTypes type)
    {
        Console.WriteLine ("{0}: showing {1}", Name, type);
        _shows.Add (type);
    }

    protected override void Update ()
    {
        base.Update ();

        AdTypes[] shows = _shows.ToArray ();
        _shows.Clear ();
        foreach (AdTypes type in shows)
                SetShowingResult (new AdEventArgs (type, AdResultCodes.Ok));

        foreach (AdTypes type in new List<AdTypes> (_loads.Keys)) {
            _loads [type] -= Time.deltaTime;
            if (_loads [type] <= 0) {
                _loads.Remove (type);
                SetLoadingResult (new AdEventArgs (type, Fill ? AdResultCodes.Ok : AdResultCodes.NoFill));
            }
        }
    }
} // StandInAdNetwork

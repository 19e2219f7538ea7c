/*
 * States an ad entry reports through GetAdState; Empty is the default value.
 */
namespace ralnoBex.Ads
{
    public enum AdStates
    {
        Empty,
        Loading,
        Loaded,
        Showing,
        Failed,
        NotSupported
    };
}

/*
 * Carries the outcome of an ad operation: the ad type, a result code and an optional message.
 */
using System;

namespace ralnoBex.Ads
{
    public class AdEventArgs : EventArgs
    {
        public readonly AdTypes AdType;
        public readonly AdResultCodes ResultCode;
        public readonly string ResultMessage;

        public AdEventArgs(AdTypes type, AdResultCodes result, string message = null) { AdType = type; ResultCode = result; ResultMessage = message; }

        /// <summary>
        /// Only Ok counts as success; None and every other code give false.
        /// </summary>
        public bool IsSucceeded { get { return ResultCode == AdResultCodes.Ok; } }

        /// <summary>
        /// A null message is formatted as empty text.
        /// </summary>
        public override string ToString() { return string.Format("AdEventArgs: AdType = {0}, AdResultCode = {1}, Message = {2}", AdType.ToString(), ResultCode.ToString(), ResultMessage); }
    }
}

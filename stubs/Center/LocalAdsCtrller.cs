// Stand-in for the ad network (an outside service, not rebuilt): each request and each play is
// answered as done on a later frame, through the callbacks the base class stores. A banner stays
// up until StopBannerAd, which the base class answers.
using System;

namespace CenterNS
{
    public class LocalAdsCtrller : AdsCtrller
    {
        public override void Update()
        {
            Answer(ref _BannerAdRequestCallback);
            Answer(ref _InterstitialAdRequestCallback);
            Answer(ref _InterstitialAdPlayCallback);
            Answer(ref _VideoAdRequestCallback);
            Answer(ref _VideoAdPlayCallback);
        }

        private static void Answer(ref Action<int> callback)
        {
            if (callback != null)
            {
                Action<int> answered = callback;
                callback = null;
                answered(0);
            }
        }
    }
}

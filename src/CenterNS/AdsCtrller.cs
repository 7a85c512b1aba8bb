/*
 * Defines a base ad controller in which each request or play call only stores the caller's
 * callback in a protected field, one field per ad kind and phase, for derived classes to invoke
 * later. The readiness properties have private setters that nothing here assigns, so in this class
 * they read false unless a derived class overrides them. StopBannerAd is the only method here that
 * invokes a stored callback: it passes 0 to the banner play callback and then clears it. Init,
 * UnInit and Update are empty hooks that Controller calls.
 */
using System;
using UnityEngine;

namespace CenterNS
{
    public class AdsCtrller
    {
        public enum BannerAdPosition
        {
            Top,
            Bottom,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            Center
        }

        /// <summary>
        /// Position, width and height are ignored here; a later request replaces the stored
        /// callback.
        /// </summary>
        public virtual void RequestBannerAd(BannerAdPosition pos, int width, int height, Action<int> callback)
        {
            _BannerAdRequestCallback = callback;
        }

        public virtual bool IsBannerAdReady { get; private set; }

        public virtual void PlayBannerAd(Action<int> callback)
        {
            _BannerAdPlayCallback = callback;
        }

        public virtual void StopBannerAd()
        {
            if (_BannerAdPlayCallback != null)
            {
                _BannerAdPlayCallback(0);
                // Clearing after the call means a second StopBannerAd does nothing until
                // PlayBannerAd stores a new callback.
                _BannerAdPlayCallback = null;
            }
        }

        public virtual void RequestInterstitialAd(Action<int> callback)
        {
            _InterstitialAdRequestCallback = callback;
        }

        public virtual bool IsInterstitialAdReady { get; private set; }

        public virtual void PlayInterstitialAd(Action<int> callback)
        {
            _InterstitialAdPlayCallback = callback;
        }

        public virtual void RequestVideoAd(Action<int> callback)
        {
            _VideoAdRequestCallback = callback;
        }

        public virtual bool IsVideoAdReady { get; private set; }

        public virtual void PlayVideoAd(Action<int> callback)
        {
            _VideoAdPlayCallback = callback;
        }

        public virtual void Init()
        {
        }
        public virtual void UnInit()
        {
        }
        public virtual void Update()
        {
        }

        protected Action<int> _BannerAdRequestCallback;
        protected Action<int> _BannerAdPlayCallback;
        protected Action<int> _InterstitialAdRequestCallback;
        protected Action<int> _InterstitialAdPlayCallback;
        protected Action<int> _VideoAdRequestCallback;
        protected Action<int> _VideoAdPlayCallback;
    }
}

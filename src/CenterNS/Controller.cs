/*
 * Ties the purchase and ad controllers into one object and keeps one pending result callback per
 * operation code. SetController must run before Init or UnInit, because both call Ads without a
 * null check, while Update skips a null Ads. SendRequest registers a callback, and OnRequest
 * delivers a result to it once and then drops it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CenterNS
{
    public class Controller
    {
        public PurchaseCtrller Purchase;
        public AdsCtrller Ads;
        private bool _adsInited;

        public void SetController(PurchaseCtrller purchase, AdsCtrller ads)
        {
            Purchase = purchase;
            Ads = ads;
        }
        public void Init()
        {
            Ads.Init();
        }
        public void UnInit()
        {
            Ads.UnInit();
        }
        public void Update()
        {
            if (Ads != null)
            {
                Ads.Update();
            }
        }

        /// <summary>
        /// Register the callback of a request
        /// </summary>
        public void SendRequest<T>(int opCode, T instance, Action<int> onRequest)
        {
            if (onRequest != null)
            {
                // A later request with the same opCode replaces the earlier callback; a null
                // callback leaves any existing one in place.
                _onRequests[opCode] = onRequest;
            }
        }

        /// <summary>
        /// Called when request returned
        /// </summary>
        public void OnRequest(int opCode, int result)
        {
            if (_onRequests.ContainsKey(opCode))
            {
                _onRequests[opCode](result);
                // An opCode with no registered callback is ignored, and a delivered one is
                // removed, so a second OnRequest for it does nothing.
                _onRequests.Remove(opCode);
            }
        }

        public ShopCtrller Shop = new ShopCtrller();
        private Dictionary<int, Action<int>> _onRequests = new Dictionary<int, Action<int>>();
    }
}

/*
 * Keeps banner, interstitial and video ads loaded by asking Center.Controller.Ads for a new ad and
 * retrying after a cooldown. A Start...Task call sets that kind's flag and requests at once. A
 * request callback with a nonzero result arms a countdown of CheckAdRequestCD seconds, which
 * Update counts down before it requests again; a caller must call Update every frame, since
 * nothing else drives it. While a task is on, playing an ad or stopping the banner also arms the
 * countdown, so the next ad gets fetched. Stop...Task clears both flags, so later callbacks
 * neither notify listeners nor arm a retry.
 */
using UnityEngine;

public class AdsManager  {
    /// <summary>
    /// Created on first use by Instance. The class is not a MonoBehaviour, so Unity never calls its
    /// Update.
    /// </summary>
    private static AdsManager _instance = null;
    private const string LOGTAG = "{*}CSharp.AdMob";

    public static AdsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AdsManager();
            }
            return _instance;
        }
    }

    public void Init()
    {
        Center.Controller.Ads.Init();
    }

    #region Member

    /// <summary>
    /// Each listener gets the int result from the matching Center.Controller.Ads callback. The
    /// request logic treats 0 as success and any other value as a failure to retry.
    /// </summary>
    public System.Action<int> RequestBannerAdCallback;
    public System.Action<int> PlayBannerAdCallback;


    public System.Action<int> RequestInterstitialAdCallback;
    public System.Action<int> PlayInterstitialAdCallback;

    public System.Action<int> RequestVideoAdCallback;
    public System.Action<int> PlayVideoAdCallback;

    /// <summary>
    /// StartTask says whether the banner loop is wanted at all, Continue says whether a retry
    /// countdown is running, and CDDeltaTime holds the seconds left in it; the interstitial and
    /// video fields below follow the same pattern.
    /// </summary>
    bool _requestBannerAdStartTask = false;
    bool _requestBannerAdContinue = false;
    float _requestBannerAdCDDeltaTime = 0;
    /// <summary>
    /// One cooldown in seconds shared by all three kinds. It is read when a countdown is armed, so
    /// a change affects only countdowns armed later.
    /// </summary>
    public float CheckAdRequestCD = 3f;


    bool _requestInterstitialAdStartTask = false;
    bool _requestInterstitialAdContinue = false;
    float _requestInterstitialAdCDDeltaTime = 0;


    bool _requestVideoAdStartTask = false;
    bool _requestVideoAdContinue = false;
    float _requestVideoAdCDDeltaTime = 0;



    #endregion

    #region Update

   /// <summary>
   /// A kind ticks only while its Continue flag is set, and its request method clears that flag
   /// first, so each countdown leads to exactly one request. Example: with CheckAdRequestCD at 3
   /// and 60 frames per second, about 180 frames pass before the retry.
   /// </summary>
   public void Update()
    {
        if (_requestBannerAdContinue)
        {
            _requestBannerAdCDDeltaTime -= Time.deltaTime;
            if (_requestBannerAdCDDeltaTime <= 0)
            {
                _requestBannerAd();
            }

        }

        if (_requestInterstitialAdContinue)
        {
            _requestInterstitialAdCDDeltaTime -= Time.deltaTime;
            if (_requestInterstitialAdCDDeltaTime <= 0)
            {
                _requestInterstitialAd();
            }
        }

        if (_requestVideoAdContinue)
        {
            _requestVideoAdCDDeltaTime -= Time.deltaTime;
            if (_requestVideoAdCDDeltaTime <= 0)
            {
                _requestVideoAd();
            }

        }


    }

    #endregion
    #region Banner
    /// <summary>
    /// Requests right away instead of waiting a cooldown; the result callback decides whether a
    /// retry follows.
    /// </summary>
    public void StartRequestBannerAdTask()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:StartRequestBannerAdTask]");
        _requestBannerAdStartTask = true;
        _requestBannerAd();

    }

    public void StopRequestBannerAdTask()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:StopRequestBannerAdTask]");
        // Clearing Continue also cancels a countdown already running, so no further request fires.
        _requestBannerAdStartTask = false;
        _requestBannerAdContinue = false;

    }

    public void PlayBannerAd()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:PlayBannerAd]");
        // Any play result re-arms the countdown, since a shown ad is used up and the next one must
        // be fetched.
        Center.Controller.Ads.PlayBannerAd((result) => {
            if (_requestBannerAdStartTask)
            {

                _requestBannerAdContinue = true;
                _requestBannerAdCDDeltaTime = CheckAdRequestCD;
            }
            if (PlayBannerAdCallback != null)
            {
                PlayBannerAdCallback(result);
            }

        });
    }

    public void StopBannerAd()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:StopBannerAd]");
        // After the banner is hidden, a new one is loaded once the cooldown runs out, but only
        // while the task is on.
        Center.Controller.Ads.StopBannerAd();
        if (_requestBannerAdStartTask)
        {

            _requestBannerAdContinue = true;
            _requestBannerAdCDDeltaTime = CheckAdRequestCD;
        }
    
    }

    void _requestBannerAd()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:_requestBannerAd]");
        // Cleared before the call so Update stops ticking until the callback decides whether to
        // retry.
        _requestBannerAdContinue = false;

        // The banner is always asked for at the top, at 320 by 100.
        Center.Controller.Ads.RequestBannerAd(CenterNS.AdsCtrller.BannerAdPosition.Top, 320, 100, (result) => {
            Debug.Log(LOGTAG + "\t [AdsManager:_requestBannerAd]  RequestBannerAd Callback " + result);
            // A result that arrives after StopRequestBannerAdTask is dropped: listeners are not
            // told and no retry is armed.
            if(_requestBannerAdStartTask)
            {
                if (RequestBannerAdCallback != null)
                {
                    RequestBannerAdCallback(result);
                }

                // Success (0) ends the loop until the ad is played or stopped; any other code
                // retries after CheckAdRequestCD.
                if (result != 0)
                {
                    _requestBannerAdContinue = true;
                    _requestBannerAdCDDeltaTime = CheckAdRequestCD;
                }

            }

        });
    }

    #endregion  
    #region Interstitial

    /// <summary>
    /// Same start, retry and play cycle as the banner. Interstitials have no stop method, so only a
    /// play re-arms them after a success.
    /// </summary>
    public void StartRequestInterstitialAdTask()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:StartRequestInterstitialAdTask]");
        _requestInterstitialAdStartTask = true;
        _requestInterstitialAd();

    }

    public void StopRequestInterstitialAdTask()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:StopRequestInterstitialAdTask]");
        _requestInterstitialAdStartTask = false;
        _requestInterstitialAdContinue = false;

    }


    public void PlayInterstitialAd()
    {

        Debug.Log(LOGTAG + "\t [AdsManager:PlayInterstitialAd]");
        Center.Controller.Ads.PlayInterstitialAd((result) => {
            if (_requestInterstitialAdStartTask)
            {

                _requestInterstitialAdContinue = true;
                _requestInterstitialAdCDDeltaTime = CheckAdRequestCD;
            }
            if (PlayInterstitialAdCallback != null)
            {
                PlayInterstitialAdCallback(result);
            }
        });
    }

    void _requestInterstitialAd()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:_requestInterstitialAd]");
        _requestInterstitialAdContinue = false;

        Center.Controller.Ads.RequestInterstitialAd((result) => {
            Debug.Log(LOGTAG + "\t [AdsManager:_requestInterstitialAd]  RequestInterstitialAd Callback " + result);
            if (_requestInterstitialAdStartTask)
            {
                if (RequestInterstitialAdCallback != null)
                {
                    RequestInterstitialAdCallback(result);
                }
                if (result != 0)
                {
                    _requestInterstitialAdContinue = true;
                    _requestInterstitialAdCDDeltaTime = CheckAdRequestCD;
                }

            }

        });
    }

    #endregion 
    #region Video

    /// <summary>
    /// Video follows the same cycle as the interstitial, with its own flags and countdown.
    /// </summary>
    public void StartRequestVideoAdTask()
    {

        Debug.Log(LOGTAG + "\t [AdsManager:StartRequestVideoAdTask]");
        _requestVideoAdStartTask = true;
        _requestVideoAd();
    }

    public void StopRequestVideoAdTask()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:StopRequestVideoAdTask]");
        _requestVideoAdStartTask = false;
        _requestVideoAdContinue = false;
    }


    public void PlayVideoAd()
    {

        Debug.Log(LOGTAG + "\t [AdsManager:PlayVideoAd] " + "\t" + PlayVideoAdCallback);
        Center.Controller.Ads.PlayVideoAd((result) => {
            Debug.Log(LOGTAG + "\t After Center.Controller.Ads.PlayVideoAd \t" + result+" \t "+ PlayVideoAdCallback);

            if (_requestVideoAdStartTask)
            {
                _requestVideoAdContinue = true;
                _requestVideoAdCDDeltaTime = CheckAdRequestCD;
            }
            if (PlayVideoAdCallback!=null)
            {
                PlayVideoAdCallback(result);
            }
        });
    }

    void _requestVideoAd()
    {
        Debug.Log(LOGTAG + "\t [AdsManager:_requestVideoAd]");
        _requestVideoAdContinue = false;

        Center.Controller.Ads.RequestVideoAd((result) => {
            Debug.Log(LOGTAG + "\t [AdsManager:_requestVideoAd]  RequestVideoAd Callback " + result);

            if (_requestVideoAdStartTask)
            {
                if (RequestVideoAdCallback!=null)
                {
                    RequestVideoAdCallback(result);
                }
                if (result != 0)
                {
                    _requestVideoAdContinue = true;
                    _requestVideoAdCDDeltaTime = CheckAdRequestCD;
                }

            }

        });
    }
    #endregion 
}

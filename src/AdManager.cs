using UnityEngine;
using System.Collections.Generic;
using GoogleMobileAds;
using GoogleMobileAds.Api;

/// <summary>
/// Loads and shows a single interstitial. The ad callbacks set flags under a lock, and Update acts
/// on those flags on the main thread.
/// </summary>
public class AdManager : MonoBehaviour 
{
    private const string AD_UNIT_ID = "YOUR_AD_UNIT_ID";

    private InterstitialAd                               currentInterstitial;
    private bool                                         interstitialRequestIfLoadFail;
    private bool                                         interstitialShowing;
    private bool                                         interstitialFinished;
    private bool                                         interstitialFailed;
    private List<System.Action>                          currentCallbacks = new List<System.Action>();
    
    // ============= UTILS ============= // 
    
    public event System.Action                           onAdLoadFailed;

    // ============= MESSAGES ============= // 
    
    public void RequestInterstitial()
    {
        RequestInterstitial(false);
    }
    
    // Displays the interstitial unit if is one is loaded; otherwise return false.
    public bool DisplayInterstitialIfAvailable(System.Action onInterstitialComplete)
    {
        bool available = false;
        InterstitialAd interstitial = null;

        lock (this)
        {
            // Only one show at a time; interstitialShowing stays true until the ad closes or
            // fails.
            if (!interstitialShowing)
            {
                if (currentInterstitial != null)
                {
                    if (currentInterstitial.IsLoaded())
                    {
                    	interstitialShowing = true;
                    	available           = true;
                    	interstitial        = currentInterstitial;

                    	if (onInterstitialComplete != null)
                    	{
                        	currentCallbacks.Add(onInterstitialComplete);
                    	}
                    	
                    }
                }
            }
        }
        
        // NOTE: We want to show the interstitial outside of locking this manager in case the analytics wishes to process events.
        if (available && interstitial != null)
        {
        	Debug.Log ("Displaying interstitial!");
	        interstitial.Show();
            return true;
        }
        
        return false;
    }

    // ============= UNITY CALLBACKS ============= // 
    
    // Called once per frame.
    void Update()
    {
        InterstitialAd interstitial = null;
        List<System.Action> callbacks = null;
        bool callAdLoadFailed = false;
        bool callInterstitialComplete = false;

        lock (this) // Required to lock when reading interstitialFinished as it is asynchronously to the main thread, set in an GMA thread.
        {
            // The ad object and callback list are taken out under the lock and used after it is
            // released, so callbacks can request a new ad without deadlock.
            if (interstitialFinished)
            {
                interstitialFinished = false;
                
                interstitial = currentInterstitial;
                currentInterstitial = null;

                callbacks = new List<System.Action>();
                for (int j = 0; j < currentCallbacks.Count; ++j)
                {
                    callbacks.Add(currentCallbacks[j]);
                }
                
                currentCallbacks.Clear();

                callInterstitialComplete = true;
                
            }
            else if (interstitialFailed)
            {
                if (interstitialRequestIfLoadFail)
                {
                	callAdLoadFailed = true;
                }
                
                //Make sure to destroy the ad if it failed to load.
                currentInterstitial.Destroy();
                currentInterstitial = null;
                
                currentCallbacks.Clear();
                interstitialShowing = false;
                interstitialFinished = false;
                interstitialFailed = false;
            }
        }

        if (callInterstitialComplete)
        {
            // The Ad has completed, clean up
            Debug.Log ("Finishing interstitial");
            if (interstitial != null)
            	interstitial.Destroy();
            if (callbacks != null)
            {
                for (int j = 0; j < callbacks.Count; ++j)
                {
                    callbacks[j]();
                }
            }
        }

        // onAdLoadFailed is raised only when the request asked for it, so listeners can request
        // again without a loop on every failure.
        if (callAdLoadFailed)
        {
            // The Ad failed to load, let's Request to repopulate.
            if (onAdLoadFailed != null)
            {
                onAdLoadFailed();
            }
        }
    }

    // ============= UTILS ============= // 
    
    public void RequestInterstitial(bool autoRequestOnLoadFail)
    {
        // An empty unit id turns requests off completely.
        if (string.IsNullOrEmpty(AD_UNIT_ID))
        {
            return;
        }
    
        bool requestNew = false;
        lock (this) // Required to lock variables also locked when this manager's Update() function is called (main thread).
        {
            // A new ad is requested only when none is held; while one is loading or showing this
            // does nothing.
            if (currentInterstitial == null)
            {
                currentInterstitial = new InterstitialAd(AD_UNIT_ID);
                currentInterstitial.AdFailedToLoad += OnInterstitialLoadFailed;
                currentInterstitial.AdClosed += OnInterstitialFinished;
                
                interstitialRequestIfLoadFail = autoRequestOnLoadFail;
                interstitialShowing = false;
                interstitialFinished = false;
                interstitialFailed = false;
                requestNew = true;
            }
        }
        
        if (requestNew)
        {
    	    Debug.Log ("Requesting new interstitial!");
            AdRequest request = new AdRequest.Builder()
            		.AddKeyword("game")
            		.AddKeyword("games")
            		.AddKeyword("puzzle")
            		.AddKeyword("puzzles")
            		.AddKeyword("physics")
            		.AddKeyword("casual")
            		.AddKeyword("transplan")
            		.AddKeyword("drawing")
            		.Build();
            		
            currentInterstitial.LoadAd(request);
        }
    }
    
    // GMA Threaded Function - Called when any interstitial has failed to load.
    void OnInterstitialLoadFailed(object sender, System.EventArgs args)
    {
        lock (this)
        {
            interstitialFinished = false;
            interstitialFailed = true;
        }
    }
    
    // GMA Threaded Function - Called when any interstitial has closed after display.
    void OnInterstitialFinished(object sender, System.EventArgs args)
    {
        lock (this)
        {
            interstitialFailed = false;
            interstitialFinished = true;
        }
    }
}

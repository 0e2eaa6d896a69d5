// Stand-in for the GoogleMobileAds plug-in (an ad service, not rebuilt): an interstitial is
// loaded by LoadAd, and Show raises AdClosed as a viewer closing it would. A test may set
// InterstitialAd.SimulateLoadFailure to have the next loads fail.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public List<string> Keywords { get; private set; }

		AdRequest(List<string> keywords)
		{
			Keywords = keywords;
		}

		public class Builder
		{
			List<string> keywords = new List<string>();

			public Builder AddKeyword(string keyword)
			{
				keywords.Add(keyword);
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest(new List<string>(keywords));
			}
		}
	}

	public class InterstitialAd
	{
		/// <summary>Test-facing: loads fail while this is set.</summary>
		public static bool SimulateLoadFailure;

		bool loaded;

		public event EventHandler<EventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdClosed;

		public InterstitialAd(string adUnitId)
		{
		}

		public void LoadAd(AdRequest request)
		{
			if (SimulateLoadFailure)
			{
				AdFailedToLoad?.Invoke(this, EventArgs.Empty);
				return;
			}
			loaded = true;
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		public void Show()
		{
			if (loaded)
			{
				loaded = false;
				AdClosed?.Invoke(this, EventArgs.Empty);
			}
		}

		public void Destroy()
		{
			loaded = false;
		}
	}
}


/*
 * Boot sequence behind the splash screen. It loads local save data, then cloud save data, starts
 * the social layer once local data is in, and initializes the store. When all four report back, it
 * drops its store handlers, destroys the splash root and loads the Main scene additively. Each
 * Update also keeps windowed PC resolutions, except on Linux, between 4:3 and 3:1 and applies
 * resolution changes.
 */
using UnityEngine;

using SoomlaStore = Soomla.Store.SoomlaStore;

public class LoadManager : MonoBehaviour
{
	public GameObject splashRoot;

	private SocialManager socialManager;
	private bool requestSocialLoad;
	private bool localSaveDataLoaded;
	private bool cloudSaveDataLoaded;
	private bool socialLoaded;
	private bool storeLoaded;
	private bool loaded;
	private bool windowedResolutionInitialized;
	private int lastScreenWidth;
	private int lastScreenHeight;
	private bool storeAvailable;

	/// <summary>
	/// Starts true, so the first frame after local save data loads applies the stored or fullscreen
	/// resolution.
	/// </summary>
	private bool requestResolutionUpdate = true;
	private bool fullscreen = true;
	private int windowedWidth = -1;
	private int windowedHeight = -1;

	public bool StoreAvailable
	{
		get
		{
			return this.storeAvailable;
		}
	}

	public bool Fullscreen
	{
		get
		{
			return this.fullscreen;
		}
		set
		{
			// Only a real change queues a resolution update.
			bool changed = this.fullscreen != value;
			this.fullscreen = value;

			if (changed)
			{
				this.requestResolutionUpdate = true;
			}
		}
	}

	/// <summary>
	/// Returns -1 until local save data has loaded, then reads the saved width once, defaulting to
	/// 1024. Writes before that are dropped; later writes are stored locally only.
	/// </summary>
	private int WindowedWidth
	{
		get
		{
			if (this.windowedWidth == -1 &&
				this.localSaveDataLoaded)
			{
				this.windowedWidth = SaveManager.Get<int>(MenuMainOptionsMenu.SAVE_WINDOWED_WIDTH, 1024);
			}
			return this.windowedWidth;
		}
		set
		{
			if (!this.localSaveDataLoaded)
			{
				return;
			}

			this.windowedWidth = value;
			SaveManager.Set<int>(MenuMainOptionsMenu.SAVE_WINDOWED_WIDTH, this.windowedWidth, true /* localOnly */);
		}
	}

	private int WindowedHeight
	{
		get
		{
			if (this.windowedHeight == -1 &&
				this.localSaveDataLoaded)
			{
				this.windowedHeight = SaveManager.Get<int>(MenuMainOptionsMenu.SAVE_WINDOWED_HEIGHT, 768);
			}
			return this.windowedHeight;
		}
		set
		{
			if (!this.localSaveDataLoaded)
			{
				return;
			}

			this.windowedHeight = value;
			SaveManager.Set<int>(MenuMainOptionsMenu.SAVE_WINDOWED_HEIGHT, this.windowedHeight, true /* localOnly */);
		}
	}

	private void Awake()
	{
		SaveManager.Initialize(saltBytes, p1, p2);

		SaveManager.onLoadComplete += OnSaveDataLoaded;
		// Subscribed before LoadLocal, so a completion raised during LoadLocal is not missed.
		SaveManager.LoadLocal();

		LocalizationManager.Initialize();
    }

	private void Start()
	{
		this.fullscreen = Screen.fullScreen;
		this.lastScreenWidth = Screen.width;
		this.lastScreenHeight = Screen.height;

    	Soomla.Store.StoreEvents.OnSoomlaStoreInitialized += OnSoomlaStoreInitialized;
		Soomla.Store.StoreEvents.OnBillingSupported += OnBillingSupported;
		Soomla.Store.StoreEvents.OnBillingNotSupported += OnBillingNotSupported;
    	Soomla.Store.StoreEvents.OnRestoreTransactionsFinished += OnRestoreTransactionsFinished;
		Soomla.Store.StoreEvents.OnUnexpectedErrorInStore += OnUnexpectedErrorInStore;
		// The store must finish init, report no billing, finish restoring transactions, or report an
		// unexpected error before loading can complete.
		SoomlaStore.Initialize(new PlinkStore());
	}

	private void Update()
	{
		// Runs once; records the starting window size when not fullscreen.
		if (!this.windowedResolutionInitialized && this.localSaveDataLoaded)
		{
			this.windowedResolutionInitialized = true;

			if (!this.fullscreen)
			{
				this.WindowedWidth = Screen.width;
				this.WindowedHeight = Screen.height;
			}
		}

		if (this.requestSocialLoad)
		{
			this.requestSocialLoad = false;

			// Created here rather than in OnSaveDataLoaded; the flag hands the request over to the
			// next Update.
			this.socialManager = new GameObject().AddComponent<SocialManager>();
			this.socialManager.name = "SocialManager";
			this.socialManager.onInitialized += OnSocialInitialized;
		}

		// Completes only once social, local save, cloud save and store have all reported, and the
		// loaded flag keeps it to a single run.
		if (!this.loaded && this.socialLoaded && this.localSaveDataLoaded && this.cloudSaveDataLoaded && this.storeLoaded)
		{
			this.loaded = true;

			Soomla.Store.StoreEvents.OnSoomlaStoreInitialized -= OnSoomlaStoreInitialized;
			Soomla.Store.StoreEvents.OnBillingSupported -= OnBillingSupported;
			Soomla.Store.StoreEvents.OnBillingNotSupported -= OnBillingNotSupported;
			Soomla.Store.StoreEvents.OnRestoreTransactionsFinished -= OnRestoreTransactionsFinished;
			Soomla.Store.StoreEvents.OnUnexpectedErrorInStore -= OnUnexpectedErrorInStore;

			GameObject.Destroy(this.splashRoot);
			Application.LoadLevelAdditive("Main");
		}

		if (Screen.width != this.lastScreenWidth ||
			Screen.height != this.lastScreenHeight)
		{
			// Size tracking waits for local save data, so a resize before then is handled on the
			// first frame after it loads.
			if (this.localSaveDataLoaded)
			{
                this.lastScreenWidth = Screen.width;
				this.lastScreenHeight = Screen.height;

				// The window was resized.
				if (MetaManager.IsPlatformPC() &&
					!MetaManager.IsPlatformLinux() &&
					!this.Fullscreen)
				{
					float aspect = (float)Screen.width / Screen.height;

					// First, check if the aspect ratio is too skinny resp. too fat.
					if (aspect > 3f)
					{
						// Too skinny; what was updated more recently? The width or height?
						int deltaWidth = Mathf.Abs(Screen.width - this.WindowedWidth);
						int deltaHeight = Mathf.Abs(Screen.height - this.WindowedHeight);

						// Wider than 3:1: the side that moved further from the stored size is kept
						// and the other is derived. Example: stored 1600x600, new 2000x600 gives
						// aspect 3.33 and deltaWidth 400 over deltaHeight 0, so the width stays
						// 2000 and the height becomes 666.
						if (deltaWidth > deltaHeight)
						{
							// Width is right, height is wrong.
							this.WindowedWidth = Screen.width;
							this.WindowedHeight = (int)(Screen.width / 3f);
						}
						else
						{
							// Height is right, width is wrong.
							this.WindowedWidth = (int)(Screen.height * 3f);
							this.WindowedHeight = Screen.height;
						}

						this.requestResolutionUpdate = true;
					}
					else if (aspect < 4f / 3f)
					{
						// Too fat; what was updated more recently? The width or height?
						int deltaWidth = Mathf.Abs(Screen.width - this.WindowedWidth);
						int deltaHeight = Mathf.Abs(Screen.height - this.WindowedHeight);

						// Narrower than 4:3, corrected the same way. Example: stored 1024x768, new
						// 1024x900 gives deltaHeight 132, so the height stays 900 and the width
						// becomes 1200.
						if (deltaWidth > deltaHeight)
						{
							// Width is right, height is wrong.
							this.WindowedWidth = Screen.width;
							this.WindowedHeight = (int)(Screen.width * 3f / 4f);
						}
						else
						{
							// Height is right, width is wrong.
							this.WindowedWidth = (int)(Screen.height * 4f / 3f);
							this.WindowedHeight = Screen.height;
						}

						this.requestResolutionUpdate = true;
					}
					else
					{
						this.WindowedWidth = Screen.width;
						this.WindowedHeight = Screen.height;
					}
				}
			}
		}

		if (this.requestResolutionUpdate && this.localSaveDataLoaded)
		{
			this.requestResolutionUpdate = false;

			if (MetaManager.IsPlatformPC() &&
				!MetaManager.IsPlatformLinux())
			{
				if (this.Fullscreen)
				{
					// Fullscreen uses the monitor's current resolution.
					Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
				}
				else
				{
					Screen.SetResolution(this.WindowedWidth, this.WindowedHeight, false);
				}
			}
		}

	}

	private void OnDestroy()
	{
		SaveManager.Shutdown();
	}

	private static readonly byte[] saltBytes = System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
	private static readonly byte[] p1 = new byte[20];
	private static readonly byte[] p2 = new byte[20];

	private void OnSaveDataLoaded(SaveManager.SaveLoadResult result)
	{
		MetaPlayer.FixSaveData();

		// The first load callback counts as the local load and starts the social request; every
		// later one marks cloud data as loaded.
		if (!this.localSaveDataLoaded)
		{
			this.requestSocialLoad = true;
		}
		else
		{
			this.cloudSaveDataLoaded = true;
		}

		this.localSaveDataLoaded = true;
	}

	private void OnSocialInitialized(bool success)
	{
		this.socialManager.onInitialized -= OnSocialInitialized;
		this.socialLoaded = true;
	}

	private void OnSoomlaStoreInitialized()
	{
	}

	private void OnBillingSupported()
	{
	}

	/// <summary>
	/// Store readiness comes only from these three handlers: no billing or an error leaves the
	/// store unavailable, while a finished restore marks it available. The init and
	/// billing-supported handlers do nothing.
	/// </summary>
	private void OnBillingNotSupported()
	{
		this.storeAvailable = false;
		this.storeLoaded = true;
	}

	private void OnUnexpectedErrorInStore(string message)
	{
		this.storeAvailable = false;
		this.storeLoaded = true;
	}
	
	private void OnRestoreTransactionsFinished(bool success)
	{
		this.storeAvailable = true;
		this.storeLoaded = true;
    }
}

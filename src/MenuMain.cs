using UnityEngine;

//
// Main menu class and components for scene management.
//
public class MenuMain : MetaMenu
{
    public MenuMainHomeButton homeButton;
    public MenuMainNode menuTitle;
    public MenuMainGestureDetector gestureDetector;
    public AudioClip[] buttonAudioClips;
    public bool cameraPathsRefresh = true;

    private MenuMainNode nodeFocused; // Currently focused menu
    private MetaCameraPath cameraPath; // Camera path being traversed (null if stopped)
    private MetaCameraPath[] cameraPaths;

    private bool lastPlayMusic = true;

    //
    // Called to exit the game
    //
    public void OnClickQuitApplication()
    {
        Application.Quit();
    }

    //
    // Called to show the achievements UI.  If the player has
    // not yet logged in, the login will be displayed.
    //
	public void OnShowAchievementsUI() {
		SocialManager socialManager = metaManager.GetSocialManager();
		if (socialManager != null) {
			socialManager.ShowAchievementsUIOrLogIn();
		}
	}

    //
    // Sets a path to be traversed by the camera
    //
    public void SetCameraPath(MetaCameraPath path)
    {
        if (null != cameraPath) {
            // The old path is unhooked so only the current path can report arrival.
            cameraPath.onReachedDest -= OnCameraReachedDest;
        }

        cameraPath = path;
        if (null != cameraPath) {
            cameraPath.onReachedDest += OnCameraReachedDest;

            // We left the focused node, so clear out the currently focused node
            if (null != nodeFocused) {
                nodeFocused.SetFocused(false);
                nodeFocused = null;
            }

            // Hide home button if destination node isn't MenuMainStageMenu
            Transform destNode = cameraPath.GetDestNode();
            // Only hides here; OnCameraReachedDest shows the button again when the destination is
            // a stage menu.
            if (null == destNode.GetComponent<MenuMainStageMenu>()) {
                homeButton.SetVisible(false);
            }
        }
    }

    //
    // Sets the focused (visible) menu node
    //
    public void SetFocused(MenuMainNode node)
    {
        if ((null == node) || (node == nodeFocused)) {
            return;
        }

        // Stop camera path
        SetCameraPath(null);

        // Move camera to node, update focus
        uiCameraXform.localPosition = node.transform.localPosition;
        if (null != nodeFocused) {
            nodeFocused.SetFocused(false);
        }
        node.SetFocused(true);
        nodeFocused = node;

        // Don't show home button if focused node isn't MenuMainStageMenu
        homeButton.SetVisible(node is MenuMainStageMenu);
    }

    //
    // Called when home button is clicked
    //
    public void OnHomeButtonClicked()
    {
        SetFocused(menuTitle);
    }

    //
    // Called on object start
    //
    protected override void OnStart()
    {
        cameraPaths = GetComponentsInChildren<MetaCameraPath>(true);

        SetVisible(true);
        // Called directly so the music and camera are set on start even if SetVisible raises no
        // change.
        OnVisibilityChanged();
        homeButton.SetVisible(false);
        menuTitle.SetFocused(true);
        nodeFocused = menuTitle;
        gestureDetector.onSwipe += OnSwipe;
        SaveManager.onLoadComplete += OnSavedDataLoaded;
    }

    //
    // Called when visibility is changed
    //
    public override void OnVisibilityChanged()
    {
        MusicManager manager = metaManager.GetMusicManager();
        if (IsVisible()) {
            manager.PlayMenuTrack();
        } else {
            manager.Stop();
        }

        // Move camera if we are hiding/showing
        if (null != nodeFocused) {
            uiCameraXform.localPosition = nodeFocused.transform.localPosition;
        }
    }

    //
    // Called on updates
    //
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Back goes home from any other node and quits the app only from the title node.
            if (nodeFocused != menuTitle) {
                OnHomeButtonClicked();
            } else {
                OnClickQuitApplication();
            }
        }
        
        // Update camera position from path
        if ((null != uiCamera) && (null != cameraPath) && IsVisible()) {
            uiCameraXform.localPosition = cameraPath.GetPosition();
        }

        // Needed because after a scene node is changed, only enabled
        // connection paths are updated.
        if (cameraPathsRefresh) {
            for (int i = 0; i < cameraPaths.Length; i++) {
                cameraPaths[i].UpdateColor();
            }
        }
    }

    //
    // Called when the savegame data has been refreshed
    //
	public void OnSavedDataLoaded(SaveManager.SaveLoadResult loadResult) {
        // Save data is fixed before the stage menus refresh so they read the corrected values.
        MetaPlayer.FixSaveData();

		MenuMainStageMenu[] menuStageList = GetComponentsInChildren<MenuMainStageMenu>(true);
		foreach(MenuMainStageMenu menu in menuStageList) {
			menu.Refresh();
		}
	}

    //
    // Called when the camera gets a swipe gesture.  This function uses the
    // direction of the gesture to decide in which direction the camera should
    // traverse to another ui node.
    //
    private void OnSwipe(Vector2 displacement)
    {
        if ((null == nodeFocused) || metaManager.UnlockInProgress()) {
            return;
        }

        // Atan2 gives degrees from -180 to 180; each direction takes a 60 degree wedge, and swipes
        // in the gaps between wedges do nothing.
        displacement.Normalize();
        float angleD = Mathf.Atan2(displacement.y, displacement.x) * Mathf.Rad2Deg;
        
        if (Mathf.Abs(angleD) < 30.0f) { // Right
            nodeFocused.NavigateLeft(); // Camera traversal is opposite of gesture
        } else if (Mathf.Abs(angleD - 90.0f) < 30.0f) { // Up
            nodeFocused.NavigateDown(); // Camera traversal is opposite of gesture
        } else if ((Mathf.Abs(angleD - 180.0f) < 30.0f) || // Left
                   (Mathf.Abs(angleD + 180.0f) < 30.0f)) {
            nodeFocused.NavigateRight(); // Camera traversal is opposite of gesture
        } else if (Mathf.Abs(angleD + 90.0f) < 30.0f) { // Down
            nodeFocused.NavigateUp(); // Camera traversal is opposite of gesture
        }
    }

    //
    // Called when the camera has reached its destination
    //
    private void OnCameraReachedDest(Transform node)
    {
        // nodeFocused is null when the destination has no MenuMainNode, which makes OnSwipe ignore
        // swipes.
        nodeFocused = node.GetComponent<MenuMainNode>();
        if (null != nodeFocused) {
            nodeFocused.SetFocused(true);
        }
        homeButton.SetVisible(null != node.GetComponent<MenuMainStageMenu>());
    }
    
    public void PlayButtonSound() {
        int index = Random.Range(0, buttonAudioClips.Length);
        metaManager.GetSoundManager().PlaySound(buttonAudioClips[index]);
    }
}

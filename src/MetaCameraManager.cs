/*
 * Sets the UI camera's orthographic size each frame, also in the editor: 1.2 when not playing or
 * while the main menu is active, otherwise 1.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MetaCameraManager : MonoBehaviour 
{
    public Camera uiCamera;

    MetaManager metaManager;

    void Update () 
    {
        if (null == uiCamera) { return; }

        float visibleHeight = 1.2f; //initialize to zoomed up value
        //determine current state
        if ( Application.isPlaying )
        {
            if(null == metaManager)
            {
                metaManager = GameObject.FindObjectOfType<MetaManager>();
            }

            if (null != metaManager)
            {
                MetaMenu mainMenu = metaManager.GetMenuMain();
                if (null != mainMenu)
                {
                    visibleHeight = mainMenu.gameObject.activeSelf ? 1.2f : 1f;
                }
            }
        }
        // On narrow screens the size grows to height/aspect so the half-width stays at least
        // visibleHeight, e.g. aspect 0.5 and height 1 give size 2.
        float visibleWidth = Mathf.Max(visibleHeight, visibleHeight/uiCamera.aspect);
        uiCamera.orthographicSize = visibleWidth;
    }
}

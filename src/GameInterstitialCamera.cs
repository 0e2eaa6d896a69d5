/*
 * Each frame, fits this orthographic camera to GamePlayManager.stageBoundsWorld plus room for the
 * game UI. In landscape the UI is laid out beside the stage, and in portrait below it.
 */
using UnityEngine;

public class GameInterstitialCamera : MonoBehaviour
{
    public Bounds                   gameUIBoundsPortrait;
    public Bounds                   gameUIBoundsLandscape;
    public Camera                   uiCamera;
    public UIRoot                   uiRoot;

    private Transform               xform;
    private Camera                  thisCamera;

    // ============= UNITY CALLBACKS ============= // 
    
	void LateUpdate ()
	{
	    Camera cam = thisCamera;
	    Transform camXform = xform;

	    Bounds boundsStage = GamePlayManager.stageBoundsWorld;	    
	    Vector3 camPos = Vector3.zero;
        camPos.z = camXform.localPosition.z;
	    
	    if (cam.aspect > 1.0f)
	    {
	        // The height fits the stage with a 0.1 margin. The camera then centres on the span
	        // from the UI's left edge to the stage's right edge. For example, stage x from -5 to
	        // 5, uiWidth 2 and spaceDelta 0.2 give spaceNeeded 12.2 and camPos.x -1.1, the middle
	        // of -7.2 to 5.
	        cam.orthographicSize = boundsStage.extents.y + 0.1f;

            float stageWidth = boundsStage.max.x - boundsStage.min.x;
            float uiWidth = gameUIBoundsLandscape.size.x * uiRoot.transform.localScale.x * cam.orthographicSize;
            float spaceNeeded = stageWidth + uiWidth;
            
            float spaceVisible = cam.orthographicSize * cam.aspect * 2.0f;
            float spaceDelta = Mathf.Clamp(spaceVisible - (spaceNeeded + 0.2f), 0.1f, 0.2f);
            spaceNeeded += spaceDelta;
            
            camPos.x = spaceNeeded/2.0f + (boundsStage.min.x - uiWidth - spaceDelta);
            camPos.y = boundsStage.center.y;
            
            camXform.localPosition = camPos;
	    }
	    else
	    {
	        // The width fits the stage plus 0.1 on each side. The camera centres on the span that
	        // runs spaceNeeded down from the stage top, so the UI sits below the stage.
	        cam.orthographicSize = (boundsStage.extents.x + 0.1f) / cam.aspect;
	        
            float stageHeight = boundsStage.max.y - boundsStage.min.y;
            float uiHeight = gameUIBoundsPortrait.size.y / uiCamera.orthographicSize * uiRoot.transform.localScale.y * cam.orthographicSize;
            float spaceNeeded = stageHeight + uiHeight;
            
            float spaceVisible = cam.orthographicSize * 2.0f;
            float spaceDelta = Mathf.Clamp((spaceVisible - (spaceNeeded + 0.2f))/3.0f, 0.1f, 0.1f);
            spaceNeeded += spaceDelta;
            
            camPos.x = boundsStage.center.x;
            camPos.y = boundsStage.max.y - spaceNeeded/2.0f;
            
            camXform.localPosition = camPos;
        }
	}
	
	void Awake()
	{
	    xform = transform;
	    thisCamera = camera;
	}
}

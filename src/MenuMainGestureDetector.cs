using UnityEngine;

//
// Component that passes dragging/swipe gestures to specified functions.
//
public class MenuMainGestureDetector : MonoBehaviour
{
    public Camera uiCamera;
    public System.Action<Vector2> onSwipe;
    public System.Action<Vector2> onDrag;
    public System.Action onDragRelease;

    private float dragTimeStartS = -1;
    private Vector2 dragDisplacement = Vector2.zero;

    //
    // Called when a drag action begins
    //
    void OnDragStart()
    {
        dragTimeStartS = Time.time;
        dragDisplacement = Vector2.zero;
    }

    //
    // Called on drag updates
    //
    void OnDrag(Vector2 dragPosDelta)
    {
        // Scaled by the camera size so the swipe speed threshold matches the visible area at any
        // zoom.
        dragPosDelta *= uiCamera.orthographicSize;
        dragDisplacement += dragPosDelta;
        if (null != onDrag) {
            onDrag(dragPosDelta);
        }
    }

    //
    // Called when a drag action ends
    //
    void OnDragEnd()
    {
        // A drag ending without a start leaves the start at -1, so the duration is the whole time
        // elapsed.
        float durationS = Time.time - dragTimeStartS;
        float velocity = dragDisplacement.magnitude / durationS;

        // For example 300 units in 0.5 s gives 600 per second and counts as a swipe; slower drags
        // are ignored.
        if ((velocity > 400.0f) && (null != onSwipe)) {
            onSwipe(dragDisplacement);
        }
        if (null != onDragRelease) {
            onDragRelease();
        }
    }
}

/*
 * Shows a note object only where it applies. Awake destroys the note when its platform setting
 * doesn't match the running platform. LateUpdate shows or hides its renderers each frame to match
 * the main camera's orientation.
 */
using UnityEngine;

public class GameNote : MonoBehaviour
{
    public enum Platform
    {
        All,
        PC,
        Mobile,
    };

    public enum Orientation
    {
        All,
        Portrait,
        Landscape,
    };

    public Platform                 platform = Platform.All;
    public Orientation              orientation = Orientation.All;
    
    // ============= UNITY CALLBACKS ============= // 
    
    void Awake()
    {
        if (Platform.All == platform)
        {
            // Platform.All keeps the note on every platform, while Mobile and PC remove it on
            // other platforms through the Utils checks.
            return;
        }
        
        if (Platform.Mobile == platform && !Utils.IsPlatformMobile())
        {
            Destroy(gameObject);
        }
        
        if (Platform.PC == platform && !Utils.IsPlatformPC())
        {
            Destroy(gameObject);
        }
    }
    
    void LateUpdate()
    {
        if (Orientation.All == orientation)
        {
            return;
        }
    
        // An aspect of exactly 1 counts as landscape.
        bool isPortraitMode = Camera.main.aspect < 1;
        bool showNote = false;
        
        if (Orientation.Portrait == orientation && isPortraitMode)
        {
            showNote = true;
        }
        
        if (Orientation.Landscape == orientation && !isPortraitMode)
        {
            showNote = true;
        }
        
        // Only the renderers are hidden, so LateUpdate keeps running and the note comes back when
        // the orientation does.
        foreach (Renderer noteRenderer in GetComponentsInChildren<Renderer>()) {
            noteRenderer.enabled = showNote;
        }
    }
}

using UnityEngine;

//
// Class for a menu element on the main menu
//
public class MenuMainNode : MonoBehaviour
{
    public MetaCameraPath pathLeft;
    public MetaCameraPath pathRight;
    public MetaCameraPath pathTop;
    public MetaCameraPath pathBottom;

    protected MenuMain menuMain { get; private set; }
    protected bool isFocused { get; private set; }

    // Camera path commands
    private MetaCameraPath.Command pathLeftCmd = MetaCameraPath.Command.STOP;
    private MetaCameraPath.Command pathRightCmd = MetaCameraPath.Command.STOP;
    private MetaCameraPath.Command pathTopCmd = MetaCameraPath.Command.STOP;
    private MetaCameraPath.Command pathBottomCmd = MetaCameraPath.Command.STOP;

    //
    // Sets the focus state
    //
    public void SetFocused(bool isFocused)
    {
        // OnFocusChanged fires only on a real change, never for a repeat of the same value.
        if (this.isFocused != isFocused) {
            this.isFocused = isFocused;
            OnFocusChanged(isFocused);
        }
    }

    //
    // Called when camera is to traverse to left node
    //
    public void NavigateLeft()
    {
        Navigate(pathLeft, pathLeftCmd);
    }

    //
    // Called when camera is to traverse to right node
    //
    public void NavigateRight()
    {
        Navigate(pathRight, pathRightCmd);
    }

    //
    // Called when camera is to traverse to top node
    //
    public void NavigateUp()
    {
        Navigate(pathTop, pathTopCmd);
    }

    //
    // Called when camera is to traverse to bottom node
    //
    public void NavigateDown()
    {
        Navigate(pathBottom, pathBottomCmd);
    }

    //
    // Called when focus changes
    //
    protected virtual void OnFocusChanged(bool isFocused)
    {
    }

    //
    // Called on object start.
    //
    protected virtual void Start()
    {
        menuMain = GetComponentInParent<MenuMain>();
        
        // Commands are worked out once at start, so paths changed later are not picked up.
        pathLeftCmd = GetCommandForPath(pathLeft);
        pathRightCmd = GetCommandForPath(pathRight);
        pathTopCmd = GetCommandForPath(pathTop);
        pathBottomCmd = GetCommandForPath(pathBottom);
    }

    //
    // Performs a navigation action
    //
    private void Navigate(MetaCameraPath path, MetaCameraPath.Command pathCmd)
    {
        // Only the focused node may start a path, so swipes are ignored during camera travel.
        if (!isFocused) {
            return;
        }

        if ((null != path) && (pathCmd != MetaCameraPath.Command.STOP)) {
            path.Play(pathCmd);
            menuMain.SetCameraPath(path);
        }
    }

    //
    // Determines the direction that to drive the camera along the specified
    // path.
    //
    private MetaCameraPath.Command GetCommandForPath(MetaCameraPath path)
    {
        if ((null != path) && (path.nodes.Length > 1)) {
            // A path plays forward from its first node and backward from its last; a node at
            // neither end, or a path with fewer than 2 nodes, gets STOP.
            if (gameObject == path.nodes[0].gameObject) {
                return MetaCameraPath.Command.PLAY_FORWARD;
            }
            if (gameObject == path.nodes[path.nodes.Length - 1].gameObject) {
                return MetaCameraPath.Command.PLAY_BACKWARD;
            }
        }
        return MetaCameraPath.Command.STOP;
    }
}

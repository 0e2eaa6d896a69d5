/*
 * Moves a camera play position along a Bezier curve built from the nodes and draws a strip mesh
 * along the node chain. Start gives the renderer its own material and calls Rebuild, which makes
 * the curve when there are at least four nodes and builds one quad per inner segment. Play picks a
 * direction and resets the distance to the matching end; Update then advances it, fires
 * onReachedDest on arrival, stops, and stores an eased curve position that GetPosition returns.
 * UpdateColor dims the strip while a node at its ends is locked and neither end has met its unlock
 * goal.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MetaCameraPath : MonoBehaviour 
{

    //
    //SERIALIZED FIELD DATA
    //

    public MenuMain menuMain;
    /// <summary>
    /// Ordered path points; the first and last are the ends used by GetDestNode and UpdateColor,
    /// and the inner ones shape the curve and the mesh.
    /// </summary>
    public Transform[] nodes;

    public System.Action<Transform> onReachedDest;

    //
    //PRIVATE FIELD DATA
    //

    BezierPath path;

    // How far along the path we are.
    float displacement;

    //
    //INNER CLASS
    //
    class Segment {
        float length;
        Vector3 position;
        Vector3 displacement;
        
        /// <summary>
        /// A new segment points at itself, so its length is zero until SetNext links it to the
        /// following one; the last node's segment stays that way.
        /// </summary>
        public Segment(Vector3 start) {
            position = start;
            SetNext(this);
        }

        public void SetNext(Segment next) {
            displacement = next.position - position;
            length = displacement.magnitude;
        }

        public float GetLength() {
            return length;
        }

        /// <summary>
        /// Offsets outside 0..length extrapolate along the same line, which the mesh uses to pad
        /// past both ends; a zero-length segment returns its start to avoid dividing by zero.
        /// </summary>
        public Vector3 GetPosition(float offset) {
            if (length == 0f) {
                return position;
            }
            return (displacement*(offset/length)) + position;
        }

        public Vector3 GetDirection() {
            return displacement.normalized;
        }
    }

    //
    //PUBLIC METHODS
    //

    public enum Command {
        PLAY_FORWARD,
        PLAY_BACKWARD,
        STOP,
    }

    public void Play(Command direction) {
        playCommand = direction;
        // Backward play starts from the far end of the curve; Play needs Rebuild to have created a
        // path, which takes at least four nodes.
        displacement = playCommand == Command.PLAY_BACKWARD ? path.GetLength() : 0f;
    }

    public void PlayForwardOnMenu()
    {
        Play(Command.PLAY_FORWARD);
        menuMain.SetCameraPath( this );
    }

    public void PlayBackwardOnMenu()
    {
        Play(Command.PLAY_BACKWARD);
        menuMain.SetCameraPath( this );
    }


    public void Stop() {
        playCommand = Command.STOP;
    }

    public Vector3 GetPosition()
    {
        return playPos;
    }

    public void SetPosition(Vector3 newPos)
    {
        playPos = newPos;
    }

    public Transform GetDestNode() {
        if (playCommand == Command.PLAY_BACKWARD) {
            return nodes[0];
        }
        return nodes[nodes.Length-1];
    }

    Vector3 playPos = Vector3.zero;
    Command playCommand = Command.STOP;
    

    //
    //PRIVATE METHODS
    //
    
    static readonly Vector4 pathColorEnabled = new Vector4(1f, 1f, 1f, 1f);
    static readonly Vector4 pathColorDisabled = new Vector4(1f, 1f, 1f, 0.25f);
    
    public void UpdateColor() {
        if (null == pathMaterial) {
            return;
        }
        bool isValid = true;
        // Make sure there are ties, otherwise default to valid.
        if (nodes.Length > 1) {

            // Both end nodes must carry MenuMainStageMenu for the lock check; otherwise the path
            // counts as valid.
            MenuMainStageMenu beginNode = nodes[0].GetComponent<MenuMainStageMenu>();
            MenuMainStageMenu endNode = nodes[nodes.Length-1].GetComponent<MenuMainStageMenu>();

            if (null != beginNode && null != endNode ) {

                // Make sure there nodes actually locked, otherwise default to valid
                if (beginNode.nodeLocked || endNode.nodeLocked) {
                // It is valid if either one is not locked or has enough levels finished
                //  to unlock the node.
                    isValid = beginNode.IsUnlockGoalBeaten() ||
                              endNode.IsUnlockGoalBeaten();
                }
            }
        }
        pathMaterial.color = isValid ? pathColorEnabled : pathColorDisabled;
    }

    Material pathMaterial;

    void Start() {
        
        bool unshareMaterial = true;
        if (unshareMaterial ) {
            // Reading renderer.material makes a per-object copy, so color changes in UpdateColor
            // affect only this path.
            renderer.material = renderer.sharedMaterial;
            pathMaterial = renderer.material;
        }

        Rebuild();
    }

    void Rebuild() {
        // Build segments from nodes
        Segment[] segments = new Segment[nodes.Length];
        float totalLength = 0f;
        Segment lastSegment = null;
        // Create a bezier from the position of the nodes.
        if (nodes.Length >= 4 ) {
            // The curve runs from the first node to the last with controls at the second and
            // second-to-last nodes; from six nodes each control becomes a midpoint of two inner
            // nodes, e.g. (nodes[1]+nodes[2])/2.
            path = new BezierPath(2);
            path.SetStart(nodes[0].localPosition);
            path.SetControl(0, nodes[1].localPosition);
            path.SetControl(1, nodes[nodes.Length-2].localPosition);
            path.SetEnd(nodes[nodes.Length-1].localPosition);
            // Build an arch over it
            if (nodes.Length >= 6) {
                path.SetControl(0, (nodes[1].localPosition + nodes[2].localPosition)/2);
                path.SetControl(1, (nodes[nodes.Length-2].localPosition + nodes[nodes.Length-3].localPosition)/2);
            }
        }

        // Build segments
        for (int i = 0; i < nodes.Length; ++i) {
            Transform node = nodes[i];
            if (node == null) {
                continue;
            }
            Segment segment = new Segment(node.localPosition);
            segments[i] = segment;
            if (lastSegment != null) {
                lastSegment.SetNext(segment);
                totalLength += lastSegment.GetLength();
            }
            lastSegment = segment;
        }
        // Build mesh
        MeshFilter mf = GetComponent<MeshFilter>();
        if (null == mf) {
            return;
        }
        // Quads come from segments 1 to n-3, skipping the first leg, the last leg and the
        // zero-length end segment; e.g. 6 nodes give 3 quads spanning node 1 to node 4, and fewer
        // than 4 nodes give no mesh.
        int prevCount = segments.Length - 3;
        if (prevCount < 1) {
            return;
        }
        Vector3[] vertices = new Vector3[prevCount*4];
        Vector2[] uvs = new Vector2[vertices.Length];
        int[] triangles = new int[prevCount*6];
        float width = 5f;
        float postpad = 7.5f;
        int quad = 0;
        int segmentIndex = 1;
        while (quad < prevCount) {
            Segment segment = segments[segmentIndex];
            // The direction rotated 90 degrees about Z gives the side offset, so each strip is 10
            // units wide in the XY plane.
            Vector3 widthOffset = Quaternion.AngleAxis(90f, Vector3.forward) * segment.GetDirection() * width;
            // Create vertes...
            int vertIndex = quad*4;

            // And triangles
            int triangleIndex = quad*6;
            // Corners are 0 front-left, 1 back-left, 2 front-right, 3 back-right, giving triangles
            // (0,1,3) and (0,3,2).
            triangles[triangleIndex++] = vertIndex;
            triangles[triangleIndex++] = vertIndex+1;
            triangles[triangleIndex++] = vertIndex+3;
            triangles[triangleIndex++] = vertIndex;
            triangles[triangleIndex++] = vertIndex+3;
            triangles[triangleIndex++] = vertIndex+2;

            // Must also build a vertex and UV per corner of each quad.
            for (int quadIndex = 0; quadIndex < 4; ++quadIndex) {
                // Determine which axis follows the path, and which axis
                // is the width.
                bool isFront = (quadIndex%2) == 0;
                bool isLeft = quadIndex < 2;

                // Front corners sit 7.5 units before the segment start and back corners 7.5 past
                // its end, so neighbouring quads overlap at the joints; u runs 0 to 1 along the
                // segment and v is 0.75 on the left and 0.25 on the right.
                Vector3 pos = segment.GetPosition(isFront ? -postpad : (segment.GetLength() + postpad));
                pos += isLeft ? widthOffset : -widthOffset;
                vertIndex = quad*4 + quadIndex;
                vertices[vertIndex] = pos;
                uvs[vertIndex] = new Vector2(isFront ? 0f : 1f, isLeft ? 0.75f : 0.25f);
            }
            ++quad;
            ++segmentIndex;
        }

        // Build mesh and jam it in!
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.name = gameObject.name;
        // In edit mode DestroyImmediate is used because Destroy may not be called outside play
        // mode.
        if (null != mf.sharedMesh) {
            if (Application.isPlaying) {
                Destroy(mf.sharedMesh);
            }
            else {
                DestroyImmediate(mf.sharedMesh);
            }
        }
        mf.sharedMesh = mesh;
    }

    void Update() {

        if (playCommand == Command.STOP) {
            return;
        }

        if (path == null) {
            return;
        }
        //Smoothing movement
        float speed = 1250f;
        // Displacement moves 1250 units per second along the curve, negative when playing
        // backward, and the clamp pins it to an exact end so the equality checks below can match.
        float speedScale = playCommand == Command.PLAY_BACKWARD ? -1 : 1;
        displacement += Time.deltaTime * speed * speedScale;
        displacement = Mathf.Clamp(displacement, 0f, path.GetLength());

        // check for dest
        if ( ( (playCommand == Command.PLAY_FORWARD) && (path.GetLength() == displacement) ) ||
             ( (playCommand == Command.PLAY_BACKWARD) && (displacement == 0f) ) ) {
            // Arrived!
            if (onReachedDest != null ) {
                // The callback runs before the stop, and playPos is still updated to the end point
                // in this frame.
                onReachedDest(GetDestNode());
            }
            playCommand = Command.STOP;
        }

        float offset = path.CalcOffsetAtDisplacement(displacement);
        // Averaging SmoothStep with the linear offset gives a milder ease that keeps 0 and 1
        // fixed, e.g. 0.25 becomes (0.15625 + 0.25)/2, about 0.203.
        offset = 0.5f*(Mathf.SmoothStep(0f, 1f, offset) + offset);
        playPos = path.CalcPositionAtOffset(offset);

    }
}

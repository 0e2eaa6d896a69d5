/*
 * Draws a dashed trail behind the goal block. StartTracking finds the child GamePlayBlock whose
 * IsGoalBlock is set, starts a fresh path and enables the component. From then on, LateUpdate
 * drops a markerPrefab instance each time the block has travelled far enough. Reset keeps the
 * current path as the previous one and destroys the one before it.
 */
using UnityEngine;

public class GameAnnotationPath : MonoBehaviour 
{
    public GameObject                   markerPrefab;
    public float                        markerLength;
    public float                        gapLength;

    private GamePlayBlock               block;
    private Transform                   blockTransform;

    private Vector3                     blockPosPrev = Vector3.zero;
    private Vector3                     spawnPosPrev = Vector3.zero;
    private float                       spawnLengthAccumulated;
    private float                       spawnLengthThreshold = 0.1f;
    
    private Transform                   pathRootTransform;
    private Transform                   pathPrevRootTransform;    

    // ============= UTILS ============= // 

    public void Reset()
    {
        if (null != pathPrevRootTransform)
        {
            Destroy(pathPrevRootTransform.gameObject);
        }
        
        pathPrevRootTransform = pathRootTransform;
        if (null != pathPrevRootTransform)
        {
            pathPrevRootTransform.name += " Prev";
        }
        
        GameObject pathCurrObject = new GameObject("Block Path");
        pathRootTransform = pathCurrObject.transform;
        pathRootTransform.parent = this.transform;
        pathRootTransform.position = Vector3.forward * 0.2f;
        
        if (null != blockTransform)
        {
            blockPosPrev = blockTransform.position;
            spawnPosPrev = blockPosPrev;
        }

        // The first marker appears after markerLength of travel. Later markers need gapLength plus
        // markerLength, which LateUpdate sets.
        spawnLengthThreshold = markerLength;
        spawnLengthAccumulated = 0.0f;
        
        enabled = false;
    }

    public void StartTracking()
    {
        if (null == blockTransform)
        {
            GamePlayBlock[] blocks = GetComponentsInChildren<GamePlayBlock>(true);
            // The search runs once and includes inactive children. A goal block must exist, or
            // block.transform throws.
            block = System.Array.Find<GamePlayBlock>( blocks, (GamePlayBlock b) => {return b.IsGoalBlock;} );
            blockTransform = block.transform;
        }

    	Reset();
        enabled = true;
    }
    
    public void StopTracking()
    {
        enabled = false;
    }
    
    // ============= UNITY CALLBACKS ============= // 
    
    void Awake ()
    {
        // The component stays disabled until StartTracking, because LateUpdate needs
        // blockTransform.
        enabled = false;
	}
	
	void LateUpdate ()
	{
	    Vector3 posCurr = blockTransform.position;
        Vector3 posDelta = posCurr - blockPosPrev;

        spawnLengthAccumulated += posDelta.magnitude;
        while (spawnLengthAccumulated >= spawnLengthThreshold)
        {
            // Moves the spawn point back along this frame's movement by the overshoot. For
            // example, with markerLength 0.5 and gapLength 0.25, a 1.0 move from the origin spawns
            // a marker at 0.5. That leaves 0.5 accumulated against the new 0.75 threshold, so the
            // loop stops.
            Vector3 spawnPos = posCurr - posDelta.normalized * (spawnLengthAccumulated - spawnLengthThreshold);
            Vector3 spawnDelta = (spawnPos - spawnPosPrev).normalized;
            // The marker is rotated about Z to face the direction from the previous marker in the
            // XY plane.
            float spawnAngle = Mathf.Atan2(spawnDelta.y, spawnDelta.x) * Mathf.Rad2Deg;
            Quaternion spawnRot = Quaternion.AngleAxis(spawnAngle, Vector3.forward);
            
            GameObject obj = (GameObject)Instantiate(markerPrefab, spawnPos, spawnRot);
            obj.transform.parent = pathRootTransform;

            spawnLengthAccumulated -= spawnLengthThreshold;
            spawnLengthThreshold = gapLength + markerLength;
            
            spawnPosPrev = spawnPos;
        }
        
        blockPosPrev = posCurr;
	}
}

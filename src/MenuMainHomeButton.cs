/*
 * Animates the main menu home button in and out through two shader thresholds and keeps its arrow
 * pointing at the parent's origin. SetVisible only sets target values; Update eases the current
 * values toward those targets each frame, writes them to a material shared by the button's
 * renderers, and enables the button only when it is fully shown.
 */
using UnityEngine;
using Soomla.Store;

//
// Component for the home button
//
public class MenuMainHomeButton : MonoBehaviour
{
    public UIButton button;
    public Transform arrow;
    public UILabel label;
    
    // Animation values for line marking that we want to come home
    private Transform xform;
    /// <summary>
    /// Copy of the first renderer's material, shared by every child renderer so that threshold
    /// changes affect only this button.
    /// </summary>
    private Material lineMaterial;
    /// <summary>
    /// Current values move toward the Desired ones; showing targets min 0 and max 1, hiding targets
    /// min 1 and max 1.
    /// </summary>
    private float lineThresholdMin;
    private float lineThresholdMinDesired;
    private float lineThresholdMax;
    private float lineThresholdMaxDesired;

    //
    // Sets the visibility
    //
    public void SetVisible(bool visible)
    {
        if (visible) {
            lineThresholdMinDesired = 0.0f;
            lineThresholdMaxDesired = 1.0f;
        } else {
            lineThresholdMinDesired = 1.0f;
            lineThresholdMaxDesired = 1.0f;
        }
    }

    //
    // Called on Unity object creation
    //
    void Awake()
    {
        xform = transform;
    }
    
    // Called on object start.
    void Start () {
        MeshRenderer[] lineList = GetComponentsInChildren<MeshRenderer>();
        // Requires at least one child MeshRenderer; all of them then use one new material
        // instance.
        lineMaterial = new Material(lineList[0].sharedMaterial);
        for (int i = 0; i < lineList.Length; i++) {
            lineList[i].sharedMaterial = lineMaterial;
        }

        lineThresholdMin = 0.0f;
        lineThresholdMinDesired = 0.0f;
        lineThresholdMax = 0.0f;
        lineThresholdMaxDesired = 0.0f;
    }
    
    // Called on Unity updates.
    void Update () {
        // Each value moves at most 2 per second, so a full sweep from 0 to 1 takes half a second.
        lineThresholdMin =
            Mathf.MoveTowards(lineThresholdMin, lineThresholdMinDesired, Time.deltaTime * 2.0f);
        lineThresholdMax =
            Mathf.MoveTowards(lineThresholdMax, lineThresholdMaxDesired, Time.deltaTime * 2.0f);

        lineMaterial.SetFloat("_ThresholdMin", lineThresholdMin);
        lineMaterial.SetFloat("_ThresholdMax", lineThresholdMax);

        // Once hidden, all four values drop back to 0, so the next SetVisible(true) grows max from
        // 0 to 1 instead of starting from the hidden state.
        if (lineThresholdMin == 1.0f) {
            lineThresholdMin = 0;
            lineThresholdMinDesired = 0;
            lineThresholdMax = 0;
            lineThresholdMaxDesired = 0;
        }
        
        // The button and its label respond only at min 0 and max 1, the fully shown state.
        button.enabled = (lineThresholdMin == 0) && (1 == lineThresholdMax);
        label.enabled = button.enabled;
    }
    
    // Called on Unity updates after all updates have been called.
    void LateUpdate()
    {
        // Direction from the button toward its parent's origin. Example: at local position (100,
        // 0) it is (-1, 0), which gives a rotation of 180 degrees about the z axis.
        Vector2 direction = Vector2.zero - (Vector2)xform.localPosition;
        direction.Normalize();
        float angleR = Mathf.Atan2(direction.y, direction.x);
        arrow.localRotation = Quaternion.AngleAxis(angleR * Mathf.Rad2Deg, Vector3.forward);
    }
}

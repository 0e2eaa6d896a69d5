/*
 * Serves as the base for menus whose visibility is a plain flag that MetaManager's LateUpdate
 * applies to the GameObject. Start looks up the manager and the UI camera, runs the OnStart hook,
 * then localizes the child labels.
 */
using UnityEngine;

public class MetaMenu : MonoBehaviour
{
    private bool visible = false;
    
    public void SetVisible(bool visible)
    {
        this.visible = visible;
    }
    
    public bool IsVisible()
    {
        return visible;
    }

    public virtual void OnVisibilityChanged()
    {
    }

    protected virtual void OnStart()
    {
    }

    public MetaManager metaManager {
        get;
        private set;
    }

    public Camera uiCamera;
    protected Transform uiCameraXform {
        get;
        private set;
    }
    protected Transform xform {
        get;
        private set;
    }
    void Awake()
    {
		xform = transform;
    }
    
	void Start()
    {
        metaManager = GameObject.FindObjectOfType<MetaManager>();
        if (null == uiCamera)
        {
            uiCamera = FindObjectOfType<UICamera>().camera;
        }
        uiCameraXform = uiCamera.transform;
        OnStart();
        // Runs after OnStart and includes inactive labels, so text assigned in OnStart is also
        // replaced whenever LocalizationManager reports that it needs localization.
        var labels = this.GetComponentsInChildren<UILabel>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            var label = labels[i];
            if (LocalizationManager.NeedsLocalization(label.text))
            {
                label.text = LocalizationManager.GetString(label.text);
            }
        }
    }
}

/*
 * Keeps the splash active only on mobile platforms other than Amazon Android, and in Start
 * localizes any child label text that needs it, inactive children included.
 */
using UnityEngine;

public class MenuSplash : MonoBehaviour {

    // Use this for initialization
    void Awake()
    {
        gameObject.SetActive( Utils.IsPlatformMobile() && !Utils.IsPlatformAndroidAmazon() );
    }

    void Start () 
    {
        foreach(UILabel label in GetComponentsInChildren<UILabel>(true))
        {
            if( LocalizationManager.NeedsLocalization( label.text  ) )
            {
                label.text = LocalizationManager.GetString(label.text);
            }
        }
    }
}

/*
 * Clicking a pin asks the parent GamePlayManager to remove the pin at this pin's position.
 */
using UnityEngine;

public class GamePin : MonoBehaviour
{
    private GamePlayManager                         gameManager;

    // ============= UNITY CALLBACKS ============= // 
    
	void Start ()
	{
	    gameManager = GetComponentInParent<GamePlayManager>();
	}
	
	void OnMouseUpAsButton()
	{
	    gameManager.RemovePin(transform.position);
	}
}

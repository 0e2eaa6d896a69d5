/*
 * Detects when the goal block settles inside this trigger. Entering the trigger sets the block as
 * the candidate and restarts the timer. Leaving the trigger, or moving off the active-blocks
 * layer, clears it. Update invokes OnGoal once the block's rigidbody sleeps or the block has
 * stayed more than 2 seconds. OnGoal must be assigned before a goal can occur.
 */
using UnityEngine;

public class GameGoal : MonoBehaviour
{
    public System.Action                    OnGoal;
    
    private GamePlayBlock                   goalBlock;
    private float                           timeInGoal;

    // ============= UNITY CALLBACKS ============= // 
    
    void OnTriggerEnter2D(Collider2D collision)
    {
        GamePlayBlock block = GetGoalBlock(collision.gameObject);        
        if (null != block)
        {
            SetGoalBlock(block);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        GamePlayBlock block = GetGoalBlock(collision.gameObject);        
        if (null != block)
        {
            SetGoalBlock(null);
        }
    }
    
    void FixedUpdate()
    {
        if (null != goalBlock && GameGlobal.layerBlocksActive != goalBlock.gameObject.layer)
        {
            SetGoalBlock(null);
        }
    }
    
    void Update()
    {
        if (null != goalBlock)
        {
            timeInGoal += Time.deltaTime;
            
            if (!goalBlock.IsRigidbodyAwake() || timeInGoal > 2)
            {
                OnGoal();
                // Clearing the candidate means OnGoal fires only once per entry.
                goalBlock = null;
            }
        }
    }

    // ============= UTILS ============= // 
    
    void SetGoalBlock(GamePlayBlock block)
    {
        timeInGoal = 0;
        goalBlock = block;
    }
    
    GamePlayBlock GetGoalBlock(GameObject obj)
    {
        // Only objects on this trigger's own layer can count as goal blocks.
        if (obj.layer != gameObject.layer)
        {
            return null;
        }
    
        GamePlayBlock block = obj.GetComponent<GamePlayBlock>();
        if (null == block)
        {
            return null;
        }

        return (block.IsGoalBlock) ? block : null;
    }
}

/*
 * Shared constants: layer indices and their bitmasks, resolved by name once at class
 * initialisation, plus the mouse button numbers for the play actions.
 */
using UnityEngine;

public class GameGlobal 
{
    /// <summary>
    /// The index form suits assigning GameObject.layer, and the mask form suits physics layer
    /// queries.
    /// </summary>
    public static readonly int                  layerBlocksActive = LayerMask.NameToLayer("GamePlay Blocks Active");
    public static readonly int                  layerBlocksActiveMask = LayerMask.GetMask("GamePlay Blocks Active");

    public static readonly int                  layerBlocksInactive = LayerMask.NameToLayer("GamePlay Blocks Inactive");
    public static readonly int                  layerBlocksInactiveMask = LayerMask.GetMask("GamePlay Blocks Inactive");

    public static readonly int                  layerPinTargets = LayerMask.NameToLayer("GamePlay Pin Targets");
    public static readonly int                  layerPinTargetsMask = LayerMask.GetMask("GamePlay Pin Targets");

    /// <summary>
    /// Mouse button indices for the play actions.
    /// </summary>
    public enum InputButton
    {
        /// <summary>
        /// Unity numbers mouse button 0 as left, 1 as right and 2 as middle.
        /// </summary>
        Nudge = 0,
        Add = 1,
        Remove = 2,
    }

}

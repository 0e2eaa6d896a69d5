/*
 * Marks a point on a block where a pin target is created.
 */
using UnityEngine;

public class GamePinTargetPlaceholder : MonoBehaviour
{
}

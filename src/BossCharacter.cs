using UnityEngine;

/// <summary>
/// The pilot left in the 2D boss's wreck; Boss2D shows it on the boss's face once the canopy is
/// gone.
/// </summary>
public class BossCharacter : MonoBehaviour
{
}

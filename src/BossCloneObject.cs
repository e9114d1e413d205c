using UnityEngine;

/// <summary>
/// Copy of the 2D boss on a neighbouring face; its colliders follow the copy's visibility.
/// </summary>
public class BossCloneObject : MonoBehaviour
{
    public void setCollidersEnabled(bool enabled)
    {
        // The boss is made of several parts, each with its own collider.
        Collider2D[] colliders = gameObject.GetComponentsInChildren<Collider2D>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = enabled;
        }
    }
}

using UnityEngine;

/// <summary>
/// Marks a crusher tile, which acts by itself, so Face does not mirror it onto the neighbouring
/// faces.
/// </summary>
public class Crusher : MonoBehaviour
{
}

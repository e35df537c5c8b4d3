using UnityEngine;

/// <summary>
/// On a level piece: its IDs and its outline in its own right/up coordinates.
/// </summary>
public class EnvInfo : MonoBehaviour
{
    public int ID = 0;
    public int IDDestination = 0;
    public Vector2[] Poly = null;
}

using UnityEngine;

/// <summary>
/// On a collectable: false hides it, true shows it again.
/// </summary>
public class Bonus : MonoBehaviour
{
    public bool Visible
    {
        get { return gameObject.active; }
        set { gameObject.SetActiveRecursively(value); }
    }
}

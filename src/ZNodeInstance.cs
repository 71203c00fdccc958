using UnityEngine;

/// <summary>
/// Links a scene object back to the world node it was built from.
/// </summary>
public class ZNodeInstance : MonoBehaviour
{
    public ZNode zNode;
}

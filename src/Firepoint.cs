using UnityEngine;

/// <summary>
/// A bone that a weapon fires from: the gun transform shots leave from, the part it belongs to,
/// the owning unit and the sounds playing there.
/// </summary>
public class Firepoint : MonoBehaviour
{
    public UnitEntity owner;
    public Critical.MechPart part;

    Transform _gun;
    /// <summary>
    /// The muzzle: a child at the fire point's own place, which aiming may turn freely.
    /// </summary>
    public Transform gun
    {
        get
        {
            if (_gun == null)
            {
                _gun = new GameObject("gun").transform;
                _gun.SetParent(transform, false);
            }
            return _gun;
        }
    }

    /// <summary>
    /// Tracks the sounds playing at this fire point.
    /// </summary>
    public AudioTool audioManager;

    void Awake()
    {
        audioManager = GetComponent<AudioTool>();
        if (audioManager == null)
            audioManager = gameObject.AddComponent<AudioTool>();
    }

    /// <summary>
    /// Without a definition, every bone whose name starts with "fire" under root becomes a fire
    /// point of the unit.
    /// </summary>
    public static void RecursiveSearch(Transform root, UnitEntity owner)
    {
        foreach (Transform child in root)
        {
            if (child.name.ToLowerInvariant().StartsWith("fire") && child.GetComponent<Firepoint>() == null)
                child.gameObject.AddComponent<Firepoint>().owner = owner;
            RecursiveSearch(child, owner);
        }
    }
}

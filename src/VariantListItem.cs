using UnityEngine;

/// <summary>
/// A row of the mech lab's variant list: the variant it stands for (swapped for the restored copy
/// when edits are discarded).
/// </summary>
public class VariantListItem : MonoBehaviour
{
    public Variant myVariant;
}

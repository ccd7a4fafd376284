using UnityEngine;

/// <summary>
/// The game's sprite mask (not UnityEngine.SpriteMask): holds the mask materials whose shader clips a sprite to the
/// cup or machine shape; sprites to clip take maskMaterials[0].
/// </summary>
public class SpriteMask : MonoBehaviour
{
    public Material[] maskMaterials;
}

using UnityEngine;

/// <summary>
/// The marker quad of a surface location.
/// </summary>
public class SimpleSprite : ConstSprite {
}

using UnityEngine;

/// <summary>
/// Gem highlight loaded onto the Wrestle Board.
/// </summary>
public class GemHighlight : MonoBehaviour
{
}

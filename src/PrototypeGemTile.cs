using UnityEngine;

/// <summary>
/// Holds a tile's board position and gem type; row and col are set by the puzzle board.
/// </summary>
public class PrototypeGemTile : MonoBehaviour {

    public int row;
    public int col;
    public ProtoGemEnum GemType;
    public Sprite ImageSprite;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}

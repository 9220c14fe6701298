/*
 * Holds the slot and allPlayersIndex passed to Init, kept out of Unity serialization.
 */
using UnityEngine;

public class PartnerAbilityIcon : MonoBehaviour
{
  [System.NonSerialized]
  public int      allPlayersIndex = 0;

  [System.NonSerialized]
  public int      Slot = -1;

  public void Init( int slot, int allPlayersIndex )
  {
    this.Slot = slot;
    this.allPlayersIndex = allPlayersIndex;
  }
}

/*
 * Empty MonoBehaviour: it declares no members and does nothing by itself.
 */
using UnityEngine;

public class PVEMapPath : MonoBehaviour
{
}

/*
 * Empty MonoBehaviour base shared by the currency purchase tiles.
 */
using UnityEngine;

public class CurrencyPurchaseTile : MonoBehaviour {
	

}

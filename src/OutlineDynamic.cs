/*
 * A subclass of the UI Outline effect that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class OutlineDynamic : Outline
{
    
}

/*
 * Declares a class with no members or behavior.
 */
using UnityEngine;
using MisaFen;

public class PVPTabGroups
{
}

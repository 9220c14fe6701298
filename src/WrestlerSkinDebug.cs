/*
 * Serializable skin debug record; the constructor stores the id in SS.
 */
using System;

[Serializable]
public class WrestlerSkinDebug
{
    public string SS;
    public string Skin;
    public string SelectedAbilities;
    public WrestlerSkinDebug(string _id)
    {
        SS = _id;
    }
}

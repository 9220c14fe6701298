/*
 * One row of RPS data. Populate fills the ID, the StrongAgainst string and the damage bonus
 * percentage, with empty or 0 when a key is missing; the private setters leave Populate as this
 * class's only writer.
 */
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public class RPSData : LoadableData
{
    public string StrongAgainst
    {
        get;
        private set;
    }
    public float DamageBonusPercent
    {
        get;
        private set;
    }
    public RPSData() : base()
    {

    }

    public override void Populate(Dictionary<string, object> dict)
    {
        ID = TFUtils.LoadString(dict, "ID", string.Empty);
        StrongAgainst = TFUtils.LoadString(dict, "StrongAgainst", string.Empty);
        DamageBonusPercent = TFUtils.LoadFloat(dict, "DamageBonusPercent", 0.0f);
    }
}

/*
 * Describes one animation event record (indices, names, a damage fraction and flags), filled from
 * a key/value dictionary and then read through getters only. AnimationEventDataManager ties this
 * record type to a JSON blueprint file, which the generic DataManager base uses as the source for
 * these records.
 */
using System.Collections.Generic;
using MisaFen;
using UnityEngine;

public class AnimationEventData : LoadableData
{    
    /// <summary>
    /// These fields are written only in Populate, and outside code reads them through the getters
    /// below, so a record changes only when it is populated again.
    /// </summary>
    private int _ID_Index;
    private int _Sound_Index;
    private int _VFX_Index;
    private string _VFX_BoneName; 
    private float _Damage_Percent;
    private string _Facial_Anim;
	private bool _Anim_Finished;
	private bool _RopeFade_Enabled;
	private bool _RopeFade_Disabled;
	private bool _Prop_Enabled;
	private bool _Prop_Disabled;
    private bool _Suspend_Camera;

    private bool _Skip_Anim;
    private bool _Skip_Ring;

    public int IDIndex { get { return _ID_Index; } }
    public int SoundIndex { get { return _Sound_Index; } }
    public int VFXIndex { get { return _VFX_Index; } }
    public string VFXBoneName { get { return _VFX_BoneName; } }
    public float DamagePercent { get { return _Damage_Percent; } }
    public string FacialAnim { get { return _Facial_Anim; } }
    public bool AnimFinished { get { return _Anim_Finished; } }
    public bool RopeFadeEnabled { get { return _RopeFade_Enabled; } }
    public bool RopeFadeDisabled { get { return _RopeFade_Disabled; } }
	public bool PropEnabled { get { return _Prop_Enabled; } }
	public bool PropDisabled { get { return _Prop_Disabled; } }
    public bool SuspendCamera { get { return _Suspend_Camera; } }
    public bool SkipAnim { get { return _Skip_Anim; } }
    public bool SkipRing { get { return _Skip_Ring; } }

    /// <summary>
    /// Populates the data from a Dictionary.
    /// This data is sourced from the server or cache.
    /// </summary>
    public override void Populate(Dictionary<string, object> dict)
    {
        // ID is declared on the LoadableData base; if the entry is missing it becomes an empty
        // string.
        ID = TFUtils.LoadString(dict, "ID", string.Empty);

        // A missing index entry defaults to -1, a missing string to empty, DamagePercent to 0 and
        // each flag to false, so a sparse row still yields a complete record.
        _ID_Index = TFUtils.LoadInt(dict, "IDIndex", -1);
        _Sound_Index = TFUtils.LoadInt(dict, "SoundIndex", -1);
        _VFX_Index = TFUtils.LoadInt(dict, "VFXIndex", -1);
        _VFX_BoneName = TFUtils.LoadString(dict, "VFXBoneName", string.Empty);
        _Damage_Percent = TFUtils.LoadFloat(dict, "DamagePercent", 0);
        _Facial_Anim = TFUtils.LoadString(dict, "FacialAnim", string.Empty);
        _Anim_Finished = TFUtils.LoadBool(dict, "AnimFinished", false);
        _RopeFade_Enabled = TFUtils.LoadBool(dict, "RopeFadeEnabled", false);
		_RopeFade_Disabled = TFUtils.LoadBool(dict, "RopeFadeDisabled", false);
		_Prop_Enabled = TFUtils.LoadBool(dict, "PropEnabled", false);
		_Prop_Disabled = TFUtils.LoadBool(dict, "PropDisabled", false);
        _Suspend_Camera = TFUtils.LoadBool(dict, "SuspendCamera", false);

        _Skip_Anim = TFUtils.LoadBool(dict, "SkipAnim", false);
        _Skip_Ring = TFUtils.LoadBool(dict, "SkipRing", false);
    }
}

public class AnimationEventDataManager : DataManager<AnimationEventDataManager, AnimationEventData>
{
    protected override string BuildFilePath()
    {
        // Path.Combine joins the parts with the platform separator, so on Unix-style platforms
        // this gives Blueprints/db_AnimationEvent.json.
        return System.IO.Path.Combine("Blueprints", "db_AnimationEvent.json");
    }
}

/*
 * Holds the battle scene's effect prefabs and spawns them by list index, by trigger name, or by
 * loading a path under VFX through the resource manager. Awake passes each prefab reference
 * through the prefab manager before use. A static boost level, set from base and boosted damage,
 * picks the damage label, font size and gem-match prefab variant and scales the board shake.
 */
using System. Collections.Generic;
using UnityEngine;
using MisaFen;

// VFX stuff
[System.Serializable]
public class SharedVFX_List
{
    public string VFX_Trigger_Name;
    public GameObject VFX_Prefab;
}

/// <summary>
/// Controller class for managing all VFX resources for the battle scene </summary>
public class VFXManager : MisaFen.Singleton<VFXManager> {
    // Behavior settings
    public float ShakeAmt = 1f;
    public float ShakeTime = 0.3f;

    // Shared VFX
    public SharedVFX_List[] shared_vfx_list;

    public GameObject[] vfx_list;
    public GameObject vfx_damage_label;

    // BOOST LEVEL VARIATIONS
    [Header("--Boost Level Variations")]
    //VFX
    public GameObject[] CharacterDamageLabels;
    public int[] TextSizeBoostLevel;
    //VFX
    public GameObject[] GemMatchPrefabs;
    //Sprites
    public Sprite[] GemMatchSprites;//   re-order sprite assets to match Gem types

    /// <summary>
    /// Static, so it is shared by every instance and kept across scenes. Its values 0 to 2 index
    /// TextSizeBoostLevel, CharacterDamageLabels and GemMatchPrefabs, which therefore need three
    /// entries each.
    /// </summary>
    public static int BoostLevel;

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < vfx_list.Length; i++)
        {
            // Each reference is replaced by FixPrefab's result, and anything that isn't a
            // GameObject becomes null through the as cast.
            vfx_list[i] = LORNETIAPrefabManager.Instance.FixPrefab(vfx_list[i], true) as GameObject;
        }

        vfx_damage_label = LORNETIAPrefabManager.Instance.FixPrefab(vfx_damage_label, true) as GameObject;

        for (int i = 0; i < CharacterDamageLabels.Length; i++)
        {
            CharacterDamageLabels[i] = LORNETIAPrefabManager.Instance.FixPrefab(CharacterDamageLabels[i], true) as GameObject;
        }

        for (int i = 0; i < GemMatchPrefabs.Length; i++)
        {
            GemMatchPrefabs[i] = LORNETIAPrefabManager.Instance.FixPrefab(GemMatchPrefabs[i], true) as GameObject;
        }

    }

    public int GetBoostLevelFontSize()
    {
        return TextSizeBoostLevel[BoostLevel];
    }

    public GameObject GetBoostLevelDamageLabel()
    {
        return CharacterDamageLabels[BoostLevel];
    }

    public void SetBoostLevel(int _baseDamage =-1, int _boostedDamage=-1)
    {
        // Starts at 1, so a call without a base damage resets to the middle variant. Base 10 with
        // boosted 15 gives 2, base 10 with boosted 8 gives 0, and equal damage stays at 1.
        BoostLevel = 1;

        if(_baseDamage == -1)
        {
            return;
        }

        if((_boostedDamage - _baseDamage) > 0)
        {
            BoostLevel = 2;
        }
        else if((_boostedDamage - _baseDamage) < 0)
        {
            BoostLevel = 0;
        }

    }

    public Sprite GetGemMatchSprite(GemType _type)
    {
        int _gemTypeIndex = Singleton<SharedSpritesHolder>.Instance.GetGemTypeIndex(_type);

        Sprite _spriteToUse = GemMatchSprites[_gemTypeIndex];
        return _spriteToUse;
    }

    public Color GetGemColor(GemType _type)
    {
        return Singleton<SharedSpritesHolder>.Instance.GetGemColor(_type);
    }

    public GameObject BoostLevelGemMatch(GemType _type)
    {
        Sprite _spriteToUse = GetGemMatchSprite(_type);

        Color _color = Singleton<SharedSpritesHolder>.Instance.GetGemColor(_type);
        // Spawned with no parent through ParticleCanvasController, and the first Image among its
        // children gets the gem sprite and colour.
        GameObject _fxObj = Singleton<ParticleCanvasController>.Instance.SpawnVFX(GemMatchPrefabs[BoostLevel], null);
        
        UnityEngine.UI.Image _spriteObj = _fxObj.GetComponentInChildren<UnityEngine.UI.Image>();
        _spriteObj.sprite = _spriteToUse;
        _spriteObj.color = _color;

        // The shake scales with the current boost level, so level 0 gives no movement.
        ShakeBoard(BoostLevel);

        SetColorOnParticle(_fxObj, _type);

        return _fxObj;
    }

    public void SetColorOnParticle(GameObject _fxObj, GemType _type)
    {
        // Includes inactive children. Only systems on objects whose names begin with GemColor are
        // tinted, and they get the gem's FX colour rather than its base colour.
        ParticleSystem[] particleSystems = _fxObj.GetComponentsInChildren<ParticleSystem>(true);
        Color _fXColor = Singleton<SharedSpritesHolder>.Instance.GetGemFXColor(_type);
        foreach (ParticleSystem _ps in particleSystems)
        {
            if (_ps.gameObject.name.StartsWith("GemColor"))
            {
                ParticleSystem.MainModule _main = _ps.main;
                _main.startColor = _fXColor;
            }
        }
    }

    // Function to Shake Board, takes in boost level
    public void ShakeBoard(int _boostLevel)
    {
        GameObject _gameBoard = PZGameBoard.Instance.gameObject;
        // The shake extent is ShakeAmt times the level on each axis: with ShakeAmt 1 and level 2,
        // the board shakes up to 2 units per axis for ShakeTime seconds.
        iTween.ShakePosition(_gameBoard, Vector3.one * ShakeAmt * _boostLevel, ShakeTime);
    }

    public GameObject PlayVFX(int index, Vector3 pos, Quaternion rotation)
    {
        GameObject vfx_inst;
        // Returns null for an index past the end of the list or for an empty slot.
        if( vfx_list.Length > index && vfx_list[index] != null)
        {
            vfx_inst = Object.Instantiate(vfx_list[index], pos, Quaternion.identity);
        }
        else
        {
            vfx_inst = null;
        }
        return vfx_inst;
    }

    public GameObject PlaySharedVFX(string vfx_trigger_name, Transform transform)
    {
        GameObject vfx_inst = null;

        // The first entry whose name matches exactly is spawned at the transform's position and
        // rotation; the method returns null when no entry matches.
        foreach (SharedVFX_List list in shared_vfx_list)
        {
            if (vfx_trigger_name == list.VFX_Trigger_Name)
            {
                vfx_inst = Object.Instantiate(list.VFX_Prefab, transform.position, transform.rotation);
                return vfx_inst;
            }
            else
                vfx_inst = null;
        }
        return vfx_inst;
    }

    public GameObject PlayVFX(string vfx_name, Vector3 pos, Quaternion rotation)
    {
        GameObject vfx_inst = null;

        // Try to load resource from asset bundle
        GameObject vfx = LORNETIAResourceManager.Instance.LoadResource("VFX/" + vfx_name) as GameObject;

        // The result is null when the load returns nothing or returns something other than a
        // GameObject.
        if (vfx != null)
        {
            vfx_inst = Object.Instantiate(vfx, pos, Quaternion.identity);
        }

        vfx = null;

        return vfx_inst;
    }

}

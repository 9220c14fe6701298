/*
 * Holds one map template row. Populate copies the template ID into the inherited ID, along with
 * the raw map node JSON, a background theme and twelve opponent strings. Read-only properties
 * expose those fields.
 */
using System.Collections.Generic;
using MisaFen;

public class FightCardMapData : LoadableData
{
    /// <summary>
    /// Same value as ID, filled from the MapTemplateID key.
    /// </summary>
    public string MapTemplateID
    {
        get
        {
            return ID;
        }
    }

    /// <summary>
    /// Raw JSON text, not parsed in this class.
    /// </summary>
    public string MapNodeJson
    {
        get
        {
            return _MapNodeJson;
        }
    }
    private string _MapNodeJson;

    public string BGTheme
    {
        get
        {
            return _BGTheme;
        }
    }
    private string _BGTheme;
    /// <summary>
    /// Opponent1 to Opponent12 are fixed fields with no list form, so another opponent needs a new
    /// field, property and key.
    /// </summary>
    public string Opponent1
    {
        get
        {
            return _Opponent1;
        }
    }
    private string _Opponent1;

    public string Opponent2
    {
        get
        {
            return _Opponent2;
        }
    }
    private string _Opponent2;

    public string Opponent3
    {
        get
        {
            return _Opponent3;
        }
    }
    private string _Opponent3;

    public string Opponent4
    {
        get
        {
            return _Opponent4;
        }
    }
    private string _Opponent4;

    public string Opponent5
    {
        get
        {
            return _Opponent5;
        }
    }
    private string _Opponent5;

    public string Opponent6
    {
        get
        {
            return _Opponent6;
        }
    }
    private string _Opponent6;

    public string Opponent7
    {
        get
        {
            return _Opponent7;
        }
    }
    private string _Opponent7;

    public string Opponent8
    {
        get
        {
            return _Opponent8;
        }
    }
    private string _Opponent8;

    public string Opponent9
    {
        get
        {
            return _Opponent9;
        }
    }
    private string _Opponent9;

    public string Opponent10
    {
        get
        {
            return _Opponent10;
        }
    }
    private string _Opponent10;

    public string Opponent11
    {
        get
        {
            return _Opponent11;
        }
    }
    private string _Opponent11;

    public string Opponent12
    {
        get
        {
            return _Opponent12;
        }
    }
    private string _Opponent12;

    /// <summary>
    /// Overwrites every field. The opponent keys carry an underscore (Opponent_1 to Opponent_12);
    /// the properties do not.
    /// </summary>
    public override void Populate(Dictionary<string, object> paramsDict)
    {
        ID = TFUtils.LoadString(paramsDict, "MapTemplateID");
        _MapNodeJson = TFUtils.LoadString(paramsDict, "MapNodeJson");
        _BGTheme = TFUtils.LoadString(paramsDict, "BGTheme");
        _Opponent1 = TFUtils.LoadString(paramsDict, "Opponent_1");
        _Opponent2 = TFUtils.LoadString(paramsDict, "Opponent_2");
        _Opponent3 = TFUtils.LoadString(paramsDict, "Opponent_3");
        _Opponent4 = TFUtils.LoadString(paramsDict, "Opponent_4");
        _Opponent5 = TFUtils.LoadString(paramsDict, "Opponent_5");
        _Opponent6 = TFUtils.LoadString(paramsDict, "Opponent_6");
        _Opponent7 = TFUtils.LoadString(paramsDict, "Opponent_7");
        _Opponent8 = TFUtils.LoadString(paramsDict, "Opponent_8");
        _Opponent9 = TFUtils.LoadString(paramsDict, "Opponent_9");
        _Opponent10 = TFUtils.LoadString(paramsDict, "Opponent_10");
        _Opponent11 = TFUtils.LoadString(paramsDict, "Opponent_11");
        _Opponent12 = TFUtils.LoadString(paramsDict, "Opponent_12");
    }
}

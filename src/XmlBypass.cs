/*
 * Static helpers that read numbers, strings and booleans from XML nodes and attributes with
 * fallbacks, and load an XmlDocument from a string.
 */
using System.IO;
using System.Xml;

// =============================================================================================================================
//  XML DATA
// =============================================================================================================================

public static class XmlBypass
{
    // -------------------------------------------------------------------------------------------------------------------------------
    #region Extension Functions

    // PARSING

    public static float GetFloat( XmlAttribute attrib )
    {
        return GetFloat( attrib, 0.0f );
    }

    public static float GetFloat( XmlAttribute attrib, float _default = 0.0f )
    {
        // The returned value is whatever TryParse writes: the parsed number, or 0 when the
        // attribute is null or its text does not parse.
        float.TryParse( (attrib != null) ? attrib.InnerText : "0", out _default );
        return _default;
    }

    // NODES

    public static string GetString( this XmlNode node, string _default = "" ){ return (node != null) ? node.InnerText : _default; }
    /// <summary>
    /// The int and float node readers work the same way: a null node reads as "0", and text that
    /// doesn't parse yields 0. GetString returns _default only for a null node.
    /// </summary>
    public static int GetInt( this XmlNode node, int _default = 0 ) { int.TryParse( (node != null) ? node.InnerText : "0", out _default ); return _default; }
    public static float GetFloat( this XmlNode node, float _default = 0 ) { float.TryParse( (node != null) ? node.InnerText : "0", out _default ); return _default; }
    /// <summary>
    /// Numeric text counts as true when non-zero. Otherwise yes/true and no/false are matched
    /// case-insensitively, and anything else returns _default. A null node reads as "0", which
    /// gives false.
    /// </summary>
    public static bool GetBoolean( this XmlNode node, bool _default = false ) { string sBool = (node != null) ? node.InnerText : "0"; int iBool = 0; if ( int.TryParse( sBool, out iBool ) ) { return iBool != 0; } else { switch ( sBool.ToLower() ) { case "yes": case "true": _default = true; break; case "no": case "false": _default = false; break; } } return _default; }

    #endregion
    // -------------------------------------------------------------------------------------------------------------------------------
    #region Loading

    public static XmlDocument ParseString( string xml )
    {
        XmlDocument XmlDoc = new XmlDocument();
        // With no resolver, external DTDs and entities referenced by the XML are not fetched
        // during Load.
        XmlDoc.XmlResolver = null;
        XmlDoc.Load( new StringReader( xml ) );
        return XmlDoc;
    }


    #endregion
    // -------------------------------------------------------------------------------------------------------------------------------
}

/*
 * Wraps a key-to-text dictionary and returns the translation for a key, or the key itself when the
 * dictionary has no entry for it.
 */
using System.Collections.Generic;
using TickApi;
using JsonFx.Json;
using System.Xml.Serialization;

public class LanguageData
{
    private Dictionary<string, string> _data;

    public LanguageData( Dictionary<string, string> data )
    {
        _data = data;
    }

    public string Translate( string key )
    {
        return _data.ContainsKey( key ) ? _data[key] : key;
    }
}

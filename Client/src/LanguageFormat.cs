/*
 * Holds a translation key plus format arguments and builds the displayed text on demand. It
 * translates the key through LanguageManager and then fills the placeholders with string.Format.
 * Arguments are resolved in a nested way: LanguageFormat values render with the same uppercase
 * flag, strings are translated unless wrapped in square brackets, and all other values pass
 * through unchanged.
 */
using UnityEngine;

public class LanguageFormat
{
    private string _key;
    private object[] _values;

    public LanguageFormat( string key, params object[] values )
    {
        _key = key;
        _values = values;
    }

    public virtual string FormattedString( bool uppercase )
    {
        // A null key returns null without any translation or formatting.
        if( _key != null )
        {
            string text = LanguageManager.Translate( _key );
            if( uppercase )
            {
                text = UppercasedString(text);
            }

            if( _values != null && _values.Length > 0 )
            {
                object[] formattedValues = new object[_values.Length];

                for( int i = 0; i < _values.Length; ++i )
                {
                    object value = _values[i];

                    if( value is LanguageFormat )
                    {
                        formattedValues[i] = ( _values[i] as LanguageFormat ).FormattedString( uppercase );
                    }
                    else if( value is string )
                    {
                        string stringValue = value as string;
                        // A string such as "[42]" is passed through with its brackets and is not
                        // uppercased; an empty string still goes through Translate.
                        bool dontTranslate = stringValue.Length > 0 && stringValue[0] == '[' && stringValue[stringValue.Length - 1] == ']';

                        if( !dontTranslate )
                        {
                            stringValue = LanguageManager.Translate( _values[i] as string );

                            if( uppercase )
                            {
                                stringValue = UppercasedString( stringValue );
                            }
                        }

                        formattedValues[i] = stringValue;
                    }
                    else
                    {
                        formattedValues[i] = _values[i];
                    }
                }

                // Placeholders such as {0} in the translated text receive the resolved arguments
                // in order.
                return string.Format( text, formattedValues );
            }

            return text;
        }

        return _key;
    }

    public override string ToString()
    {
        return FormattedString(false);
    }

    static private string UppercasedString(string input)
    {
        if ( string.IsNullOrEmpty(input) )
        {
            return input;
        }

        if( Preferences.SelectedLanguage == Preferences.Language.Turkish )
        {
            input = input.Replace("i", "İ");
            input = input.Replace("ı", "I");
        }

        return input.ToUpper();
    }
}

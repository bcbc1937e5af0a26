/*
 * A scene component that owns the active language table and plugs it into UILabel. Awake stores
 * the instance, installs the label format and font callbacks, and loads a language. Start
 * subscribes to preference and config changes so that later changes trigger reloads. Each load
 * prefers language text from the config system and falls back to a JSON resource named after the
 * selected language. After every load, all labels under each UIRoot are refreshed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using System.IO;

public class LanguageManager : MonoBehaviour
{
    private static LanguageManager _instance;

    private LanguageData _activeLanguageData;

    [SerializeField]
    private UIFont[] _latinFonts;

    [SerializeField]
    private UIFont[] _cryillicFonts;

    /// <summary>
    /// Null until an instance has run Awake; Translate then returns keys unchanged.
    /// </summary>
    private static LanguageData _activeLanguage { get { return _instance != null ? _instance._activeLanguageData : null; } }

    public static string Translate( string key )
    {
        // The order of checks matters: with no language loaded, a null or empty key is returned as
        // is; once a language is loaded, it becomes an empty string.
        if( _activeLanguage == null )
        {
            return key;
        }
        else if( string.IsNullOrEmpty(key) )
        {
            return string.Empty;
        }
        else
        {
            return _activeLanguage.Translate( key );
        }
    }

    public static UIFont ActiveFont( UILabel.FontStyle style )
    {
        UIFont font = null;
        // The font arrays are indexed by the style enum's integer value, and a style past the end
        // of the array yields null.
        int styleIndex = (int)style;

        if( _instance != null )
        {
            // Russian uses the Cyrillic set, and every other language uses the Latin set.
            if( Preferences.SelectedLanguage == Preferences.Language.Russian )
            {
                if( styleIndex < _instance._cryillicFonts.Length )
                {
                    font = _instance._cryillicFonts[ styleIndex ];
                }
            }
            else if( styleIndex < _instance._latinFonts.Length )
            {
                font = _instance._latinFonts[ styleIndex ];
            }
        }

        return font;
    }

    protected virtual void Awake()
    {
        _instance = this;
        // These delegates let UILabel create, render and pick fonts for LanguageFormat objects
        // through static hooks.
        UILabel.NewFormat = (key, args) => new LanguageFormat(key, args);
        UILabel.Formatter = (format, uppercase) => ((LanguageFormat)format).FormattedString(uppercase);
        UILabel.FontFor = ActiveFont;
        SelectLanguage();
    }

    protected virtual void Start()
    {
        // Subscribed here and removed in OnDestroy so that a destroyed manager receives no events.
        Preferences.SelectedLanguageChanged += HandleSelectedLanguageChanged;
        ConfigManager.ConfigChanged += HandleConfigChanged;
    }

    protected virtual void OnDestroy()
    {
        Preferences.SelectedLanguageChanged -= HandleSelectedLanguageChanged;
        ConfigManager.ConfigChanged -= HandleConfigChanged;
    }

    private void HandleSelectedLanguageChanged( Preferences.Language language )
    {
        SelectLanguage();
        // Besides reloading, a GetVersions config request is sent over the game socket.
        GameSocket.Send( RequestFactory.CreateConfigRequest( TickApi.TickConfig.FunctionEnum.GetVersions ) );
    }

    private void HandleConfigChanged( List<ConfigKey> changedConfigs )
    {
        // Reloads only when the active language's config key is among the changed keys.
        if( changedConfigs == null || changedConfigs.Count == 0) { return; }

        if( changedConfigs.Contains( ConfigManager.GetActiveLanguageConfig() ) )
        {
            SelectLanguage();
        }
    }

    private void SelectLanguage()
    {
        ConfigValue configValue = ConfigManager.GetConfig( ConfigManager.GetActiveLanguageConfig() );
        string rawData = null;

        if( configValue != null && configValue.Value != null )
        {
            // A config value that is not a string leaves rawData null, so the previously loaded
            // table stays active.
            rawData = configValue.Value as string;
        }
        else //default to local load
        {
            TextAsset asset = Resources.Load( "Languages/" + Preferences.SelectedLanguage.ToString() ) as TextAsset;

            if( asset != null )
            {
                rawData = asset.text;
            }
        }

        if( rawData != null )
        {
            using( TextReader reader = new StringReader( rawData ) )
            {
                JsonReader jsReader = new JsonReader( reader );
                // The JSON must be a flat object mapping string keys to string values; when no
                // data was found, the old table is kept but labels are still refreshed.
                _activeLanguageData = new LanguageData(jsReader.Deserialize<Dictionary<string, string>>());
            }
        }

        RefreshLabels();
    }

    private void RefreshLabels()
    {
        if( UIRoot.list.Count > 0 )
        {
            foreach( UIRoot root in UIRoot.list )
            {
                // Passing true includes inactive labels, so hidden labels also pick up the new
                // font and text.
                UILabel[] labels = root.GetComponentsInChildren<UILabel>( true );

                for( int i = 0; i < labels.Length; ++i )
                {
                    labels[ i ].UpdateFont();
                    labels[ i ].UpdateDisplay();
                }
            }
        }
    }
}

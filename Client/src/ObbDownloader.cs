using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Polls the expansion file state every GUI pass and starts one download when the main OBB is
/// missing, then loads the start scene once it appears.
/// </summary>
public class ObbDownloader : MonoBehaviour
{
    private string _expansionPath;
    private string _mainPath;
    private bool _downloading = false;

    void OnGUI()
    {
        // Trigger the download
        if (!Preferences.NeedOBB) return;

        if (!GooglePlayDownloader.RunningOnAndroid())
        {
            return;
        }

        _expansionPath = GooglePlayDownloader.GetExpansionFilePath();
        _mainPath = GooglePlayDownloader.GetMainOBBPath(_expansionPath);

        // A null expansion path means external storage cannot be read, so no download is attempted
        // and only the label is shown.
        if (_expansionPath == null)
        {
            GUI.Label(new Rect(10, 10, Screen.width-10, 20), "External storage is not available!");
        }
        else if (!_downloading && _mainPath == null)
        {
            // Set before FetchOBB so later OnGUI passes in the same frame do not start a second
            // download.
            _downloading = true;
            GooglePlayDownloader.FetchOBB();
            StartCoroutine(DoFinishDownloading());
        }
    }

    IEnumerator DoLoadGame()
    {
        // Checks every half second; _mainPath is refreshed by OnGUI, so this loop ends only once
        // the downloaded OBB is found.
        do
        {
            yield return new WaitForSeconds(0.5f);
        }
        while (_mainPath == null);
        Preferences.NeedOBB = false;
        LoadGame();
    }

    IEnumerator DoFinishDownloading()
    {
        // This is kind of silly, but we wait a little bit of time until OnGUI has definitely triggered
        // the download process, so that _downloading is actually true if it was going to trigger.
        // It should only be true here if something went wrong.
        yield return new WaitForSeconds(1.0f);
        // Clearing the flag lets OnGUI retry the download if the main OBB still has not appeared.
        _downloading = false;
    }

    void LoadGame()
    {
        StopAllCoroutines();
        Application.LoadLevel("StartScene");
    }

    void Start()
    {
        if (Preferences.NeedOBB)
        {
            StartCoroutine(DoLoadGame());
        }
        else
        {
            LoadGame();
        }
    }
}

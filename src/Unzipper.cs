/*
 * Unpacks a downloaded zip into a folder while updating VersionChecker's loading text and slider.
 * Unzip is the entry point: it checks that the archive exists, then runs the shell-based
 * extraction as a coroutine on the singleton, so an Unzipper must have run Awake first.
 * ExtractFile instead extracts entry by entry with Ionic.Zip, filling the second half of the
 * slider.
 */
using System.Collections;
using Ionic.Zip;
using UnityEngine;
using SunCubeStudio.Localization;
using TMPro;
using System.IO;

public class Unzipper : MonoBehaviour {
    public static Unzipper Instance { get; private set; }

    void Awake() {
        Instance = this;
    }

    public static IEnumerator Unzip(string zipToUnpack, string unpackDirectory) {
        if (!File.Exists(zipToUnpack)) {
            // A missing archive ends quietly without touching the UI, so the caller carries on as
            // if extraction had finished.
            yield break;
        }
        yield return Instance.StartCoroutine(DecompressWithTerminal(zipToUnpack, unpackDirectory));
    }

    static void DecompressAllTogether(string zipToUnpack, string unpackDirectory) {
        Directory.CreateDirectory(unpackDirectory);
        VersionChecker.Instance.LoadingText.text = LocalizationService.Instance.GetTextByKey("txtShuffling");
        ZipUtil.Unzip(zipToUnpack, unpackDirectory);
        VersionChecker._Slider.value = 1;
    }

    public static IEnumerator DecompressWithTerminal(string zipToUnpack, string unpackDirectory) {
        VersionChecker.Instance.LoadingText.text = LocalizationService.Instance.GetTextByKey("txtShuffling");
        // The one-second wait gives the loading text a chance to show before the command runs.
        yield return new WaitForSeconds(1f);
		// Each embedded single quote becomes '\'' so each path stays a single quoted shell
		// argument; a null path becomes empty.
		Helper.ExecuteCommand($"unzip '{(zipToUnpack ?? string.Empty).Replace("'", "'\\''")}' -d '{(unpackDirectory ?? string.Empty).Replace("'", "'\\''")}'; exit");
        VersionChecker._Slider.value = 1f;
    }

    IEnumerator ExtractFile(string zipToUnpack, string unpackDirectory) {
        float progress = 0;
        Directory.CreateDirectory(unpackDirectory);
        using (ZipFile zip = Ionic.Zip.ZipFile.Read(zipToUnpack)) {
            int step = 0;
            VersionChecker.Instance.LoadingText.text = LocalizationService.Instance.GetTextByKey("txtShuffling");
            foreach (var file in zip) {
                file.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);
                step++;
                // Maps extraction onto the upper half of the slider: for example, 3 of 6 entries
                // gives 3/6/2 + 0.5 = 0.75, and the last entry reaches 1, which ends the loop.
                progress = ((float)step / zip.Count / 2) + 0.5f;
                VersionChecker._Slider.value = progress;   
                if (progress >= 1f) {
                    Debug.Log("status: Extracting finished.");
                    break;
                }
                yield return null;
            }
        }
    }
}

/*
 * Keeps a local game build up to date and launches it. Awake wires the buttons, derives paths
 * under the user's home folder and asks the server for version data; the response either shows
 * Play or clicks Repair, which starts GetGame. GetGame downloads the zip into the first half of
 * the slider, writes it, sets the PlayerPrefs flag "Extracting" to 1, lets Unzipper fill the
 * second half, then clears the flag and stores the version under "gv". The static Instance and
 * _Slider are shared with Unzipper and OnFailure.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using SunCubeStudio.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class VersionChecker : MonoBehaviour {
    public static VersionChecker Instance;

    public Button Play, Repair;

    public Slider slider;
    public TextMeshProUGUI LoadingText;

    [SerializeField]
    string pathToApp;
    [SerializeField]
    string zipFilePath;

    [SerializeField]
    string mainPath;

    [SerializeField]
    string launcherPath;
    [DllImport("libc", EntryPoint = "chmod", SetLastError = true)]
    private static extern int sys_chmod(string path, uint mode);

    [SerializeField]
    string dlURL = "https://downloads.cardgame.example/Standalones/game.zip";
    /// <summary>
    /// Build size in megabytes as sent by the server; GetGame parses it with the invariant culture
    /// to scale download progress.
    /// </summary>
    string fileSize = "0";
    static string LocalizeId;
    string myId;
    /// <summary>
    /// Stays empty until a version response succeeds; the Repair listener uses this to choose
    /// between checking again and downloading.
    /// </summary>
    static string LatestVersion = string.Empty;

    public static Slider _Slider { get { return Instance.slider; } }

    void Awake() {
        Instance = this;

        Play = transform.Find("Intro/Play").GetComponent<Button>();
        Repair = transform.Find("Intro/Repair").GetComponent<Button>();
        LoadingText = transform.Find("Opening/Loading").GetComponent<TextMeshProUGUI>();

        Play.onClick.AddListener(ProcessBuraco);
        // The coroutine is stopped and started by name because StopCoroutine(string) only stops
        // coroutines started with a string, so at most one download runs at a time.
        Repair.onClick.AddListener(() => {
            if (string.IsNullOrEmpty(LatestVersion)) {
                GetVersionNumber();
            } else {
                StopGetGame();
                StartCoroutine("GetGame");
            }
            Play.gameObject.SetActive(false);
            LoadingText.text = LocalizationService.Instance.GetTextByKey("txtRepairingBuracoPlus");
        });

		// The launcher owns everything under this folder: GetGame deletes it recursively before
		// writing a new build.
		mainPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"/.config/" + Application.companyName;
		pathToApp = Path.Combine(mainPath, @"Buraco Plus.app/Contents/MacOS/Buraco Plus");
		launcherPath = Path.Combine(Environment.CurrentDirectory, Application.productName + ".app/Contents/MacOS/Buraco Plus");
		zipFilePath = Path.Combine(mainPath, "BuracoPlus.zip");

		GetVersionNumber(); 

        PlayerPrefs.SetString("LocalizeId", LocalizeId);

        // The running launcher counts as one of the processes, so the app quits only when another
        // process with the same product name exists.
        CheckOtherInstance();
    }

    /// <summary>
    /// Writes the launcher path to path.txt, opens the unpacked app bundle and quits; a missing
    /// executable or any exception shows the failure state instead.
    /// </summary>
    void ProcessBuraco() {
        try {
            if (File.Exists(pathToApp)) {
                SaveLauncherPath();
                string appDir = Path.Combine(mainPath, @"Buraco Plus.app");
                Helper.ExecuteCommand($"open '{appDir.Replace("'", "'\\''")}'");
                Application.Quit();
            }
            else {
                OnFailure();
            }
        }
        catch (Exception ex) {
            OnFailure();
            Debug.Log(ex.Message);
        }
    }

	void CheckOtherInstance() {
        try {
            Process[] processes = Process.GetProcessesByName(Application.productName);
            if (processes.Length > 1) {
                Application.Quit(); 
            } 
        }
        catch (Exception) { }
	}

	void SaveLauncherPath() {
		string savePath = Path.Combine(mainPath, "path.txt");
		Debug.Log(launcherPath);
		File.WriteAllText(savePath, launcherPath);
	}

	/// <summary>
	/// Platform codes sent to the server: 1 for macOS, 2 for Windows whose OS string contains "64",
	/// 3 for other Windows, and 0 otherwise.
	/// </summary>
	void GetVersionNumber() {

		string platformUsed = "0";
		switch (SystemInfo.operatingSystemFamily) {
			case OperatingSystemFamily.MacOSX:
				platformUsed = "1";
				break;
			case OperatingSystemFamily.Windows:
				if (SystemInfo.operatingSystem.IndexOf("64") > -1) {
					platformUsed = "2";
				} else {
					platformUsed = "3";
				}
				break;
		}

		string url = @"https://downloads.cardgame.example/PCFolder/PcVersion.php"; 
        Dictionary<string, string> queryParams = new Dictionary<string, string>() {
            {"cBuildVersion", PlayerPrefs.GetString("gv", "0")},
            {"platform", platformUsed }
        };  

        APICall.GET(url, queryParams, sResult => {
            try {
                // Expects a flat object of strings; a missing key throws, and the catch below
                // turns that into OnFailure.
                Dictionary<string, string> nJson = JsonConvert.DeserializeObject<Dictionary<string, string>>(sResult.downloadHandler.text);

                LatestVersion = nJson["vn"];
				fileSize = nJson ["fs"];
                dlURL = nJson["l"]; 

                // A download is forced when the server sends v as "0", when the app or zip is
                // missing, or when "Extracting" is not 0; it defaults to 1, so a fresh install
                // also downloads.
                if (nJson["v"].Equals("0") || !File.Exists(pathToApp) || !File.Exists(zipFilePath) || PlayerPrefs.GetInt("Extracting", 1) == 1) {
                    Repair.onClick.Invoke();
                    Play.gameObject.SetActive(false); 
                    slider.gameObject.SetActive(true);   
                    LoadingText.gameObject.SetActive(true);

                    LoadingText.text = LocalizationService.Instance.GetTextByKey("txtDownloadingLatestPC");
                }
                else {
                    Play.gameObject.SetActive(File.Exists(pathToApp));
                    slider.gameObject.SetActive(false);
                    LoadingText.text = LocalizationService.Instance.GetTextByKey("txtUptoDate");
                }

            }
            catch {
                OnFailure();
            }
        }, eResult => {
            Debug.Log("eResult: " + eResult.error);
            OnFailure();
        }, false);


    }

    /// <summary>
    /// Resets the UI to the check-connection message, zeroes and hides the slider, and re-enables
    /// Repair so the user can retry.
    /// </summary>
    public static void OnFailure() {
        Instance.LoadingText.text = LocalizationService.Instance.GetTextByKey("txtCheckInternet");  
        Instance.Repair.enabled = true;
        Instance.slider.value = 0; 
        Instance.slider.gameObject.SetActive(false);
    }

    void StopGetGame() {
        StopCoroutine("GetGame");
    }

    static float ConvertBytesToMegabytes(long bytes) {
        // For example, 5,242,880 bytes / 1024 / 1024 = 5.0 megabytes.
        return (bytes / 1024F) / 1024F;
    }

    IEnumerator GetGame() {
        Repair.enabled = false;
        LoadingText.gameObject.SetActive(true);
        slider.gameObject.SetActive(true);
        // The timer only grows while the byte count stays the same and resets whenever bytes
        // arrive; each poll waits 0.1 seconds, so about 10 seconds without new data fails the
        // download.
        float timer = 0.0f;
        float timeOut = 10;
        int lastDownloadedbytes = 0;
        bool failed = false;

        using (WWW www = new WWW(dlURL)) {
            while (!www.isDone) {
                // Break if timeout
                if (lastDownloadedbytes == www.bytesDownloaded) {
                    if (timer > timeOut) {
                        failed = true;
                        break;
                    }
                    timer += 0.1f;
                }
                else {
                    lastDownloadedbytes = www.bytesDownloaded;
                    timer = 0.0f;
                }

                // Fills the lower half of the slider: 30 MB of a 60 MB build gives 30 / 60 / 2 =
                // 0.25.
                slider.value = (ConvertBytesToMegabytes(www.bytesDownloaded) / float.Parse(fileSize, CultureInfo.InvariantCulture)) / 2f;
                yield return new WaitForSeconds(.1f);
            }
            if (failed || !string.IsNullOrEmpty(www.error)) {
                OnFailure();
                www.Dispose();
                yield break;
            }

            slider.value = 0.5f;
            if (string.IsNullOrEmpty(www.error)) {
                // Removes the old app and zip together, so the new build starts from an empty
                // folder.
                if (Directory.Exists(mainPath)) {
                    Directory.Delete(mainPath, true);
                }

                Directory.CreateDirectory(mainPath);
                using (var fileStream = new FileStream(zipFilePath, FileMode.Create)) {
                    fileStream.Write(www.bytes, 0, www.bytes.Length);
                    fileStream.Close();
                    fileStream.Dispose();
                }

                // An extraction interrupted before the next line leaves the flag at 1, which makes
                // the next version check force a fresh download.
                PlayerPrefs.SetInt("Extracting", 1);

                yield return Unzipper.Unzip(zipFilePath, mainPath);

                PlayerPrefs.SetInt("Extracting", 0);

                Repair.enabled = true;
                Play.gameObject.SetActive(File.Exists(pathToApp));
                LoadingText.text = LocalizationService.Instance.GetTextByKey("txtAllSet");

                // "gv" is sent back as cBuildVersion on the next check, so it is only updated when
                // a version is known.
                if (!LatestVersion.Equals(string.Empty)) { 
                    PlayerPrefs.SetString("gv", LatestVersion);
                }
            }
            else {
                OnFailure();
            }
        }
    }
}

/*
 * Runs an intro splash screen: tweens a sunburst, logo, cards and shine images found by child path
 * under "Intro", picks a localization from the system language on first launch, and schedules
 * LoadScene after a fixed delay. Unity calls Awake, then OnEnable, then Start, so the PlayerPrefs
 * and size setup in Awake happen before PlayAnimation starts its tweens. Later tweens are chained
 * through LeanTween completion callbacks rather than timers. AsynchronousLoad loads a scene while
 * mirroring its progress in the slider. Renaming or moving any child breaks the transform.Find
 * lookups.
 */
using UnityEngine;
using SunCubeStudio.Localization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SplashOpening : MonoBehaviour {
    public float ratio;
    public Slider slider;
    /// <summary>
    /// Seconds Start waits before calling LoadScene through Invoke; Invoke uses the method name as
    /// a string, so renaming LoadScene breaks the call without a compile error.
    /// </summary>
    private float startLoadingIn = 5.5f;

    private void OnEnable() {
        PlayAnimation();
    }

    private void Awake() {
        // Records the current screen size and the fullscreen state (1 or 0) in PlayerPrefs under
        // these keys.
        PlayerPrefs.SetInt("Screenmanager Resolution Height", Screen.height);
        PlayerPrefs.SetInt("Screenmanager Resolution Width", Screen.width);
        PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", Screen.fullScreen ? 1 : 0);
        LeanTween.scale(transform.Find("Intro/sunburstBig").gameObject, new Vector2(0, 0), 0.05f); 

		RectTransform IntroRect = transform.Find("Intro").GetComponent<RectTransform>();
		IntroRect.sizeDelta = new Vector2(2732, 1536);

	}
	
	void Start () {
        // Fades the Intro image's alpha from 114/255 (about 0.45) to fully opaque over 0.3
        // seconds.
        _FillInEffect(transform.Find("Intro").gameObject, 114, 255, 0.3f);
        
        string SelectedLang = string.Empty;
        // GetInt returns the -1 default only while the key has never been written, so the language
        // is chosen once; later launches keep whatever localization is already stored.
        if (PlayerPrefs.GetInt("1stTime", -1) == -1) {
            PlayerPrefs.SetInt("1stTime", 1);

            if (Application.systemLanguage == SystemLanguage.Portuguese) {
                SelectedLang = "Portuguese";
            }
            else if (Application.systemLanguage == SystemLanguage.Italian) {
                SelectedLang = "Italian";
            }
            else {
                SelectedLang = "English";
            }
            Debug.LogError("langid: " + SelectedLang);
            LocalizationService.Instance.Localization = SelectedLang;
        }
        
        Invoke("LoadScene", startLoadingIn);
    }

    void LoadScene() {

    }

    /// <summary>
    /// Waits one frame, then loads with activation held back. Unity stops reporting progress at 0.9
    /// until activation is allowed, so dividing by 0.9 lets the slider reach 1; for example 0.45
    /// becomes 0.5. At 0.9 the loop allows activation and exits.
    /// </summary>
    System.Collections.IEnumerator AsynchronousLoad(string scene) {
        yield return null; 
        AsyncOperation ao = SceneManager.LoadSceneAsync(scene);
        ao.allowSceneActivation = false;
        while (!ao.isDone) {
            float progress = Mathf.Clamp01(ao.progress / 0.9f);
            slider.value = progress;
            if (ao.progress >= 0.9f) {
                ao.allowSceneActivation = true;
                break;
            }
            yield return null;
        }
    }
    
    /// <summary>
    /// Shrinks the card group to 0.35 scale over 0.3 seconds, then fans the three cards out to
    /// fixed local x positions with staggered durations.
    /// </summary>
    void AnimateCards() {
        LeanTween.scale(transform.Find("Intro/Cards_Group").gameObject, new Vector2(0.35f,0.35f), 0.3f)
            .setOnComplete(()=> {
                
                LeanTween.moveLocalX(transform.Find("Intro/Cards_Group/ace").gameObject, -310, 0.7f).setEase(LeanTweenType.easeInOutQuad);
                LeanTween.moveLocalX(transform.Find("Intro/Cards_Group/king").gameObject, -43, 0.6f).setEase(LeanTweenType.easeInOutQuad);
                LeanTween.moveLocalX(transform.Find("Intro/Cards_Group/jack").gameObject, 553, 0.5f).setEase(LeanTweenType.easeInOutQuad);
            });
    }

    /// <summary>
    /// FadeStart and FadeFinished call each other on completion, pulsing the shine alpha between
    /// 0.5 and 1 every half second until the tweens are cancelled.
    /// </summary>
    void FadeStart() {
        LeanTween.alpha(transform.Find("Intro/shine").GetComponent<RectTransform>(), 0.5f, 0.5f).setOnComplete(FadeFinished);
    }

    void FadeFinished() {
        LeanTween.alpha(transform.Find("Intro/shine").GetComponent<RectTransform>(), 1f, 0.5f).setOnComplete(FadeStart);
    }
   
    /// <summary>
    /// Tweens a number from _fromFloat to _toFloat and writes it as alpha divided by 255 onto a
    /// white Image colour, so both values are on a 0 to 255 scale. The object needs an Image
    /// component.
    /// </summary>
    void _FillInEffect(GameObject _obj, float _fromFloat, float _toFloat, float _onTime) {
        LeanTween.value(_obj, _fromFloat, _toFloat, _onTime).setOnUpdate((float fillingPercent) => {
            _obj.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f, fillingPercent / 255f);
        });
    }

    void PlayAnimation() {
        // Clearing all tweens lets a re-enabled splash restart from a clean state; init sets how
        // many tweens LeanTween can run at once.
        LeanTween.cancelAll();
        LeanTween.init(768);
        LeanTween.scale(transform.Find("Intro/sunburstBig").gameObject, new Vector2(1, 1), 1.3f).setEase(LeanTweenType.easeInOutBack).setOnComplete(() => {
            LeanTween.rotateLocal(transform.Find("Intro/sunburstBig").gameObject, Vector3.forward * 180, 80f).setLoopClamp();
        });
        // After a 0.2 second delay the logo widens; when that finishes, the sunburst fades to
        // 80/255, the cards animate, and both shine images grow, with shine2's completion starting
        // the pulsing fade loop.
        LeanTween.scaleX(transform.Find("Intro/Logo").gameObject, 0.39f, 1.3f).setDelay(.2f).setEase(LeanTweenType.easeInOutBack).setOnComplete(() => {
            _FillInEffect(transform.Find("Intro/sunburstBig").gameObject, 0, 80, 1);
            AnimateCards();
            LeanTween.scale(transform.Find("Intro/shine").gameObject, new Vector2(1, 1), 1.3f).setEase(LeanTweenType.easeOutBack);
            LeanTween.scale(transform.Find("Intro/shine2").gameObject, new Vector2(1, 1), 1.5f).setEase(LeanTweenType.easeOutBack).setOnComplete(FadeStart);
        }).setEase(LeanTweenType.easeOutBack);
    }

    /// <summary>
    /// Plays the same sunburst grow and endless rotation, but fades the sunburst to full opacity
    /// and starts the cards at once, with no logo or shine steps.
    /// </summary>
    void PlayOldAnimation() {
        LeanTween.scale(transform.Find("Intro/sunburstBig").gameObject, new Vector2(1, 1), 1.3f).setEase(LeanTweenType.easeInOutBack).setOnComplete(() => {
            LeanTween.rotateLocal(transform.Find("Intro/sunburstBig").gameObject, Vector3.forward * 180, 80f).setLoopClamp();
        });

        _FillInEffect(transform.Find("Intro/sunburstBig").gameObject, 0, 255, 1);
        AnimateCards();
    }
}

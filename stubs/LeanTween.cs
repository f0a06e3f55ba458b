// Stand-in for the LeanTween add-on: tweens that move their values from where they are to their end
// over their time, one step each frame of the stand-in engine. Only the members that the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only four of LeanTween's ease types are here; the real LeanTweenType has many more, such as
/// easeInQuad and easeOutElastic.
/// </summary>
public enum LeanTweenType {
    linear,
    easeOutBack,
    easeInOutBack,
    easeInOutQuad
}

public class LTDescr {
    internal float time;
    internal Func<LTDescr, Action<float>> begin;
    Action<float> set;
    float delay, passed;
    bool loop;
    LeanTweenType ease = LeanTweenType.linear;
    Action onComplete;
    internal Action<float> onUpdate;

    public LTDescr setEase(LeanTweenType easeType) {
        ease = easeType;
        return this;
    }

    public LTDescr setDelay(float delay) {
        this.delay = delay;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete) {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate) {
        this.onUpdate = onUpdate;
        return this;
    }

    // Starts again from the beginning each time it reaches its end.
    public LTDescr setLoopClamp() {
        loop = true;
        return this;
    }

    // Moves the tween by the frame's time; true once it has ended.
    internal bool Update(float deltaTime) {
        if (delay > 0f) {
            delay -= deltaTime;
            return false;
        }
        if (set == null) {
            set = begin(this);
        }
        passed += deltaTime;
        float ratio = Math.Min(passed / time, 1f);
        set(Ease(ratio));
        if (ratio < 1f) {
            return false;
        }
        if (loop) {
            passed = 0f;
            return false;
        }
        onComplete?.Invoke();
        return true;
    }

    float Ease(float t) {
        const float c1 = 1.70158f, c2 = c1 * 1.525f;
        switch (ease) {
            case LeanTweenType.easeOutBack:
                return 1f + (c1 + 1f) * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
            case LeanTweenType.easeInOutBack:
                return t < 0.5f
                    ? 2f * t * 2f * t * ((c2 + 1f) * 2f * t - c2) / 2f
                    : ((2f * t - 2f) * (2f * t - 2f) * ((c2 + 1f) * (2f * t - 2f) + c2) + 2f) / 2f;
            case LeanTweenType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
            default:
                return t;
        }
    }
}

public static class LeanTween {
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(float time, Func<LTDescr, Action<float>> begin) {
        var tween = new LTDescr { time = time, begin = begin };
        tweens.Add(tween);
        return tween;
    }

    // Exactly the end at ratio 1.
    static float Lerp(float from, float to, float ratio) {
        return from * (1f - ratio) + to * ratio;
    }

    static Vector3 Lerp(Vector3 from, Vector3 to, float ratio) {
        return new Vector3(Lerp(from.x, to.x, ratio), Lerp(from.y, to.y, ratio), Lerp(from.z, to.z, ratio));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) {
        return Add(time, tween => {
            Vector3 from = gameObject.transform.localScale;
            return ratio => gameObject.transform.localScale = Lerp(from, to, ratio);
        });
    }

    public static LTDescr scaleX(GameObject gameObject, float to, float time) {
        return Add(time, tween => {
            float from = gameObject.transform.localScale.x;
            return ratio => gameObject.transform.localScale.x = Lerp(from, to, ratio);
        });
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) {
        return Add(time, tween => {
            Vector3 from = gameObject.transform.localEulerAngles;
            return ratio => gameObject.transform.localEulerAngles = Lerp(from, to, ratio);
        });
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) {
        return Add(time, tween => {
            float from = gameObject.transform.localPosition.x;
            return ratio => gameObject.transform.localPosition.x = Lerp(from, to, ratio);
        });
    }

    // The alpha of the Image on that object.
    public static LTDescr alpha(RectTransform rectTransform, float to, float time) {
        return Add(time, tween => {
            Image image = rectTransform.GetComponent<Image>();
            float from = image.color.a;
            return ratio => image.color.a = Lerp(from, to, ratio);
        });
    }

    // A plain value, handed to setOnUpdate each frame.
    public static LTDescr value(GameObject gameObject, float from, float to, float time) {
        return Add(time, tween => ratio => tween.onUpdate?.Invoke(Lerp(from, to, ratio)));
    }

    public static void cancelAll() {
        tweens.Clear();
    }

    // Sets how many tweens may run at once; this stand-in has no such limit.
    public static void init(int maxSimultaneousTweens) {
    }

    /// <summary>
    /// This runs only when FrameLoop.Step calls it, and it moves by wall-clock time since the last
    /// Step; Unity's LeanTween moves its tweens from a component's Update by game time.
    /// </summary>
    internal static void Update(float deltaTime) {
        foreach (LTDescr tween in tweens.ToArray()) {
            if (tweens.Contains(tween) && tween.Update(deltaTime)) {
                tweens.Remove(tween);
            }
        }
    }
}

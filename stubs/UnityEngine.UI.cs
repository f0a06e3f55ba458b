// Stand-in for Unity's UI (UnityEngine.UI), UnityEngine.Events and UnityEngine.SceneManagement: only the
// members that the scripts call. Plain: it draws nothing.
using UnityEngine.Events;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        UnityAction listeners;

        public void AddListener(UnityAction call) {
            listeners += call;
        }

        public void Invoke() {
            listeners?.Invoke();
        }
    }
}

namespace UnityEngine.UI {
    public class Button : MonoBehaviour {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Slider : MonoBehaviour {
        float sliderValue;

        // Between the default minValue 0 and maxValue 1.
        public float value {
            get { return sliderValue; }
            set { sliderValue = Mathf.Clamp01(value); }
        }
    }

    public class Image : MonoBehaviour {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public int buildIndex { get; internal set; }
    }

    // The launcher has one scene, build index 0, and no other to load.
    public static class SceneManager {
        public static Scene GetActiveScene() {
            return new Scene { buildIndex = 0 };
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) {
            return new AsyncOperation();
        }
    }
}

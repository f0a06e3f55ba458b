// Stand-in for the TextMeshPro add-on (TMPro): a text component that draws nothing.
using UnityEngine;

namespace TMPro {
    public class TextMeshProUGUI : MonoBehaviour {
        public string text = string.Empty;
    }
}

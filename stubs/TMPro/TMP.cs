// Stand-in of TextMeshPro: text components that hold their text, and the input field.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
    }
}

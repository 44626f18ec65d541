// Stand-in for TextMeshPro (TMPro): a text component that only keeps its text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text;
    }
}

// Stand-in for the Unity engine and TextMeshPro: the attribute and the text component that src/ uses.
namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}

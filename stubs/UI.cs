// Stand-ins for the UI components that src/ uses: UnityEngine.UI's Button and InputField and TextMeshPro's
// TextMeshProUGUI, holding only the state that the scripts set and read. Nothing is drawn, and no event
// system: example/ plays the user's clicks and typing and calls the handlers that the scene wires.
namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}

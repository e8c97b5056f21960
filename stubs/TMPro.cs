// A stand-in for TextMeshPro, not its code: the members that the scripts in src/Assets/Scripts call.
namespace TMPro;

public class TextMeshProUGUI : UnityEngine.Component
{
    public string text;
    /// <summary>
    /// Ignores enabled here, unlike Unity.
    /// </summary>
    public bool isActiveAndEnabled => gameObject.activeInHierarchy;
}

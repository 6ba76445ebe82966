/*
 * Defines the popup kinds and a ScriptableObject asset holding a popup's kind, graphic and
 * lifetime, created from the Popups asset menu.
 */
using UnityEngine;
using UnityEngine.UI;

public enum Type {persistent, slider, upload, bgFire, dragIcon, takeTrophy, muteTab, dragMatch}

[CreateAssetMenu(fileName = "Popup", menuName = "Popups")]
public class PopupScriptable : ScriptableObject
{
    public Type type;
    
    public Image graphic;

    public int lifetime;

    public PopupScriptable(Type _type, Image _graphic, int _lifetime)
    {
        type = _type;
        graphic = _graphic;
        lifetime = _lifetime;
    }
}

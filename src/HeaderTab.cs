/*
 * Defines builder display data and a header tab that recolours itself when switched between active
 * and inactive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable, so an icon, title and colour can be set together in the Inspector.
/// </summary>
[System.Serializable]
public struct BuilderInformation
{
    public Sprite icon;
    public string title;
    public Color32 color;

    public BuilderInformation(Sprite icon, string title, Color32 color)
    {
        this.icon = icon;
        this.title = title;
        this.color = color;
    }
}

public sealed class HeaderTab : UIInteractable
{
    [SerializeField] private Color _activeColor = UIColorBank.orangeMedium;
    [SerializeField] private Color _activeLabelColor = UIColorBank.whiteLight;

    [SerializeField] private Color _inactiveOutlineColor = UIColorBank.blackMedium;
    [SerializeField] private Color _inactiveBodyColor = UIColorBank.blackDark;
    [SerializeField] private Color _inactiveLabelColor = UIColorBank.whiteDark;


    public Image outline;
    public Image body;
    public TextMeshProUGUI label;
    public bool isActive;

    public void Activate(Color? colorOverride = null)
    {
        // An override colour paints both the outline and the body; with no override, the
        // serialized active colour is used, while the label always takes the active label colour.
        Color color = colorOverride == null? _activeColor : (Color)colorOverride;

        outline.color = color;
        body.color = color;
        label.color = _activeLabelColor;
    }

    public void Deactivate()
    {
        outline.color = UIColorBank.blackMedium;
        body.color = UIColorBank.blackDark;
        label.color = UIColorBank.whiteDark;
    }
}

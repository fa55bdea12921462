using UnityEngine;

/// <summary>
/// The login screens' background, shown in its blue or its white version.
/// </summary>
public class EduHomeBackground : MonoBehaviour
{
    [SerializeField] private GameObject _blueBackground;
    [SerializeField] private GameObject _whiteBackground;

    public void ShowBlue()
    {
        _blueBackground.SetActive(true);
        _whiteBackground.SetActive(false);
    }

    public void ShowWhite()
    {
        _blueBackground.SetActive(false);
        _whiteBackground.SetActive(true);
    }
}

/*
 * Shows or hides a server-download notice that reports progress as a percentage.
 */
using TMPro;
using UnityEngine;

public class UIDownloadNotification : MonoBehaviour
{
    public TextMeshProUGUI downloadText;

    public void SetProgress(float progress)
    {
        // A progress of 0.425 is multiplied by 100 and shown as 42.5%, with one decimal place.
        downloadText.SetText("Talking to server...\n{0:1}%", progress * 100.0f);
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }
}

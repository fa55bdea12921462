/*
 * Component holding a serialized editor controller reference; its autosave handler returns false
 * without acting.
 */
using PelvaNix.Bloxels.EditorTools;
using UnityEngine;

public class BrowserAutosaveListener : MonoBehaviour
{
    [SerializeField]
    EditorMasterController _masterController;

    void Awake()
    {
    }

    void OnDisable()
    {
    }

    public bool OnBrowserAutosave()
    {
        return false;
    }
}

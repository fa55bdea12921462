using UnityEngine;
using UnityEngine.UI;
using TMPro;

using PelvaNix.Bloxels.EduWebservice;

/// <summary>
/// One student tile in the capture share grid. A tap toggles the student in or out of the
/// selection; the controller keeps the selected students.
/// </summary>
public class CaptureUserGridLayoutItem : MonoBehaviour
{
	public delegate void HandleSelect(CaptureUserGridLayoutItem item);

	public event HandleSelect OnSelect;

	public TextMeshProUGUI usernameLabel;
	public UIButton selfButton;
	public Image outline;

	[HideInInspector] public CaptureUserSelectController captureUserSelectController;
	[HideInInspector] public int siblingIndex;
	[HideInInspector] public UserMeta student;

	public bool Active { get; private set; }

	public void Init(CaptureUserSelectController controller, int index, UserMeta student)
	{
		this.captureUserSelectController = controller;
		this.siblingIndex = index;
		this.student = student;
		usernameLabel.text = student.username;
		outline.gameObject.SetActive(false);
	}

	void Start()
	{
		selfButton.OnClick += Toggle;
	}

	void OnDestroy()
	{
		selfButton.OnClick -= Toggle;
	}

	public void Toggle()
	{
		Active = !Active;
		outline.gameObject.SetActive(Active);
		OnSelect?.Invoke(this);
	}
}

/*
 * Age gate that asks a small multiplication question and lets the user reach a link only after a
 * correct answer. While enabled it checks the answer field every half second. It hides a raycast
 * blocker only when the parsed number equals the answer.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EduAgeGate : MonoBehaviour
{
	private int _numberA;
	private int _numberB;
	private int _answer;

	private string _mathProblemString;
	public TextMeshProUGUI mathProblemText;
	public TMP_InputField answerInputField;

	[SerializeField] private Transform _raycastBlocker;
	[HideInInspector] public string url;
	[SerializeField] private Button urlButton;

	private void Start()
	{
		GenerateMathProblem();
		HideImmediate();
	}

	public void Toggle()
    {
		// The halfway scale decides the direction, so a toggle mid-tween opens if the scale is
		// below 0.5 and closes otherwise.
		if(transform.localScale.y < 0.5f)
        {
			transform.DOScaleY(1f, UIAnimationManager.speedMedium);
		}
        else
        {
			transform.DOScaleY(0f, UIAnimationManager.speedMedium);
		}
    }

	public void HideImmediate()
    {
		transform.localScale = new Vector3(1f, 0f, 1f);
	}

	private void OnEnable()
	{
		InvokeRepeating("DetermineIfCanProceed", 0f, 0.5f);
		urlButton.onClick.AddListener(GoToUrl);
	}

	private void OnDisable()
	{
		CancelInvoke("DetermineIfCanProceed");
		urlButton.onClick.RemoveListener(GoToUrl);
	}

	public void GenerateMathProblem()
	{
		// Integer Random.Range excludes its upper bound, so each factor is 1 to 5 and the answer 1
		// to 25; factors of 3 and 4 give "3x4=" and an answer of 12.
		_numberA = Random.Range(1, 6);
		_numberB = Random.Range(1, 6);

		_answer = _numberA * _numberB;

		_mathProblemString = _numberA.ToString() + "x" + _numberB.ToString() + "=";
		mathProblemText.text = _mathProblemString;

	}

	public void DetermineIfCanProceed()
	{
		if(string.IsNullOrEmpty(answerInputField.text))
        {
			_raycastBlocker.transform.localScale = Vector3.one;
		}
        else if(int.TryParse(answerInputField.text, out int value) && value == _answer)
        {
			_raycastBlocker.transform.localScale = Vector3.zero;
        }
        else
        {
			_raycastBlocker.transform.localScale = Vector3.one;
		}
	}

	public void GoToUrl()
	{
		HideImmediate();
		Application.OpenURL(url);
	}
}

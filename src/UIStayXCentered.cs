using UnityEngine;

public class UIStayXCentered : MonoBehaviour
{
    private Vector3 _positionToStay;

    // Start is called before the first frame update
    void Start()
    {
        // Centered x is taken once from the start width, with integer division. y keeps its start
        // value and z is forced to 0.
        _positionToStay = new Vector3(Screen.width/2, transform.position.y, 0f);
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = _positionToStay;
    }
}

/*
 * Wires two buttons to set the main camera's X angle to 45 or 90 degrees, keeping its Y and Z
 * angles.
 */
using UnityEngine;
using UnityEngine.UI;

public class DemoScene : MonoBehaviour {
    public Button btn45, btn90;
	// Use this for initialization
	void Start () {
        // Camera.main is looked up once, so the buttons keep acting on this camera.
        Transform camT = Camera.main.transform;
        btn45.onClick.AddListener(() => SetXRotation(camT, 45));
        btn90.onClick.AddListener(() => SetXRotation(camT, 90));
	}

    void SetXRotation(Transform t, float angle)
    {
        t.localEulerAngles = new Vector3(angle, t.localEulerAngles.y, t.localEulerAngles.z);
    }
}

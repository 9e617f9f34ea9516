/*
 * Holds canvas and panel references; GetSafeArea returns a Rect covering the full screen in pixels
 * from the origin.
 */
using UnityEngine;

public class SetCanvasBounds : MonoBehaviour {

	public RectTransform canvas, panel;
	
	void Start () {
	}

	private Rect GetSafeArea() {

		float posX = 0f;
		float posY = 0f;
		float width = Screen.width;
		float height = Screen.height;

		Rect area = new Rect (posX, posY, width, height);

		return area;

	}
}

/*
 * On each left click, casts a ray from the mouse through this object's camera. If the ray hits a
 * transform tagged targetsTag, that transform becomes the RTS_Camera target; any other hit resets
 * the target.
 */
using UnityEngine;
using RTS_Cam;

[RequireComponent(typeof(RTS_Camera))]
public class TargetSelector : MonoBehaviour {

	private RTS_Camera cam;
    private new Camera camera;
    //The tag that is attached to all possible targets
    public string targetsTag;

    
	// Use this for initialization
	void Start () {
        cam = gameObject.GetComponent<RTS_Camera>();
        camera = gameObject.GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () {
        //Execute if the left mouse button is pressed
	    if(Input.GetMouseButtonDown(0)){
	        //Initialize raycast and hit info
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            //Execute if we hit
            if (Physics.Raycast(ray, out hit)){
               // Set target if raycast hit transform has the correct tag.
               if (hit.transform.CompareTag(targetsTag)) cam.SetTarget(hit.transform);
               //Otherwise reset the target
               else cam.ResetTarget();
            }
	    } 
	}
}

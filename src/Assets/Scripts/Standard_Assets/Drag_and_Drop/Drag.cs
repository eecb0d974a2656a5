/*
 * Lets the object be dragged with the mouse, optionally locked to one world axis.
 */
using UnityEngine;

public class Drag : MonoBehaviour {

    public bool vertical = true;
    public bool horizontal = true;
 
    private Vector3 screenPoint;
    private Vector3 offset;
 
	void OnMouseDown () {
		screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);
		// The offset keeps the grab point under the cursor: an object at world x 5 grabbed at x 4
		// gives an offset of 1, so a cursor at 6 places it at 7.
		offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
	}
 
	void OnMouseDrag(){
		Vector3 cursorPoint = Vector3.zero;
		
		cursorPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
	 
		Vector3 cursorPosition = Camera.main.ScreenToWorldPoint(cursorPoint) + offset;
	 
		//Both directions
		if(horizontal && vertical)
		{
			transform.position = cursorPosition;
		}
		//Only horizontal
		else if(horizontal)
		{
			transform.position = new Vector3(cursorPosition.x, transform.position.y, transform.position.z);
		}
		//only vertical
		else if(vertical)
		{
			// With both flags false the object never moves.
			transform.position = new Vector3(transform.position.x, cursorPosition.y, transform.position.z);
		}
 
       
	}

    
}

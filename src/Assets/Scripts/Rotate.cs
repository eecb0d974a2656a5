using UnityEngine;
/// <summary>
/// Rotates the object in world space by single-finger drags, on the axes enabled by the two flags.
/// </summary>
public class Rotate : MonoBehaviour {
	//horozontal speed of the rotating object
	float h, v;
	float horozontalSpeed, verticalSpeed;
   float speed = 1.0f;

    //Max and min control for the float
    public float rotateSpeed = 5f;
    public float minAngle= 60f;
    public float maxAngle= 280f;
    //If the rotation is a vertical one
    public bool vertical = false;
    //If the rotation is a horizental one
    public bool horizental = false;

    void Start () {
		//by default the speed is set as 2
		horozontalSpeed=2.0f; verticalSpeed = 2.0f;
      
    }
    void Update()
    {
        //Condition for the one touch
        if (Input.touchCount == 1)
        {
            //Get the touch 
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Moved)
            {
                //find the horozontal speed
                if (horizental)
                {
                    // Degrees equal the pixel delta times 2. Example: a 10 px drag turns 20°.
                    // Horizontal drags turn around world Z, inverted; vertical drags turn around
                    // world X.
                    h = horozontalSpeed * touch.deltaPosition.x;
                    transform.Rotate(0, 0, -h, Space.World);
                }
                //find the vertical speed
                if (vertical)
                {
                    v = verticalSpeed * touch.deltaPosition.y;
                    transform.Rotate(v, 0, 0, Space.World);
                }
            }
        }
    }
    public void resetRotation()
    {
        //rotation set to zero
        transform.eulerAngles = Vector3.zero;
    }
}

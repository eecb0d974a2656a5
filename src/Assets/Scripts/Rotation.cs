/*
 * Lets the user turn the object by dragging and move it with three-finger touches. Drag rotation
 * is gated by the static OnOff flag shared by all instances, and starts only once the pointer is
 * more than 15 pixels from the press position that Update records. On devices, touches over UI
 * elements are ignored, rotation needs exactly one touch and panning exactly three.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Rotation : MonoBehaviour {

    public static bool OnOff=true;

    public float rotSpeed = 4f;
    public float shifting = 0.05f;

    Vector3 mouseOrTouchPos;
    float Dis;
    bool mouseClick;

    float OldPosX;
    float PosX;
    float OldPosY;
    float PosY;

    int panFlag;

    Touch touchZero;
    Touch touchOne;

    void Start()
    {
        transform.rotation = Quaternion.identity;

        // touchZero is still a default Touch here, so the pan anchor starts at 0,0. A first
        // three-finger touch at x 500 therefore shifts the object right at once.
        OldPosX = touchZero.position.x;
        OldPosY = touchZero.position.y;
    }

    void OnMouseDrag()
    {

        if (Application.isEditor)
        {
            if (Vector3.Distance(mouseOrTouchPos, Input.mousePosition) > 15f)
            {
                if (OnOff == true)
                {
                    // The axis movement times rotSpeed is converted to radians for this
                    // RotateAround overload. For example, an axis value of 2 with rotSpeed 4 gives
                    // 8, about 0.14 radians.
                    float rotX = Input.GetAxis("Mouse X") * rotSpeed * Mathf.Deg2Rad;
                    float rotY = Input.GetAxis("Mouse Y") * rotSpeed * Mathf.Deg2Rad;

                    // Horizontal drag spins the object around world up; vertical drag spins it
                    // around world right.
                    transform.RotateAround(Vector3.up, -rotX);
                    transform.RotateAround(Vector3.right, rotY);

                }
            }
        }
        else
        {
            if(!IsPointerOverUIObject())
            if(Input.touchCount == 1)
            if (Vector3.Distance(mouseOrTouchPos, Input.mousePosition) > 15f)
            {
                if (OnOff == true)
                {
                    float rotX = Input.GetAxis("Mouse X") * rotSpeed * Mathf.Deg2Rad;
                    float rotY = Input.GetAxis("Mouse Y") * rotSpeed * Mathf.Deg2Rad;

                    transform.RotateAround(Vector3.up, -rotX);
                    transform.RotateAround(Vector3.right, rotY);

                }
            }
        }
    }

    void Pan()
    {

        touchZero = Input.GetTouch(0);
        touchOne = Input.GetTouch(1);

        PosX = touchZero.position.x;
        PosY = touchZero.position.y;

        // Moves one shifting step per pass once touch zero is more than 60 pixels from the anchor,
        // checking X before Y, and moves the anchor only when a step is made. From an anchor at x
        // 100, a touch at 170 shifts the object right by shifting and resets the anchor to 170.
        if (Mathf.Abs(OldPosX - PosX) > 60f)
        {
            if (OldPosX < PosX)
            {
                transform.localPosition = new Vector3(transform.localPosition.x + shifting, transform.localPosition.y, transform.localPosition.z);
            }
            else if (OldPosX > PosX)
            {
                transform.localPosition = new Vector3(transform.localPosition.x - shifting, transform.localPosition.y, transform.localPosition.z);
            }
            OldPosX = PosX;
            OldPosY = PosY;
        }
        else if (Mathf.Abs(OldPosY - PosY) > 60f)
        {
            if (OldPosY < PosY)
            {    
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + shifting, transform.localPosition.z);
            }
            else if (OldPosY > PosY)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - shifting, transform.localPosition.z);
            }
            OldPosY = PosY;
            OldPosX = PosX;
        }
        
    }

    public void resetRotation()
    {
        //rotation set to zero
        transform.eulerAngles = Vector3.zero;
    }

    void Update()
    {
        if (Application.isEditor)
        {
            if (Input.GetMouseButtonDown(0))
            {
                mouseOrTouchPos = Input.mousePosition;
            }
        }
        else
        {
            if (!IsPointerOverUIObject())
                if (Input.touchCount == 1)
                    if (Input.GetMouseButtonDown(0))
                    {
                        mouseOrTouchPos = Input.mousePosition;
                    }

            // Exactly three touches pan; two touches do nothing here.
            if (!IsPointerOverUIObject())
                if (Input.touchCount == 3)
                    Pan();
        }
    }

    private bool IsPointerOverUIObject()
    {
        // A hit from any event system raycaster at the mouse position counts as being over UI.
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        return results.Count > 0;
    }
}

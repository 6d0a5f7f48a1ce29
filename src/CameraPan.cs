/*
 * Drag-pans and scroll-zooms an orthographic camera: each frame the wheel scales its size within 1
 * to 5, and holding the left button moves it by the world-space mouse delta.
 */
using UnityEngine;

public class CameraPan : MonoBehaviour
{
    private Vector2 lastMousePos;

    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        GetComponent<Camera>().orthographicSize = Mathf.Clamp(GetComponent<Camera>().orthographicSize * (1 - Input.GetAxis("Mouse ScrollWheel")), 1, 5);
        Vector2 currentMousePos = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
        // On the press frame it only records the position, so a stale lastMousePos causes no jump.
        if (Input.GetMouseButtonDown(0))
        {
        }
        else if (Input.GetMouseButton(0))
        {
            transform.Translate(lastMousePos - currentMousePos);
            // Re-sampling after the move keeps the grabbed world point under the cursor.
            currentMousePos = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
        }

        lastMousePos = currentMousePos;
    }
}

using UnityEngine;

public class AutoTranslate : MonoBehaviour
{
    /// <summary>
    /// Units per second. Translate without a Space argument moves in local space, so the default of
    /// 5 on y drifts along the object's own up axis, not world up.
    /// </summary>
    public Vector3 velocity = new Vector3(0, 5, 0);

	// Use this for initialization
	void Start ()
    {
    }

    /// <summary>
    /// Using deltaTime keeps the speed the same at any frame rate.
    /// </summary>
    private void Update()
    {
        // Move by velocity units per second
        transform.Translate(velocity * Time.deltaTime);
    }
}

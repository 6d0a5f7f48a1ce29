/*
 * Makes a queue card a toggle while isClickable is set: a click stores it in the shared
 * selectedButton and passes its prototype to CardManager, and a second click on it deselects it.
 * Each click plays a sound. Update eases the card 10 × deltaTime of the way to desiredPosition
 * each frame.
 */
using UnityEngine;

public class PlaceHexButton : MonoBehaviour {

    public static PlaceHexButton selectedButton;

    public HexCard cardPrototype;
    public Vector3 desiredPosition;
    public bool isClickable;

    void Update () {
        // Eases the card toward its queue slot or board cell.
        transform.localPosition = Vector3.Lerp(transform.localPosition, desiredPosition, 10 * Time.deltaTime);
    }

    void OnMouseDown () {
        if (!isClickable) {
            return;
        }

        if (selectedButton != this) {
            selectedButton = this;
            CardManager.current.SetCardNameToPlace(cardPrototype, gameObject);
            AudioSource.PlayClipAtPoint(CardManager.current.cardSelect, transform.position);
        } else {
            CardManager.current.SetCardNameToPlace(null, null);
            selectedButton = null;
            AudioSource.PlayClipAtPoint(CardManager.current.cardDeselect, transform.position);
        }
    }
}

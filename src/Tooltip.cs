/*
 * Makes the tooltip reachable through current once it wakes.
 */
using UnityEngine;

public class Tooltip : MonoBehaviour {

    public static Tooltip current;

    void Awake () {
        current = this;
    }
}

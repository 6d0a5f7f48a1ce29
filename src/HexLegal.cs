/*
 * Marker for cell x,y; a click passes x,y to CardManager.PlaceQueueCard.
 */
using System.Collections.Generic;
using UnityEngine;

public class HexLegal : MonoBehaviour {

    public int x;
    public int y;
    public List<HexLegal> legalNeighbours;

    void OnMouseDown () {
        CardManager.current.PlaceQueueCard(x, y);
    }
}

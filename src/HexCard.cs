/*
 * Plain data for one card: its printed figures, its board cell, neighbour links and two ability
 * callbacks, plus shared symbol and colour tables indexed by CardType. It has no behaviour; other
 * code fills and reads the fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HexCard : MonoBehaviour {

    // Placeholder symbols and colours, indexed by CardType.
    public static string[] cardSymbols = { "(M)", "(K)", "(A)", "(S)" };
    public static Color[] cardColors = {
        new Color(0.8f, 0.7f, 0.5f),
        new Color(0.8f, 0.6f, 0.8f),
        new Color(0.6f, 0.7f, 0.9f),
        new Color(0.6f, 0.9f, 0.6f)
    };

    public string cardName;
    public CardType cardType;
    public string cardText;
    public string keyword;
    public int cost;
    public int income;
    public int growth;

    public int x;
    public int y;
    public int turnsInPlay;
    public int minLegalNeighbours;
    public List<HexCard> neighbours;

    public Action<HexCard> cardAbility;
    public Action<HexCard> cardAbility_Priority;
}

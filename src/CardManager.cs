/*
 * Runs the hex-tile board and the card queue for the game, and resolves each turn. Start builds
 * the card prototypes, places Headquarters in the middle of the board and fills the queue. Then
 * every play goes through PlaceQueueCard, PlaceBailout or SkipTurn. Each of these removes one
 * queue card and then calls ProcessTurn, which discards the other playable cards, draws
 * replacements, runs card abilities and pays dividends. Placing any tile goes through
 * PlaceSpawnedCard. It writes the tile into gameBoard, links neighbours both ways and rebuilds the
 * "x_y"-keyed legalHexes markers, which show where the next tile may go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene singleton reached through CardManager.current. GameManager.current and
/// StatsManager.current must already be set before Start runs, because Start already reads money
/// through them.
/// </summary>
public class CardManager : MonoBehaviour {

    /// <summary>
    /// Board size in cells. GetHexAt treats any coordinate outside 0..49 on either axis as empty.
    /// </summary>
    private const int boardWidth = 50;
    private const int boardHeight = 50;
    /// <summary>
    /// World distance between hex centres: hex_x_offset between columns and hex_y_offset between
    /// rows. CoordToWorld uses both.
    /// </summary>
    private const float hex_x_offset = 0.869f;
    private const float hex_y_offset = 0.758f;

    public AudioClip cardSelect;
    public AudioClip cardDeselect;

    public static CardManager current;
    /// <summary>
    /// The card chosen for placement through SetCardNameToPlace. PlaceQueueCard charges its cost.
    /// </summary>
    private HexCard cardToPlace;
    /// <summary>
    /// The queue GameObject that becomes the board tile when PlaceQueueCard runs.
    /// </summary>
    private GameObject selectedQueueCard;

    /// <summary>
    /// How many cards at the front of the queue can be played. The rest are shown greyed out.
    /// CA_ChangeNumberPlaybleCards changes it.
    /// </summary>
    public int numberPlayableCards = 2;

    public GameObject cardBackPrefab = null;
    public GameObject legalHexPrefab = null;

    /// <summary>
    /// Placement markers keyed "x_y". Each one sits on an empty cell that touches at least one
    /// placed tile.
    /// </summary>
    Dictionary<string, GameObject> legalHexes;
    /// <summary>
    /// cardPrototypes holds one entry per card name and supplies the ability delegates.
    /// cardPrototypes_deck is what random draws pick from. Extra keys weight some cards, and
    /// spawn-only cards are removed from it.
    /// </summary>
    Dictionary<string, HexCard> cardPrototypes;
    Dictionary<string, HexCard> cardPrototypes_deck;

    /// <summary>
    /// Null means an empty cell. Indexed [x, y].
    /// </summary>
    HexCard[,] gameBoard;
    /// <summary>
    /// Kept in placement order. ProcessTurn resolves abilities in this order.
    /// </summary>
    List<HexCard> cardsInPlay;

    /// <summary>
    /// Kept in the same order as the children of cardQueueInstance. Index 0 is the front card.
    /// </summary>
    List<HexCard> cardQueue;
    public GameObject cardQueueInstance;
    public GameObject bailoutWindow;
    public GameObject dividendWindow;


    // Use this for initialization
    void Start () {
        // Initialisation order matters. The collections must exist before CreateCardPrototypes and
        // SpawnCard use them. Prototypes must exist before Headquarters is spawned at (25, 25).
        // The queue must hold at least numberPlayableCards cards before BailoutCheck reads it.
        current = this;
        gameBoard = new HexCard[boardWidth, boardHeight];
        legalHexes = new Dictionary<string, GameObject>();
        cardQueue = new List<HexCard>();
        cardsInPlay = new List<HexCard>();
        
        CreateCardPrototypes();

        //Starter tile
        SpawnCard(cardPrototypes["Headquarters"], boardWidth/2, boardHeight/2);

        //Initial cards in queue
        AddCardToQueue("Assembly Plant");
        // Four starting cards give the queue twice the two playable slots. ProcessTurn keeps that
        // length by drawing as many cards as it discards.
        AddCardToQueue("Strip Mall");
        AddCardToQueue("Quality Assurance");
        AddCardToQueue("Franchise");
        // Shows the bailout window at once if none of the opening playable cards can be afforded.
        BailoutCheck();
    }

    /// <summary>
    /// Clones a deck prototype into the queue. The name passed in can be a weighting key such as
    /// "Chemical Plant2". The GameObject takes that key as its name, but the shown text uses the
    /// prototype's real cardName.
    /// </summary>
    void AddCardToQueue(string cardName) {
        // The prototype is inactive, so the clone starts inactive. It is activated once its text
        // is set.
        GameObject cardGO = Instantiate(cardPrototypes_deck[cardName].gameObject);
        cardGO.name = cardName;
        cardGO.GetComponentInChildren<TextMesh>(true).text = cardPrototypes_deck[cardName].cardName;
        cardGO.SetActive(true);

        cardGO.transform.SetParent(cardQueueInstance.transform);
        // New cards enter at x = 20 in queue space. RefreshCardQueue then gives each card the slot
        // it should move to.
        cardGO.transform.localPosition = new Vector3(20, 0, 0);

        // Unity's Instantiate copies only serialized fields, and delegate fields are not
        // serialized, so the abilities are copied over here. The lookup uses cardName rather than
        // the deck key, because cardPrototypes has no weighted keys such as "Chemical Plant2".
        if (cardPrototypes.ContainsKey(cardGO.GetComponent<HexCard>().cardName)) {
            cardGO.GetComponent<HexCard>().cardAbility = cardPrototypes[cardGO.GetComponent<HexCard>().cardName].cardAbility;
            cardGO.GetComponent<HexCard>().cardAbility_Priority = cardPrototypes[cardGO.GetComponent<HexCard>().cardName].cardAbility_Priority;
        }

        cardQueue.Add(cardGO.GetComponent<HexCard>());

        // Puts the whole card hierarchy on the queue's layer so it renders with the queue.
        // PlaceSpawnedCard moves it back to layer 0 when the card is placed.
        SetLayerRecursively(cardGO, cardQueueInstance.layer);

        RefreshCardQueue();
    }

    void AddCardToQueue() {
        // Picks a uniform entry of the deck dictionary, so duplicate keys weight cards. Chemical
        // Plant has three keys, so it is three times as likely as a single-key card.
        string randomName = cardPrototypes_deck.ElementAt(UnityEngine.Random.Range(0, cardPrototypes_deck.Count)).Key;
        AddCardToQueue(randomName);
    }

    void RefreshCardQueue() {
        // Walks the transform children rather than cardQueue. RemoveFromQueue unparents removed
        // cards, so they drop out of childCount at once even though Destroy only takes effect
        // later in the frame.
        for (int i=0; i<cardQueueInstance.transform.childCount; i++) {
            Transform cardTransform = cardQueueInstance.transform.GetChild(i);
            // Slots are centred on the playable group. With 2 playable and 4 queued, the x
            // positions are -1.5, -0.5, 0.5 and 1.5, so the two playable cards sit left of centre.
            cardTransform.GetComponent<PlaceHexButton>().desiredPosition = new Vector3(i - numberPlayableCards + 0.5f, 0, 0);

            if (i >= numberPlayableCards) {
                cardTransform.GetComponent<PlaceHexButton>().isClickable = false;
                SetEdgeColor(cardTransform.gameObject, Color.grey);
            } else {
                cardTransform.GetComponent<PlaceHexButton>().isClickable = true;

                // A green edge means affordable and red means too expensive. Cards beyond the
                // playable slots are grey and not clickable, whatever they cost.
                if (cardTransform.GetComponent<HexCard>().cost > GameManager.current.money) {
                    SetEdgeColor(cardTransform.gameObject, Color.red);
                } else {
                    SetEdgeColor(cardTransform.gameObject, Color.green);
                }
            }
        }
    }

    void SetBGColor(GameObject cardGO, Color col) {
        cardGO.GetComponent<SpriteRenderer>().color = col;
    }

    void SetEdgeColor(GameObject cardGO, Color col) {
        // The edge sprite is found by its child path under the instantiated card background.
        // PlaceSpawnedCard destroys this child once the card reaches the board.
        cardGO.transform.Find("HexCardBackground(Clone)/TileBackground-Edge").GetComponent<SpriteRenderer>().color = col;
    }

	public void SetCardNameToPlace (HexCard card, GameObject queueCardToDestroy) {
        // A null card or null queue object clears the selection and hides every marker.
        if (card == null || queueCardToDestroy == null) {
            cardToPlace = null;
            selectedQueueCard = null;
            HideLegalHexes();
            return;
        }

        cardToPlace = card;
        selectedQueueCard = queueCardToDestroy;

        // Markers appear only if the card is affordable. The selection is still stored either way,
        // so a later placement could still go through.
        if (card.cost <= GameManager.current.money) {
            ShowLegalHexes(card.minLegalNeighbours);
        } else {
            HideLegalHexes();
        }
    }

    void ShowLegalHexes(int minLegalNeighbours) {
        foreach (GameObject legalHex in legalHexes.Values) {
            HexLegal legalHexCC = legalHex.GetComponent<HexLegal>();

            // A multi-tile card needs that many free adjacent legal cells so its extra tiles can
            // spawn; markers with fewer are hidden, and zero shows every marker.
            legalHex.SetActive(legalHexCC.legalNeighbours.Count >= minLegalNeighbours);
        }
    }

    void HideLegalHexes() {
        foreach (GameObject legalHex in legalHexes.Values) {
            legalHex.SetActive(false);
        }
    }

    void CalcLegalHexes(GameObject placedTile) {
        int placed_x = placedTile.GetComponent<HexCard>().x;
        int placed_y = placedTile.GetComponent<HexCard>().y;

        // The cell just filled can no longer take a tile, so its marker is destroyed and its key
        // freed.
        if (legalHexes.ContainsKey(placed_x+"_"+placed_y)) {
            Destroy(legalHexes[placed_x+"_"+placed_y]);
            legalHexes.Remove(placed_x+"_"+placed_y);
        }

        // Odd rows sit half a hex to the right (see CoordToWorld), so the diagonal neighbours of
        // row y are at x-1+oddRow and x+oddRow, where oddRow is 1 on odd rows and 0 on even ones.
        // Example: on row 3 the upper neighbours of x=10 are x=10 and x=11; on row 4 they are x=9
        // and x=10.
        int oddRow = placed_y % 2;

        // A free cell gets a marker only if the new tile is its single occupied neighbour. A free
        // cell with more neighbours already got its marker when an earlier tile was placed, and
        // adding it again would throw on the duplicate dictionary key. The same test is repeated
        // for all six neighbours.
        if (GetHexAt(placed_x - 1, placed_y) == null && GetNeighbours(placed_x - 1, placed_y).Count == 1) {
            GameObject hexGO = Instantiate(legalHexPrefab, CoordToWorld(placed_x - 1, placed_y), Quaternion.identity);
            hexGO.GetComponent<HexLegal>().x = placed_x - 1;
            hexGO.GetComponent<HexLegal>().y = placed_y;
            legalHexes.Add(hexGO.GetComponent<HexLegal>().x+"_"+hexGO.GetComponent<HexLegal>().y, hexGO);
        }

        if (GetHexAt(placed_x + 1, placed_y) == null && GetNeighbours(placed_x + 1, placed_y).Count == 1) {
            GameObject hexGO = Instantiate(legalHexPrefab, CoordToWorld(placed_x + 1, placed_y), Quaternion.identity);
            hexGO.GetComponent<HexLegal>().x = placed_x + 1;
            hexGO.GetComponent<HexLegal>().y = placed_y;
            legalHexes.Add(hexGO.GetComponent<HexLegal>().x+"_"+hexGO.GetComponent<HexLegal>().y, hexGO);
        }

        if (GetHexAt(placed_x - 1 + oddRow, placed_y + 1) == null && GetNeighbours(placed_x - 1 + oddRow, placed_y + 1).Count == 1) {
            GameObject hexGO = Instantiate(legalHexPrefab, CoordToWorld(placed_x - 1 + oddRow, placed_y + 1), Quaternion.identity);
            hexGO.GetComponent<HexLegal>().x = placed_x - 1 + oddRow;
            hexGO.GetComponent<HexLegal>().y = placed_y+1;
            legalHexes.Add(hexGO.GetComponent<HexLegal>().x+"_"+hexGO.GetComponent<HexLegal>().y, hexGO);
        }

        if (GetHexAt(placed_x + oddRow, placed_y + 1) == null && GetNeighbours(placed_x + oddRow, placed_y + 1).Count == 1) {
            GameObject hexGO = Instantiate(legalHexPrefab, CoordToWorld(placed_x + oddRow, placed_y + 1), Quaternion.identity);
            hexGO.GetComponent<HexLegal>().x = placed_x + oddRow;
            hexGO.GetComponent<HexLegal>().y = placed_y+1;
            legalHexes.Add(hexGO.GetComponent<HexLegal>().x+"_"+hexGO.GetComponent<HexLegal>().y, hexGO);
        }

        if (GetHexAt(placed_x-1 + oddRow, placed_y - 1) == null && GetNeighbours(placed_x-1 + oddRow, placed_y-1).Count == 1) {
            GameObject hexGO = Instantiate(legalHexPrefab, CoordToWorld(placed_x - 1 + oddRow, placed_y-1), Quaternion.identity);
            hexGO.GetComponent<HexLegal>().x = placed_x - 1 + oddRow;
            hexGO.GetComponent<HexLegal>().y = placed_y-1;
            legalHexes.Add(hexGO.GetComponent<HexLegal>().x+"_"+hexGO.GetComponent<HexLegal>().y, hexGO);
        }

        if (GetHexAt(placed_x + oddRow, placed_y-1) == null && GetNeighbours(placed_x + oddRow, placed_y-1).Count == 1) {
            GameObject hexGO = Instantiate(legalHexPrefab, CoordToWorld(placed_x + oddRow, placed_y-1), Quaternion.identity);
            hexGO.GetComponent<HexLegal>().x = placed_x + oddRow;
            hexGO.GetComponent<HexLegal>().y = placed_y-1;
            legalHexes.Add(hexGO.GetComponent<HexLegal>().x+"_"+hexGO.GetComponent<HexLegal>().y, hexGO);
        }

        // Each new marker changes the adjacency counts of the markers around it, so every marker's
        // legalNeighbours list is rebuilt, not only the new ones.
        CalcLegalNeighbour();
        // Markers stay hidden until a card is selected and ShowLegalHexes filters them.
        HideLegalHexes();
    }

    void CalcLegalNeighbour() {
        foreach (GameObject legalHexGO in legalHexes.Values) {
            HexLegal legalHexCC = legalHexGO.GetComponent<HexLegal>();

            if (legalHexCC == null) {
                Debug.LogError(legalHexGO.name + " has no HexLegal component?");
            }

            // ShowLegalHexes compares the size of this list with a card's minLegalNeighbours.
            legalHexCC.legalNeighbours = GetLegalNeighbours(legalHexCC.x, legalHexCC.y);
        }
    }

    List<HexCard> GetNeighbours(int x, int y) {
        List<HexCard> n = new List<HexCard>();
        // Uses the same odd-row offset as CalcLegalHexes. Row 2 looks at x-1 and x on the rows
        // above and below, while row 3 looks at x and x+1.
        int oddRow = y%2;

        n.Add(GetHexAt(x-1, y));
        n.Add(GetHexAt(x+1, y));

        n.Add(GetHexAt(x-1+oddRow, y + 1));
        n.Add(GetHexAt(x  +oddRow, y + 1));

        n.Add(GetHexAt(x-1+oddRow, y - 1));
        n.Add(GetHexAt(x  +oddRow, y - 1));

        // Clean list
        int i = 0;
        // Off-board and empty cells come back null from GetHexAt and are removed. The result is
        // the 0 to 6 tiles that are actually placed around the cell.
        while (i < n.Count) {
            if (n[i] == null) {
                n.RemoveAt(i);
            } else {
                i += 1;
            }
            
        }

        return n;
    }

    List<HexLegal> GetLegalNeighbours (int x, int y) {
        List<HexLegal> n = new List<HexLegal>();
        int oddRow = y % 2;

        // The Dictionary indexer throws KeyNotFoundException when a cell has no marker. Each empty
        // catch just skips that direction, so only existing markers are collected.
        try {
            n.Add(legalHexes[(x-1)+"_"+y].GetComponent<HexLegal>());
        } catch {
        }
        try {
            n.Add(legalHexes[(x + 1)+"_"+y].GetComponent<HexLegal>());
        } catch {
        }

        try {
            n.Add(legalHexes[(x-1+oddRow)+"_"+(y + 1)].GetComponent<HexLegal>());
        } catch {
        }
        try {
            n.Add(legalHexes[(x + oddRow)+"_"+(y + 1)].GetComponent<HexLegal>());
        } catch {
        }

        try {
            n.Add(legalHexes[(x-1+oddRow) + "_" + (y - 1)].GetComponent<HexLegal>());
        } catch {
        }
        try {
            n.Add(legalHexes[(x + oddRow) + "_" + (y - 1)].GetComponent<HexLegal>());
        } catch {
        }

        // Clean list
        int i = 0;
        // Removes the null results that GetComponent gives when a marker object has no HexLegal.
        while (i < n.Count) {
            if (n[i] == null) {
                n.RemoveAt(i);
            } else {
                i += 1;
            }
            
        }

        return n;
    }

    HexCard GetHexAt(int x, int y) {
        // Out-of-range coordinates act as empty cells, so neighbour scans at the board edge need
        // no extra checks.
        if(x < 0|| x >= boardWidth || y < 0 || y >= boardHeight) {
            return null;
        }

        return gameBoard[x,y];
    }

    void RemoveFromQueue(GameObject cardGO) {
        if (cardGO == null) {
            return;
        }

        // Detaches the card without destroying it. Callers either Destroy it first or, in
        // PlaceQueueCard, reuse it as the board tile.
        cardQueue.Remove(cardGO.GetComponent<HexCard>());
        cardGO.transform.SetParent(null);
        cardGO.GetComponent<PlaceHexButton>().isClickable = false;

        // Clears the static button selection so a card that has left the queue does not stay
        // selected.
        if (PlaceHexButton.selectedButton == cardGO.GetComponent<PlaceHexButton>()) {
            PlaceHexButton.selectedButton = null;
        }
    }

    public void SkipTurn() {
        if (GameManager.current.IsGameOver()) {return;}

        HideLegalHexes();

        // Destroy is deferred to the end of the frame, so the object is still usable in the
        // RemoveFromQueue call that follows. Skipping discards this front card, and ProcessTurn
        // then discards the remaining playable ones.
        Destroy(cardQueue[0].gameObject);
        RemoveFromQueue(cardQueue[0].gameObject);
        ProcessTurn();
    }

    void ProcessTurn() {
        // Destroying other playble cards
        for (int i = 0; i < numberPlayableCards - 1; i++) {
            // The card played or skipped has already left the queue, so numberPlayableCards - 1
            // more are dropped. With 2 playable, one play plus this single discard removes both
            // slots.
            Destroy(cardQueue[0].gameObject);
            RemoveFromQueue(cardQueue[0].gameObject);
        }

        // Drawing new cards
        for (int i = 0; i < numberPlayableCards; i++) {
            // Draws as many cards as were removed, so the queue length stays the same.
            AddCardToQueue();
        }

        // Priority Abilities
        for (int i=0; i < cardsInPlay.Count; i++) {
            // Priority abilities all run before any income. The loop is by index and rereads Count
            // on each pass, so tiles spawned here, such as the Mega Mall extras or Toxic Waste,
            // are appended and visited in the same pass. A foreach would throw on the change.
            HexCard card = cardsInPlay[i];
            if (card.cardAbility_Priority != null){
                card.cardAbility_Priority(card);
            }
        }

        // Tile Abilities
        for (int i=0; i < cardsInPlay.Count; i++) {
            // A card placed this turn is already in cardsInPlay, so it earns income and runs its
            // ability in the same turn it was built.
            HexCard card = cardsInPlay[i];

            // Each card's base income and growth are applied before its ability, so ability
            // bonuses add on top.
            GameManager.current.ChangeMoney(card, card.income, true);
            GameManager.current.ChangeShareValue(card, card.growth);

            if (card.cardAbility != null){
                card.cardAbility(card);
            }

            // Incremented after both ability phases. A Nuclear Reactor therefore sees turnsInPlay
            // 0 on the turn it is placed, and spawns waste only from the next turn on.
            card.turnsInPlay++;
        }

        // Decrease Turns Left
        GameManager.current.ChangeTurnsLeft(null, -1);

        // Pay dividends
        int dividends = Mathf.Max((GameManager.current.money - 20) / 5, 0);
        // dividends is the cash above 20, divided by 5 with integer division and floored at 0. For
        // example, money 47 pays (47 - 20) / 5 = 5, money 22 pays 0, and money 10 gives -2, which
        // clamps to 0. The amount paid out is also added to share value.
        GameManager.current.ChangeMoney(null, -dividends, false);
        StatsManager.current.dividends += dividends;
        GameManager.current.ChangeShareValue(null, dividends);
        if (dividends > 0) {
            dividendWindow.SetActive(true);
            dividendWindow.GetComponentInChildren<Text>().text = "Dividends Paid to Investors: $" + dividends + "/month";
        } else {
            dividendWindow.SetActive(false);
        }

        GameManager.current.UpdateTexts();

        // If the game has ended, the queue refresh and the bailout check are skipped.
        if (GameManager.current.IsGameOver()) {return;}
        
        // Recolours against the money left after this turn and applies a changed
        // numberPlayableCards.
        RefreshCardQueue();
        BailoutCheck();
    }

    void BailoutCheck() {
        bool bailoutNeeded = true;
        for(int i=0; i<numberPlayableCards; i++) {
            // Needs at least numberPlayableCards cards in the queue. One affordable playable card
            // is enough to hide the window.
            if(cardQueue[i].cost <= GameManager.current.money) {
                bailoutNeeded = false;
                break;
            }
        }

        if(bailoutNeeded) {
            bailoutWindow.SetActive(true);
        } else {
            bailoutWindow.SetActive(false);
        }
    }

    public void PlaceBailout() {
        if (GameManager.current.IsGameOver()) {return;}

        // Picks any marker, hidden or shown, with equal chance. The Government Bailout needs no
        // minimum number of free neighbours.
        GameObject randomHexGO = legalHexes.ElementAt(UnityEngine.Random.Range(0, legalHexes.Values.Count)).Value;

        // As with a normal play, only the front card is removed here, and ProcessTurn discards the
        // rest.
        Destroy(cardQueue[0].gameObject);
        RemoveFromQueue(cardQueue[0].gameObject);

        Tooltip.current.gameObject.SetActive(false);

        GameObject bailoutGO = SpawnCard(cardPrototypes["Government Bailout!"], 
            randomHexGO.GetComponent<HexLegal>().x, randomHexGO.GetComponent<HexLegal>().y);
        // The bailout's cost is -10, so charging its negative cost adds 10 money and records 10 as
        // revenue.
        GameManager.current.ChangeMoney(bailoutGO.GetComponent<HexCard>(), -cardPrototypes["Government Bailout!"].cost, false);
        StatsManager.current.revenue += -cardPrototypes["Government Bailout!"].cost;

        // Starts the tile offset by (5, -5) from its board slot, while desiredPosition still holds
        // the slot itself.
        bailoutGO.transform.localPosition = bailoutGO.GetComponent<PlaceHexButton>().desiredPosition + new Vector3(5, -5, 0);

        ProcessTurn();
    }

    public void PlaceQueueCard(int x, int y) {
        if (GameManager.current.IsGameOver()) {return;}

        // Detaches the selected queue card so it can become the board tile instead of being
        // destroyed.
        RemoveFromQueue(selectedQueueCard);

        GameObject card = PlaceSpawnedCard(selectedQueueCard.GetComponent<HexCard>(), x, y);
        // Charges cardToPlace's cost. A negative cost, such as Franchise's -5, adds money.
        GameManager.current.ChangeMoney(card.GetComponent<HexCard>(), -cardToPlace.cost, false);
        StatsManager.current.construction += cardToPlace.cost;

        ProcessTurn();
    }

    GameObject PlaceSpawnedCard(HexCard card, int x, int y) {
        // Returns null once the game is over. PlaceQueueCard and PlaceBailout return early
        // themselves when the game is over.
        if (GameManager.current.IsGameOver()) {return null;}

        GameObject cardGO = card.gameObject;
        // The board position is set as desiredPosition, the slot the card should end up at.
        cardGO.GetComponent<PlaceHexButton>().desiredPosition = CoordToWorld(x, y);

        // Layer 0 takes the card out of the queue's layer and into the board's.
        SetLayerRecursively(cardGO, 0);

        // Overwrites the cell without checking it. Callers pass marker coordinates, and markers
        // only sit on empty cells.
        gameBoard[x, y] = cardGO.GetComponent<HexCard>();
        cardGO.GetComponent<HexCard>().x = x;
        cardGO.GetComponent<HexCard>().y = y;

        cardsInPlay.Add(cardGO.GetComponent<HexCard>());

        // The coloured edge only matters while the card is in the queue, so it is removed on
        // placement.
        Destroy(cardGO.transform.Find("HexCardBackground(Clone)/TileBackground-Edge").gameObject);

        // Links are made both ways. Tiles that were already placed add the newcomer to their
        // lists, so adjacency abilities see tiles built later.
        List<HexCard> neighbours = GetNeighbours(x, y);
        cardGO.GetComponent<HexCard>().neighbours = neighbours;

        foreach (HexCard n in neighbours) {
            n.neighbours.Add(cardGO.GetComponent<HexCard>());
        }

        // Must run after the card is written into gameBoard, because the neighbour counts in
        // CalcLegalHexes include it.
        CalcLegalHexes(cardGO);
        return cardGO;
    }

    GameObject SpawnCard(HexCard cardPrototype, int x, int y) {
        if (GameManager.current.IsGameOver()) {return null;}

        // Used for tiles that never pass through the queue: the starting Headquarters, the bailout
        // and ability spawns.
        GameObject cardGO = Instantiate(cardPrototype.gameObject, CoordToWorld(x, y), Quaternion.identity);
        cardGO.GetComponent<PlaceHexButton>().isClickable = false;
        // The clone has no parent, so its localPosition is the world position from CoordToWorld.
        cardGO.GetComponent<PlaceHexButton>().desiredPosition = cardGO.transform.localPosition;
        cardGO.name = cardPrototype.cardName+"_"+x+"_"+y;

        // Reattaches the delegates that Instantiate does not copy, the same as in AddCardToQueue.
        if (cardPrototypes.ContainsKey(cardPrototype.cardName)) {
            cardGO.GetComponent<HexCard>().cardAbility = cardPrototypes[cardPrototype.cardName].cardAbility;
            cardGO.GetComponent<HexCard>().cardAbility_Priority = cardPrototypes[cardPrototype.cardName].cardAbility_Priority;
        }

        // The prototype is inactive, so the clone must be activated before it goes on the board.
        cardGO.SetActive(true);
        return PlaceSpawnedCard(cardGO.GetComponent<HexCard>(), x, y);
    }

    public void SetLayerRecursively(GameObject go, int layerNumber)
    {
        // GetComponentsInChildren includes the root and, with true, inactive children too, so
        // every object in the hierarchy changes layer.
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true)) {
            trans.gameObject.layer = layerNumber;
        }
    }

    public Vector2 CoordToWorld(int x, int y) {
        // Odd rows are shifted half a column. (2, 2) maps to (1.738, 1.516), and (3, 1) maps to
        // (3.5 × 0.869, 0.758) = (3.0415, 0.758).
        if (y % 2 == 0) {
            return new Vector2(x * hex_x_offset, y * hex_y_offset);
        } else {
            return new Vector2((x + 0.5f) * hex_x_offset, y * hex_y_offset);
        }
    }

    void CreateCard(string name, CardType cardType, string keyword, int cost, int income, int growth, string cardText, 
        Action<HexCard> cardAbility, Action<HexCard> cardAbility_Priority = null) {

        // Prototypes are built in code as inactive children of the manager. They are only cloned,
        // never placed directly.
        GameObject prototype = new GameObject(name);
        prototype.transform.SetParent(this.transform);

        // The card back supplies all the visuals and text. It is parented without keeping world
        // position.
        GameObject cardBack = Instantiate(cardBackPrefab);
        cardBack.transform.SetParent(prototype.transform, false);

        HexCard hexCard_p = prototype.AddComponent<HexCard>();
        hexCard_p.cardName = name;
        hexCard_p.cardType = cardType;
        hexCard_p.cardText = cardText;
        hexCard_p.cost = cost;
        hexCard_p.income = income;
        hexCard_p.growth = growth;
        hexCard_p.keyword = keyword;
        hexCard_p.cardAbility = cardAbility;
        hexCard_p.cardAbility_Priority = cardAbility_Priority;

        // cardColors and cardSymbols are indexed by the CardType value.
        cardBack.GetComponent<SpriteRenderer>().color = HexCard.cardColors[(int) hexCard_p.cardType];

        string emptySymbol = "<quad material=5 size=1 x=0 y=0 width=0.0001 height=0.0001 />";
        cardBack.transform.Find("Card Title").GetComponentInChildren<TextMesh>().text = hexCard_p.name;
        cardBack.transform.Find("Card Text").GetComponentInChildren<TextMesh>().text = hexCard_p.cardText + emptySymbol;      //Hack to make text bigger
        cardBack.transform.Find("Card Type Icon").GetComponentInChildren<TextMesh>().text
                = HexCard.cardSymbols[(int) hexCard_p.cardType] + emptySymbol;
        cardBack.transform.Find("Keyword").GetComponentInChildren<TextMesh>().text = hexCard_p.keyword;

        // A negative cost is a gain, so it is shown green.
        if(hexCard_p.cost < 0) {
            cardBack.transform.Find("Card Cost").GetComponentInChildren<TextMesh>().color = new Color(0, 0.6f, 0);
        }
        cardBack.transform.Find("Card Cost").GetComponentInChildren<TextMesh>().text = "$" + hexCard_p.cost.ToString() + "m";

        cardBack.transform.Find("Card Income").GetComponentInChildren<TextMesh>().text = hexCard_p.income.ToString() + "¤";
        if(hexCard_p.income >= 0) {
            cardBack.transform.Find("Card Income").GetComponentInChildren<TextMesh>().color = new Color(0, 0.6f, 0);
        } else {
            cardBack.transform.Find("Card Income").GetComponentInChildren<TextMesh>().color = Color.red;
        }

        cardBack.transform.Find("Card Growth").GetComponentInChildren<TextMesh>().text
            = hexCard_p.growth.ToString() + (hexCard_p.growth < 0 ? "▼" : "▲");
        if(hexCard_p.growth >= 0) {
            cardBack.transform.Find("Card Growth").GetComponentInChildren<TextMesh>().color = new Color(0, 0.6f, 0);
        } else {
            cardBack.transform.Find("Card Growth").GetComponentInChildren<TextMesh>().color = Color.red;
        }

        // The card back's PolygonCollider2D shape is copied to a new collider on the root, and the
        // child's collider is destroyed. The root had no collider before this, so
        // GetComponentInChildren finds the child's.
        PolygonCollider2D collider_p = prototype.GetComponentInChildren<PolygonCollider2D>();
        prototype.AddComponent<PolygonCollider2D>().points = collider_p.points;
        Destroy(collider_p);

        PlaceHexButton hexButton_p = prototype.AddComponent<PlaceHexButton>();
        hexButton_p.cardPrototype = hexCard_p;

        // Kept inactive so the prototype itself takes no part in play. Clones start inactive and
        // are activated on use.
        prototype.SetActive(false);

        // Dictionary.Add throws on a duplicate name, so every card name must be unique.
        cardPrototypes.Add(name, hexCard_p);
        cardPrototypes_deck.Add(name, hexCard_p);
    }

    string SYM_MANU() {
        return HexCard.cardSymbols[(int) CardType.Manufacturing];
    }
    string SYM_MARK() {
        return HexCard.cardSymbols[(int) CardType.Marketing];
    }
    string SYM_SALES() {
        return HexCard.cardSymbols[(int) CardType.Sales];
    }
    string SYM_ADMIN() {
        return HexCard.cardSymbols[(int) CardType.Administration];
    }

    void CreateCardPrototypes() {
        // Every card goes into both dictionaries. Spawn-only cards are removed from the deck right
        // after they are created, and extra deck keys raise how often a card is drawn.
        cardPrototypes = new Dictionary<string, HexCard>();
        cardPrototypes_deck = new Dictionary<string, HexCard>();

        CreateCard("Mine", CardType.Manufacturing, string.Empty, 6, 0, 0, "+1¤ per Adjacent\n" + SYM_MANU(), 
                (c) => { CA_AdjacentType(c, CardType.Manufacturing, 1, 0); });

        CreateCard("Mars Mining Co.", CardType.Manufacturing, "Offshore", 18, 0, 0, "+5¤ per Adjacent\n" + SYM_MANU(), 
                (c) => { CA_AdjacentType(c, CardType.Manufacturing, 5, 0); });

        CreateCard("Assembly Plant", CardType.Manufacturing, string.Empty, 3, 1, 0, string.Empty, NoAbility);

        CreateCard("Nuclear Reactor", CardType.Manufacturing, string.Empty, 20, 3, 0, "Spawn Toxic Waste\n each Month",
                null, (card) => { if(card.turnsInPlay > 0) { CA_SpawnNeighbour(card, "Toxic Waste"); } });

        CreateCard("Toxic Waste", CardType.Manufacturing, "Chemical", 0, 1, 0, "<color=red>-1▼</color> per\nAdjacent " + SYM_MARK() + SYM_SALES() + SYM_ADMIN(), 
                (c) => { 
                    CA_AdjacentType(c, CardType.Marketing, 0, -1);
                    CA_AdjacentType(c, CardType.Sales, 0, -1);
                    CA_AdjacentType(c, CardType.Administration, 0, -1);
                });
        // Nuclear Reactor can still spawn it, because the spawn uses cardPrototypes.
        cardPrototypes_deck.Remove("Toxic Waste");
        //This card is spawned by "Nuclear Reactor", but can never be drawn by itself.

        CreateCard("Import Centre", CardType.Manufacturing, "Offshore", 12, 1, 0, "+1¤ per Adjacent\n" + SYM_SALES(), 
                (c) => { CA_AdjacentType(c, CardType.Sales, 1, 0); });

        CreateCard("Chemical Plant", CardType.Manufacturing, "Chemical", 12, 1, 0, "+1¤ per Adjacent\n[Chemical]", 
                (c) => { CA_AdjacentKeyword(c, "Chemical", 1, 0); });
        // Three deck keys point to the same prototype, so Chemical Plant is three times as likely
        // to be drawn.
        cardPrototypes_deck.Add("Chemical Plant2", cardPrototypes["Chemical Plant"]);
        cardPrototypes_deck.Add("Chemical Plant3", cardPrototypes["Chemical Plant"]);

        CreateCard("Pharmaceuticals", CardType.Manufacturing, "Chemical", 8, 1, 0, string.Empty, NoAbility);

        CreateCard("Cosmetics Co.", CardType.Manufacturing, "Chemical", 10, 1, 1, string.Empty, NoAbility);

        CreateCard("Sweat Shop", CardType.Manufacturing, "Offshore", 0, 1, -1, string.Empty, NoAbility);

        CreateCard("Social Media Presence", CardType.Marketing, "Internet", 5, -1, 2, string.Empty, NoAbility);

        CreateCard("Marketing Firm", CardType.Marketing, "Media", 8, -2, 3, string.Empty, NoAbility);

        CreateCard("Viral Video", CardType.Marketing, "Internet", 10, 0, 0, "SPREADS ON ITS OWN\nIncreases Stock by 5.", 
                (c) => {
                    CA_OneTimeShareValue(c, 5);
                    // The ability runs only once, because CA_OneTimeShareValue clears cardAbility.
                    // It then sets a priority action so that next turn one adjacent Viral Video is
                    // spawned and the action clears itself. Each new copy repeats this, so one
                    // copy spreads per turn while markers remain next to it.
                    c.cardAbility_Priority = (c2) => { CA_SpawnNeighbour(c2, "Viral Video"); c2.cardAbility_Priority = null; };
                });

        CreateCard("TV Station", CardType.Marketing, "Media", 18, -2, 4, "+3¤ per Adjacent\n[Media]", 
                (c) => { CA_AdjacentKeyword(c, "Media", 3, 0); });

        CreateCard("Radio Station", CardType.Marketing, "Media", 12, -1, 2, "+2¤ per Adjacent\n[Media]", 
                (c) => { CA_AdjacentKeyword(c, "Media", 2, 0); });

        CreateCard("Newspaper", CardType.Marketing, "Media", 6, 0, 1, "+1¤ per Adjacent\n[Media]", 
                (c) => { CA_AdjacentKeyword(c, "Media", 1, 0); });

        CreateCard("Celebrity Endorsement", CardType.Marketing, "Media", 4, 0, 1, "+2¤ for EACH\n[Cosmetics Co.]", 
                (c) => { CA_EachOtherNamed(c, "Cosmetics Co.", 2, 0); });

        CreateCard("Strip Mall", CardType.Sales, string.Empty, 7, 1, 0, "+1¤ per Adjacent\n" + SYM_SALES(), 
                (c) => { CA_AdjacentType(c, CardType.Sales, 1, 0); });

        CreateCard("Department Store", CardType.Sales, string.Empty, 12, 3, 0, string.Empty, NoAbility);

        CreateCard("Mail-Order Service", CardType.Sales, string.Empty, 3, 1, 0, string.Empty, NoAbility);

        CreateCard("e-Commerce Site", CardType.Sales, "Internet", 10, 1, 1, "+1¤ per Adjacent\n[Internet]", 
                (c) => { CA_AdjacentKeyword(c, "Internet", 1, 0); });
        cardPrototypes_deck.Add("e-Commerce Site2", cardPrototypes["e-Commerce Site"]);
        cardPrototypes_deck.Add("e-Commerce Site3", cardPrototypes["e-Commerce Site"]);

        CreateCard("Franchise", CardType.Sales, string.Empty, -5, 1, 0, "<color=green>GAIN $5</color> when built.\n<color=#ff0000ff>-1¤</color> per Adjacent " + 
                SYM_SALES(), (c) => { CA_AdjacentType(c, CardType.Sales, -1, 0); });

        CreateCard("Overseas Expansion", CardType.Sales, "Offshore", 5, -1, 1, "+2¤ per Adjacent\n[Offshore]", 
                (c) => { CA_AdjacentKeyword(c, "Offshore", 2, 0); });

        CreateCard("Hostile Takeover", CardType.Sales, string.Empty, 10, 1, 1, "+1¤ +1▲ for EACH other\nHostile Takeover", 
                (c) => { CA_EachOtherNamed(c, "Hostile Takeover", 1, 1); });
        cardPrototypes_deck.Add("Hostile Takeover2", cardPrototypes["Hostile Takeover"]);
        cardPrototypes_deck.Add("Hostile Takeover3", cardPrototypes["Hostile Takeover"]);

        CreateCard("Export Hub", CardType.Sales, "Offshore", 20, 1, 1, "+3¤ per Adjacent" + SYM_MANU(), 
                (c) => { CA_AdjacentType(c, CardType.Manufacturing, 3, 0); });

        CreateCard("Headquarters", CardType.Administration, "Office", 0, 1, 0, string.Empty, NoAbility);
        // Only Start places Headquarters, so it is never drawn.
        cardPrototypes_deck.Remove("Headquarters");

        CreateCard("Human Resources", CardType.Administration, "Office", 5, -1, 0, "+1▲ for Adjacent\n" + SYM_ADMIN(), 
            (c) => { CA_AdjacentType(c, CardType.Administration, 0, 1); });

        CreateCard("Legal Team", CardType.Administration, "Office", 15, -2, 3, string.Empty, NoAbility);

        CreateCard("Executive Offices", CardType.Administration, "Office", 15, -3, 5, string.Empty, NoAbility);

        CreateCard("Corporate Retreat", CardType.Administration, string.Empty, 10, 0, 2, "+2▲ per Adjacent\n[Offshore]", 
                (c) => { CA_AdjacentKeyword(c, "Offshore", 0, 2); });

        CreateCard("Tax Shelter", CardType.Administration, "Offshore", 10, 0, 1, "Gain 2 Months\nBefore Audit", 
            (c) => { CA_ChangeTurnsLeft(c, 2); });

        CreateCard("Patent Lawyer", CardType.Administration, "Office", 15, 0, 1, "+1▲ per Adjacent\n" + SYM_MANU(), 
                (c) => { CA_AdjacentType(c, CardType.Manufacturing, 0, 1); });

        CreateCard("IT Dept.", CardType.Administration, "Internet", 10, -1, 0, "+1¤ for EACH\n[Office]", 
                (c) => { CA_EachOtherKeyword(c, "Office", 1, 0); });

        CreateCard("Research Dept.", CardType.Administration, "Chemical", 15, -3, 2, "You have 3 cards\nto choose from.", 
                (c) => {
                    CA_ChangeNumberPlaybleCards(c, 3);
                    // Besides running once, the ability removes Research Dept. from the deck, so
                    // no further copy is drawn.
                    cardPrototypes_deck.Remove(c.cardName);
                });

        CreateCard("Parking Lot", CardType.Administration, string.Empty, 3, 0, 0, "+1▲ per Adjacent\n[Office]", 
                (c) => { CA_AdjacentKeyword(c, "Office", 0, 1); });

        CreateCard("Finance Dept.", CardType.Administration, "Office", 25, 0, 0, "10% of Cash\nas ▲", 
                (c) => { CA_MoneyToSharePrice(c, 0.1f); });

        CreateCard("Support Callcenters", CardType.Administration, "Offshore", 5, 0, 0, "+1¤ per Adjacent\n[Offshore]", 
                (c) => { CA_AdjacentKeyword(c, "Offshore", 1, 0); });

        CreateCard("Quality Assurance", CardType.Administration, "Office", 8, 0, 0, "+2¤ per Adjacent\n" + SYM_MANU(), 
                (c) => { CA_AdjacentType(c, CardType.Manufacturing, 2, 0); });

        CreateCard("Employee Housing", CardType.Administration, string.Empty, 5, 1, 0, string.Empty, NoAbility);

        CreateCard("Government Bailout!", CardType.Administration, string.Empty, -10, 0, -2, "Too big to Fail!", NoAbility);
        cardPrototypes_deck.Remove("Government Bailout!");

        CreateCard("Bribe Senator", CardType.Administration, "Crime", 20, 0, 0, "Gain 4 Months\nBefore Audit", 
            (c) => { CA_ChangeTurnsLeft(c, 4); });


        CreateCard("Dwarven Mug Factory", CardType.Manufacturing, string.Empty, 5, 0, 0, "+1¤ per Adjacent \n" + SYM_SALES(), 
                (c) => { CA_AdjacentType(c, CardType.Sales, 1, 0); });

        CreateCard("Mega Mall", CardType.Sales, string.Empty, 20, 2, 0, "Spawns 2 more tiles!\n<b>Size: 3</b>", 
                null, (c) => {
                    CA_SpawnNeighbour(c, "Mall Warehouse");
                    CA_SpawnNeighbour(c, "Mall Theater");
                    c.cardAbility_Priority = null;
                });
        // At least 2 free neighbouring markers are needed so both extra tiles have room.
        // ShowLegalHexes hides markers with fewer.
        cardPrototypes["Mega Mall"].minLegalNeighbours = 2;

        CreateCard("Mall Warehouse", CardType.Manufacturing, string.Empty, 0, 2, 0, string.Empty, (c) => {});
        cardPrototypes_deck.Remove("Mall Warehouse");

        CreateCard("Mall Theater", CardType.Marketing, "Media", 0, 2, 0, string.Empty, (c) => {});
        cardPrototypes_deck.Remove("Mall Theater");


        CreateCard("Sports Arena", CardType.Marketing, "Media", 10, -1, 2, "Spawns 1 more tile!\n<b>Size: 2</b>", 
            null, (c) => {
                CA_SpawnNeighbour(c, "Ticket Sales");
                c.cardAbility_Priority = null;
            });
        // One free neighbouring marker is needed for the Ticket Sales tile.
        cardPrototypes["Sports Arena"].minLegalNeighbours = 1;

        CreateCard("Ticket Sales", CardType.Sales, "Media", 0, -1, 2, "+1¤ per Adjacent" + SYM_SALES(), 
                (c) => { CA_AdjacentType(c, CardType.Sales, 1, 0); });
        cardPrototypes_deck.Remove("Ticket Sales");
    }

//----- CARD ABILITIES -----
    public void NoAbility (HexCard card) {}

    /// <summary>
    /// Adds income_mod and growth_mod once per matching neighbour. For example, a Mine next to
    /// three Manufacturing tiles gains 3.
    /// </summary>
    void CA_AdjacentType (HexCard card, CardType neighbour_type, int income_mod, int growth_mod) {
        foreach (HexCard neighbour in card.neighbours) {
            if (neighbour != null)
            if (neighbour.cardType == neighbour_type) {
                GameManager.current.ChangeMoney(card, income_mod, true);
                GameManager.current.ChangeShareValue(card, growth_mod);
            }
        }
    }

    /// <summary>
    /// Works like CA_AdjacentType but matches the keyword string. A card with an empty keyword
    /// never matches a named keyword.
    /// </summary>
    void CA_AdjacentKeyword (HexCard card, string keyword, int income_mod, int growth_mod) {
        foreach (HexCard neighbour in card.neighbours) {
            if (neighbour != null)
            if (neighbour.keyword == keyword) {
                GameManager.current.ChangeMoney(card, income_mod, true);
                GameManager.current.ChangeShareValue(card, growth_mod);
            }
        }
    }

    /// <summary>
    /// Counts every other tile on the board, not just neighbours. The card itself is excluded.
    /// </summary>
    void CA_EachOtherKeyword (HexCard card, string keyword, int income_mod, int growth_mod) {
        foreach (HexCard otherCard in cardsInPlay) {
            if (otherCard != card && otherCard.keyword == keyword) {
                GameManager.current.ChangeMoney(card, income_mod, true);
                GameManager.current.ChangeShareValue(card, growth_mod);
            }
        }
    }

    /// <summary>
    /// For example, with three Hostile Takeovers in play, each one gains 2 income and 2 growth per
    /// turn on top of its base values.
    /// </summary>
    void CA_EachOtherNamed (HexCard card, string cardName, int income_mod, int growth_mod) {
        foreach (HexCard otherCard in cardsInPlay) {
            if (otherCard != card && otherCard.cardName == cardName) {
                GameManager.current.ChangeMoney(card, income_mod, true);
                GameManager.current.ChangeShareValue(card, growth_mod);
            }
        }
    }

    /// <summary>
    /// Matches by cardName among adjacent tiles only.
    /// </summary>
    void CA_AdjacentNamed (HexCard card, string cardName, int income_mod, int growth_mod) {
        foreach (HexCard neighbour in card.neighbours) {
            if (neighbour != card && neighbour.cardName == cardName) {
                GameManager.current.ChangeMoney(card, income_mod, true);
                GameManager.current.ChangeShareValue(card, growth_mod);
            }
        }
    }

    void CA_MoneyToSharePrice (HexCard card, float ratio) {
        // Converts a share of current cash into share value. At 0.1 and 50 money, share value
        // rises by 5.
        GameManager.current.ChangeShareValue(card, GameManager.current.money * ratio);
    }

    void CA_ChangeNumberPlaybleCards (HexCard card, int newAmount) {
        // Clearing the ability makes it run once.
        card.cardAbility = null;
        // Raising the count draws two extra cards. Going from 2 to 3 takes the queue from 4 to 6
        // cards, twice the new playable count. This runs during ProcessTurn's tile phase, so the
        // RefreshCardQueue that follows already uses the new count.
        if (newAmount > numberPlayableCards) {
            AddCardToQueue();
            AddCardToQueue();
        } else if (newAmount < numberPlayableCards) {
            // Lowering the count takes two cards off the front of the queue.
            RemoveFromQueue(cardQueue[0].gameObject);
            RemoveFromQueue(cardQueue[0].gameObject);
        }
        numberPlayableCards = newAmount;
    }

    void CA_SpawnNeighbour (HexCard card, string cardName) {
        // Targets come from the markers touching this card, so a spawn only lands on an empty cell
        // next to it. With no adjacent marker nothing is spawned.
        List<HexLegal> legalNeighbours = GetLegalNeighbours(card.x, card.y);
        if (legalNeighbours.Count == 0) {
            return;
        }
        // Random.Range with integer arguments excludes the upper bound, so every adjacent marker
        // has an equal chance.
        HexLegal randomNeighbour = legalNeighbours[UnityEngine.Random.Range(0, legalNeighbours.Count)];
        SpawnCard(cardPrototypes[cardName], randomNeighbour.x, randomNeighbour.y);
    }

    void CA_OneTimeShareValue (HexCard card, float amt) {
        // Clearing the ability first makes the share bonus apply only once.
        card.cardAbility = null;
        GameManager.current.ChangeShareValue(card, amt);
    }

    void CA_ChangeTurnsLeft (HexCard card, int amt) {
        // The change in turns left is applied once, for example +2 for Tax Shelter or +4 for Bribe
        // Senator.
        card.cardAbility = null;
        GameManager.current.ChangeTurnsLeft(card, amt);
    }
}

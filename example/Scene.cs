/*
 * Builds in code the scene's objects and wires them together: prefabs under an inactive holder,
 * the Game object with its managers, a camera over cell 25,25, the card queue, HUD texts with
 * hidden windows, a tooltip and the credits. AddComponent runs Awake at once on active objects, so
 * GameManager.current exists as soon as it is added. Start waits for the first engine step, after
 * every field here is set.
 */
using UnityEngine;
using UnityEngine.UI;

// Builds in code what the game's Unity scene and prefabs hold; missing art is left blank.
public class Scene {

    public readonly Camera camera;
    public readonly CardManager cardManager;
    public readonly GameObject cardQueue;
    public readonly GameObject bailoutWindow;
    public readonly GameObject dividendWindow;
    public readonly GameObject credits;

    public Scene () {
        // Clearing the engine's roots drops every object of an earlier scene, so finds and frame
        // steps see only this one.
        Engine.Reset();

        // Prefabs sit under an inactive holder so they never run or get clicked.
        GameObject prefabs = new GameObject("Prefabs");
        // Being inactive also means AddComponent below calls no Awake on these scripts, and
        // Instantiate copies the prefab's own active flag, not the holder's.
        prefabs.SetActive(false);

        GameObject cardBack = Child(prefabs, "HexCardBackground");
        cardBack.AddComponent<SpriteRenderer>();
        foreach (string part in new[] { "Card Title", "Card Text", "Card Type Icon", "Keyword", "Card Cost", "Card Income", "Card Growth" }) {
            Child(cardBack, part).AddComponent<TextMesh>();
        }
        Child(cardBack, "TileBackground-Edge").AddComponent<SpriteRenderer>();
        // Six corners of a hexagon with points at the top and bottom, half a unit from the centre.
        cardBack.AddComponent<PolygonCollider2D>().points = new[] {
            new Vector2(0, 0.5f), new Vector2(0.43f, 0.25f), new Vector2(0.43f, -0.25f),
            new Vector2(0, -0.5f), new Vector2(-0.43f, -0.25f), new Vector2(-0.43f, 0.25f)
        };

        GameObject legalHex = Child(prefabs, "LegalHex");
        legalHex.AddComponent<HexLegal>();

        GameObject game = new GameObject("Game");
        GameManager gameManager = game.AddComponent<GameManager>();
        game.AddComponent<StatsManager>();
        cardManager = game.AddComponent<CardManager>();
        cardManager.cardBackPrefab = cardBack;
        cardManager.legalHexPrefab = legalHex;
        cardManager.cardSelect = new AudioClip("cardSelect");
        cardManager.cardDeselect = new AudioClip("cardDeselect");

        Vector3 boardCentre = cardManager.CoordToWorld(25, 25);
        GameObject mainCamera = new GameObject("Main Camera");
        mainCamera.transform.position = boardCentre + new Vector3(0, 0, -10);
        camera = mainCamera.AddComponent<Camera>();
        // Half the view height in world units: 4 shows 8 units across the stub's 600-pixel screen.
        camera.orthographicSize = 4;
        mainCamera.AddComponent<CameraPan>();

        // The queue has its own layer, as it is drawn over the board.
        cardQueue = new GameObject("Card Queue");
        cardQueue.layer = 5;
        cardQueue.transform.position = boardCentre + new Vector3(0, -3, 0);
        cardManager.cardQueueInstance = cardQueue;

        GameObject hud = new GameObject("HUD");
        gameManager.moneyText = Child(hud, "Money").AddComponent<Text>();
        gameManager.shareValueText = Child(hud, "Share Value").AddComponent<Text>();
        gameManager.turnsLeftText = Child(hud, "Months Left").AddComponent<Text>();
        bailoutWindow = Window(hud, "Bailout Window", "No card is affordable. Government Bailout!");
        dividendWindow = Window(hud, "Dividend Window", "");
        cardManager.bailoutWindow = bailoutWindow;
        cardManager.dividendWindow = dividendWindow;
        gameManager.gameOverWindow = Window(hud, "Game Over Window", "");

        new GameObject("Tooltip").AddComponent<Tooltip>();

        credits = new GameObject("Credits");
        credits.AddComponent<TextMesh>().text = string.Join("\n", Subscribers.names);
        credits.AddComponent<AutoTranslate>();
    }

    /// <summary>
    /// With worldPositionStays false the local position stays zero, so each child sits at its
    /// parent's position.
    /// </summary>
    static GameObject Child (GameObject parent, string name) {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static GameObject Window (GameObject parent, string name, string text) {
        GameObject window = Child(parent, name);
        // The text sits on a child named Text, which Program.Screen and GameManager read with
        // GetComponentInChildren once the window is active.
        Child(window, "Text").AddComponent<Text>().text = text;
        window.SetActive(false);
        return window;
    }
}

/*
 * Runs the game as a console program. Main seeds the random generator, builds the scene and then,
 * for each input line, prints Command's reply and the Screen text. Command turns a verb into a
 * player's act: a click sent as an OnMouseDown message, or a change to the stub Input fields. It
 * then steps the engine so the game reacts before Screen reads GameManager.current and the scene
 * objects.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// The host: starts the scene, runs typed commands with a few frames after each, and prints what
// the screen shows.
public static class Program {

    /// <summary>
    /// PlaceHexButton moves a card 10 × 0.02 = 0.2 of its remaining gap per frame, so after these
    /// ten frames a card has covered about 89% of its way.
    /// </summary>
    const int framesPerCommand = 10;
    const string usage = "Commands: select N | place X Y | skip | bailout | scroll D | drag X1 Y1 X2 Y2 | wait N";
    static readonly CultureInfo invariant = CultureInfo.InvariantCulture;

    public static void Main (string[] args) {
        // A seed given as the first argument repeats the same draws; otherwise each run differs.
        Scene scene = Start(args.Length > 0 ? int.Parse(args[0]) : Environment.TickCount);
        Console.Write(Screen(scene));
        string line;
        while ((line = Console.ReadLine()) != null) {
            string said = Command(scene, line);
            if (said != null) {
                Console.WriteLine(said);
            }
            Console.Write(Screen(scene));
        }
    }

    public static Scene Start (int seed) {
        UnityEngine.Random.InitState(seed);
        Scene scene = new Scene();
        Frames(framesPerCommand);
        return scene;
    }

    // Returns what the program says back, or null.
    public static string Command (Scene scene, string line) {
        // A blank line gives no words and falls to the default case, which prints the usage.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string said = null;
        int frames = framesPerCommand;
        try {
            switch (words.Length > 0 ? words[0] : "") {
                case "select":
                    int slot = int.Parse(words[1]);
                    // Checked first because GetChild on a bad index throws an exception that the
                    // catch below does not take.
                    if (slot < 0 || slot >= scene.cardQueue.transform.childCount) {
                        said = "There is no card " + slot + " in the queue.";
                    } else {
                        scene.cardQueue.transform.GetChild(slot).gameObject.SendMessage("OnMouseDown");
                    }
                    break;
                case "place":
                    int x = int.Parse(words[1]);
                    int y = int.Parse(words[2]);
                    // Only active objects are found, so the LegalHex prefab under the inactive
                    // holder never matches; FirstOrDefault gives null when no marker sits at x,y.
                    HexLegal marker = UnityEngine.Object.FindObjectsOfType<HexLegal>().FirstOrDefault(m => m.x == x && m.y == y);
                    if (marker == null) {
                        said = "No marker is shown at " + x + "," + y + ".";
                    } else {
                        marker.gameObject.SendMessage("OnMouseDown");
                    }
                    break;
                case "skip":
                    scene.cardManager.SkipTurn();
                    break;
                case "bailout":
                    if (scene.bailoutWindow.activeInHierarchy) {
                        scene.cardManager.PlaceBailout();
                    } else {
                        said = "The bailout window is not shown.";
                    }
                    break;
                case "scroll":
                    // The engine clears the wheel after one frame; the invariant culture parses
                    // 0.1 alike in every locale.
                    Input.scrollWheel = float.Parse(words[1], invariant);
                    break;
                case "drag":
                    // The button is held for one frame at the first point, then for one frame at
                    // the second; it is released before the closing frames run.
                    Input.mousePosition = new Vector3(float.Parse(words[1], invariant), float.Parse(words[2], invariant), 0);
                    Input.mouseButtonHeld = true;
                    Engine.Step();
                    Input.mousePosition = new Vector3(float.Parse(words[3], invariant), float.Parse(words[4], invariant), 0);
                    Engine.Step();
                    Input.mouseButtonHeld = false;
                    break;
                case "wait":
                    frames = int.Parse(words[1]);
                    break;
                default:
                    said = usage;
                    break;
            }
        } catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
            said = usage;
        }
        Frames(frames);
        return said;
    }

    static void Frames (int count) {
        for (int i = 0; i < count; i++) {
            Engine.Step();
        }
    }

    public static string Screen (Scene scene) {
        GameManager game = GameManager.current;
        StringBuilder screen = new StringBuilder();
        screen.AppendLine(game.moneyText.text + " | " + game.shareValueText.text + " | " + game.turnsLeftText.text);
        // Only windows active in their hierarchy are listed, with each line break of their text
        // shown as " | ".
        foreach (GameObject window in new[] { scene.bailoutWindow, scene.dividendWindow, game.gameOverWindow }) {
            if (window.activeInHierarchy) {
                screen.AppendLine(window.name + ": " + window.GetComponentInChildren<Text>().text.Replace("\n", " | "));
            }
        }
        screen.AppendLine("Queue:");
        // The printed index is the slot that the select command takes.
        for (int i = 0; i < scene.cardQueue.transform.childCount; i++) {
            Transform card = scene.cardQueue.transform.GetChild(i);
            HexCard hexCard = card.GetComponent<HexCard>();
            screen.AppendLine("  " + i + " " + hexCard.cardName + ", $" + hexCard.cost + "m, " + EdgeColour(card)
                + (card.GetComponent<PlaceHexButton>().isClickable ? ", clickable" : ""));
        }
        screen.AppendLine("Board: " + string.Join(", ", Board()));
        screen.AppendLine("Markers shown: " + string.Join(" ", Markers()));
        screen.AppendLine("Camera: " + Point(scene.camera.transform.position) + ", size " + scene.camera.orthographicSize.ToString("0.00", invariant));
        screen.AppendLine("Credits: " + Point(scene.credits.transform.position));
        return screen.ToString();
    }

    // Placed tiles are the cards outside the queue.
    public static string[] Board () {
        // Queue cards are children of Card Queue, so a HexCard with no parent is a tile on the
        // board.
        return UnityEngine.Object.FindObjectsOfType<HexCard>().Where(c => c.transform.parent == null)
            .Select(c => c.cardName + " " + c.x + "," + c.y).ToArray();
    }

    public static string[] Markers () {
        return UnityEngine.Object.FindObjectsOfType<HexLegal>().Select(m => m.x + "," + m.y).ToArray();
    }

    static string EdgeColour (Transform card) {
        // Instantiate names the background clone with "(Clone)". Colours must match exactly, and
        // any other colour reads as white.
        Color edge = card.Find("HexCardBackground(Clone)/TileBackground-Edge").GetComponent<SpriteRenderer>().color;
        return edge.Equals(Color.green) ? "green" : edge.Equals(Color.red) ? "red" : edge.Equals(Color.grey) ? "grey" : "white";
    }

    static string Point (Vector3 point) {
        return "(" + point.x.ToString("0.00", invariant) + ", " + point.y.ToString("0.00", invariant) + ")";
    }
}

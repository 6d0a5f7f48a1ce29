/*
 * Checks the game end to end through the console host. Each test builds a fresh scene with
 * Program.Start and a fixed seed, so the same cards are drawn each run. It types commands through
 * Program.Command and reads GameManager, StatsManager, the queue and Program's text. Some tests
 * set money or turnsLeft directly to reach a state quickly. Draw skips months, so tests using it
 * read values afterwards.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each test starts the game as the program does and types its commands.
public class GameTests {

    /// <summary>
    /// Returns only the reply to the last command.
    /// </summary>
    static string Run (Scene scene, params string[] commands) {
        string said = null;
        foreach (string command in commands) {
            said = Program.Command(scene, command);
        }
        return said;
    }

    static GameManager Game {
        get { return GameManager.current; }
    }

    static HexCard Card (Scene scene, int slot) {
        return scene.cardQueue.transform.GetChild(slot).GetComponent<HexCard>();
    }

    // Skips turns until the card is in a playable slot; the seed fixes the draws.
    static int Draw (Scene scene, string cardName) {
        // At most eight skips, and only the first numberPlayableCards slots count, so the returned
        // slot can be selected and played.
        for (int turn = 0; turn < 8; turn++) {
            for (int slot = 0; slot < scene.cardManager.numberPlayableCards; slot++) {
                if (Card(scene, slot).cardName == cardName) {
                    return slot;
                }
            }
            Run(scene, "skip");
        }
        throw new Xunit.Sdk.XunitException(cardName + " was not drawn");
    }

    [Fact]
    public void StartShowsHeadquartersAndTheFirstQueue () {
        Scene scene = Program.Start(1);

        // AppendLine ends lines with Environment.NewLine, so carriage returns are removed before
        // comparing.
        Assert.Equal("$10m | Share Value: 10.0 | Months Before Audit: 12\n"
            + "Queue:\n"
            + "  0 Assembly Plant, $3m, green, clickable\n"
            + "  1 Strip Mall, $7m, green, clickable\n"
            + "  2 Quality Assurance, $8m, grey\n"
            + "  3 Franchise, $-5m, grey\n"
            + "Board: Headquarters 25,25\n"
            + "Markers shown: \n"
            + "Camera: (22.16, 18.95), size 4.00\n"
            + "Credits: (0.00, 1.00)\n", Program.Screen(scene).Replace("\r", ""));
    }

    [Fact]
    public void SelectShowsMarkersAndSelectingAgainHidesThem () {
        Scene scene = Program.Start(1);

        Run(scene, "select 0");
        // The six free cells around Headquarters at 25,25, in scene order.
        Assert.Equal(new[] { "24,25", "26,25", "25,26", "26,26", "25,24", "26,24" }, Program.Markers());
        Run(scene, "select 0");
        Assert.Empty(Program.Markers());
    }

    [Fact]
    public void PlacingPaysTheCostAndRunsAMonth () {
        Scene scene = Program.Start(1);

        Run(scene, "select 0", "place 26 25");

        Assert.Equal(new[] { "Headquarters 25,25", "Assembly Plant 26,25" }, Program.Board());
        // 10 less the $3m cost, then the month's income: 1 from Headquarters and 1 from the new
        // plant.
        Assert.Equal(10 - 3 + 2, Game.money);
        Assert.Equal(11, Game.turnsLeft);
        Assert.Equal(3, StatsManager.current.construction);
        Assert.Equal("Months Before Audit: 11", Game.turnsLeftText.text);
        // The two cards behind moved up into the playable slots, and the queue is topped back up
        // to four.
        Assert.Equal(new[] { "Quality Assurance", "Franchise" }, new[] { Card(scene, 0).cardName, Card(scene, 1).cardName });
        Assert.Equal(4, scene.cardQueue.transform.childCount);
        Assert.Empty(Program.Markers());

        Run(scene, "select 0");
        // The plant opens 27,25 beside it, while its own cell no longer takes a marker.
        Assert.Contains("27,25", Program.Markers());
        Assert.DoesNotContain("26,25", Program.Markers());
    }

    [Fact]
    public void SkipDropsThePlayableCardsAndRunsAMonth () {
        Scene scene = Program.Start(1);

        Run(scene, "skip");

        Assert.Equal("Quality Assurance", Card(scene, 0).cardName);
        Assert.Equal("Franchise", Card(scene, 1).cardName);
        // No cost is paid; Headquarters' $1m income makes 11.
        Assert.Equal(11, Game.money);
        Assert.Equal(11, Game.turnsLeft);
        Assert.Equal(new[] { "Headquarters 25,25" }, Program.Board());
    }

    [Fact]
    public void BailoutIsOfferedOnlyWhenNoPlayableCardIsAffordable () {
        Scene scene = Program.Start(1);
        Assert.Equal("The bailout window is not shown.", Run(scene, "bailout"));

        // A month's income takes -10 to -9, below the costs of both new playable cards ($8m and
        // $-5m), so the skip opens the bailout window.
        Game.money = -10;
        Run(scene, "skip");
        Assert.True(scene.bailoutWindow.activeSelf);
        Run(scene, "bailout");

        Assert.Contains("Government Bailout!", Program.Board().Last());
        // -9, plus 10 from the bailout and 1 for its month; revenue also counts the earlier skip's
        // 1.
        Assert.Equal(-9 + 10 + 1, Game.money);
        Assert.Equal(1 + 10 + 1, StatsManager.current.revenue);
        Assert.Equal(10, Game.turnsLeft);
        Assert.Equal(8f, Game.shareValue);
    }

    [Fact]
    public void TheAuditEndsTheGameWithItsFigures () {
        Scene scene = Program.Start(1);

        Run(scene, "select 0", "place 26 25");
        // Together with the placing month, 11 skips use all 12 months.
        for (int i = 0; i < 11; i++) {
            Run(scene, "skip");
        }

        Assert.True(Game.IsGameOver());
        // Revenue is 2 a month from Headquarters and the plant, over 12 months; construction is
        // the plant's $3m.
        Assert.Equal("Audit! Final Share Value: 14.0\nRevenue: $24m\nConstruction: $3m\nDividends: $4m",
            Game.gameOverWindow.GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void CameraZoomsWithTheWheelAndPansWithADrag () {
        Scene scene = Program.Start(1);
        Vector3 start = scene.camera.transform.position;

        Run(scene, "scroll 0.1");
        Assert.Equal(3.6f, scene.camera.orthographicSize, 4);

        // 100 pixels at size 3.6 over a 600 pixel high screen; the press frame itself doesn't pan.
        Run(scene, "drag 400 300 500 200");
        // 100 × 2 × 3.6 / 600 = 1.2 units; dragging right and down moves the camera left and up.
        Assert.Equal(start.x - 1.2f, scene.camera.transform.position.x, 4);
        Assert.Equal(start.y + 1.2f, scene.camera.transform.position.y, 4);
    }

    [Fact]
    public void CreditsMoveAtTheirVelocity () {
        Scene scene = Program.Start(1);
        // Read after Start's ten frames, so only the hundred waited frames count.
        float start = scene.credits.transform.position.y;

        Run(scene, "wait 100");

        // 5 units a second over 100 frames of 0.02 s is 10 units.
        Assert.Equal(start + 5 * 100 * Engine.frameTime, scene.credits.transform.position.y, 3);
        Assert.Equal(Subscribers.names.Length, scene.credits.GetComponent<TextMesh>().text.Split('\n').Length);
    }

    [Fact]
    public void OnlyPlayableAffordableCardsShowMarkers () {
        Scene scene = Program.Start(1);

        // Slot 2 is not playable, so selecting it shows nothing.
        Run(scene, "select 2");
        Assert.Empty(Program.Markers());

        Game.money = 5;
        Run(scene, "select 0");
        // With $5m, slot 0's $3m card is affordable and slot 1's $7m card is not; selecting slot 1
        // also drops slot 0's markers.
        Assert.Equal(6, Program.Markers().Length);
        Run(scene, "select 1");
        Assert.Empty(Program.Markers());
    }

    [Fact]
    public void QualityAssuranceEarnsForAnAdjacentAssemblyPlant () {
        Scene scene = Program.Start(1);

        // After the first placing, Quality Assurance is in slot 0 and goes next to the plant at
        // 27,25.
        Run(scene, "select 0", "place 26 25", "select 0", "place 27 25");

        // 9 - 8 for the card, +1 Headquarters, +1 Assembly Plant, +2 for the adjacent plant.
        Assert.Equal(5, Game.money);
        // Month one earns 2; month two earns 1 + 1 + 2 = 4.
        Assert.Equal(2 + 4, StatsManager.current.revenue);
    }

    [Fact]
    public void DividendsArePaidOnlyOnCashAboveTwenty () {
        Scene scene = Program.Start(1);

        Game.money = 18;
        Run(scene, "skip");
        // 19 is not above twenty, so nothing is paid and the window stays hidden.
        Assert.Equal(19, Game.money);
        Assert.False(scene.dividendWindow.activeSelf);

        Game.money = 30;
        Run(scene, "skip");
        // 30 plus 1 income, less a $2m dividend.
        Assert.Equal(31 - 2, Game.money);
        Assert.Equal(2, StatsManager.current.dividends);
        Assert.Equal(12f, Game.shareValue);
        Assert.Equal("Dividends Paid to Investors: $2/month", scene.dividendWindow.GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void MegaMallShowsOnlyMarkersWithTwoLegalNeighbours () {
        Scene scene = Program.Start(15);
        // With this much money, cost never blocks a placing or a marker.
        Game.money = 100;
        // Tiles on five sides of 26,26 leave its marker one legal neighbour.
        foreach (string cell in new[] { "26 25", "27 26", "26 27", "25 27" }) {
            Run(scene, "select 0", "place " + cell);
        }
        int slot = Draw(scene, "Mega Mall");

        // Draw returned slot 0 or 1 here, so 1 - slot selects the other playable card, whose
        // markers include 26,26.
        Run(scene, "select " + (1 - slot));
        Assert.Contains("26,26", Program.Markers());
        Run(scene, "select " + slot);

        Assert.DoesNotContain("26,26", Program.Markers());
        Assert.All(UnityEngine.Object.FindObjectsOfType<HexLegal>(), m => Assert.True(m.legalNeighbours.Count >= 2));
        Assert.Equal(12, Program.Markers().Length);
    }

    [Fact]
    public void TaxShelterAddsTwoMonthsOnce () {
        Scene scene = Program.Start(23);
        int slot = Draw(scene, "Tax Shelter");
        int months = Game.turnsLeft;

        Run(scene, "select " + slot, "place 24 25");
        // Plus 2 from the card, less 1 for the month.
        Assert.Equal(months + 2 - 1, Game.turnsLeft);
        Run(scene, "skip");
        // The next month takes only 1, so the 2 months were added once.
        Assert.Equal(months, Game.turnsLeft);
    }

    [Fact]
    public void ResearchDeptMakesThreeCardsPlayable () {
        Scene scene = Program.Start(2);
        int slot = Draw(scene, "Research Dept.");

        Run(scene, "select " + slot, "place 24 25");

        Assert.Equal(6, scene.cardQueue.transform.childCount);
        Assert.Equal(3, Enumerable.Range(0, 6).Count(i => Card(scene, i).GetComponent<PlaceHexButton>().isClickable));
    }

    [Fact]
    public void ActionsAreRefusedOnceTheGameIsOver () {
        Scene scene = Program.Start(1);
        // Skipping from -10 opens the bailout window; with one month left, the bailout's month
        // ends the game.
        Game.money = -10;
        Run(scene, "skip");
        Game.turnsLeft = 1;
        Run(scene, "bailout");
        Assert.True(Game.IsGameOver());
        string[] board = Program.Board();
        Game.money = 100;

        // Selecting still shows markers, but placing on one is refused.
        Run(scene, "bailout", "skip", "select 0");
        Run(scene, "place " + Program.Markers()[0].Replace(',', ' '));

        Assert.Equal(board, Program.Board());
        Assert.Equal(100, Game.money);
        Assert.Equal(0, Game.turnsLeft);
    }

    [Fact]
    public void ZoomIsKeptBetweenOneAndFive () {
        Scene scene = Program.Start(1);

        Run(scene, "scroll 10");
        // A wheel turn of 10 would take the size far past 1, so it stops at 1; -10 likewise stops
        // at 5.
        Assert.Equal(1f, scene.camera.orthographicSize);
        Run(scene, "scroll -10");
        Assert.Equal(5f, scene.camera.orthographicSize);
    }
}

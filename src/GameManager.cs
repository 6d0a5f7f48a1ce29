/*
 * Holds the player's money, share value and months left, and is reached through current, set in
 * Awake. The Change methods only adjust the numbers, so UpdateTexts must be called afterwards to
 * redraw the HUD. Once the months run out, UpdateTexts also opens the game-over window with
 * StatsManager's totals.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {

    public static GameManager current;

    public int money = 10;
    public float shareValue = 10;
    // Months before the audit, which ends the game.
    public int turnsLeft = 12;

    public Text moneyText;
    public Text shareValueText;
    public Text turnsLeftText;
    public GameObject gameOverWindow;

    void Awake () {
        current = this;
    }

    void Start () {
        UpdateTexts();
    }

    public bool IsGameOver () {
        return turnsLeft <= 0;
    }

    public void ChangeMoney (HexCard card, int amount, bool isRevenue) {
        money += amount;
        // Without the revenue flag, only money changes.
        if (isRevenue) {
            StatsManager.current.revenue += amount;
        }
    }

    public void ChangeShareValue (HexCard card, float amount) {
        shareValue += amount;
    }

    public void ChangeTurnsLeft (HexCard card, int amount) {
        turnsLeft += amount;
    }

    public void UpdateTexts () {
        moneyText.text = "$" + money + "m";
        shareValueText.text = "Share Value: " + shareValue.ToString("0.0");
        turnsLeftText.text = "Months Before Audit: " + turnsLeft;

        if (IsGameOver()) {
            // The window is activated before its text is read, because GetComponentInChildren
            // skips inactive objects.
            gameOverWindow.SetActive(true);
            gameOverWindow.GetComponentInChildren<Text>().text = "Audit! Final Share Value: " + shareValue.ToString("0.0")
                + "\nRevenue: $" + StatsManager.current.revenue + "m"
                + "\nConstruction: $" + StatsManager.current.construction + "m"
                + "\nDividends: $" + StatsManager.current.dividends + "m";
        }
    }
}

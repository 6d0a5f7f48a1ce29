/*
 * Running revenue, construction and dividend totals for the audit, reached through current.
 */
using UnityEngine;

public class StatsManager : MonoBehaviour {

    public static StatsManager current;

    public int revenue;
    public int construction;
    public int dividends;

    void Awake () {
        current = this;
    }
}

using UnityEngine;

/// <summary>
///     One move as UndoMove keeps it: which card moved and from where, the pile's top before the
///     move, and the level's score fields at that moment.
/// </summary>
public class UndoData
{
    public int card;
    public LocationCard location;
    public int currentCard;

    public int scoreBonus;
    public int countPrizeCard;
    public int cardBlue;
    public bool cardBlueCombo;
    public int steps;
    public int maxCombo;
    public bool comboBlue;
    public bool isCombo;
    public int score;
}

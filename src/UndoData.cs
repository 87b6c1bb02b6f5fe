using UnityEngine;

/// <summary>
///     One step as UndoMove keeps it: the level as it was before the move (the pile's top, the
///     pack, the bonus cards, the magic backup slot, the obstacle counters, the score fields that
///     Level.CalculationScoreUndo reads) and every card as it lay then.
/// </summary>
public class UndoData
{
    public int card;
    public LocationCard location;
    public int currentCard;

    public int currentPackCard;
    public int countPackCard;
    public int currentBonusCard;
    public int countBonusCard;
    public int backupCard;
    public bool deferred;

    public int countMachete;
    public int currentLiana;
    public int countBranch;
    public int currentBranch;
    public int countChain;
    public int currentChain;

    public int scoreBonus;
    public int countPrizeCard;
    public int cardBlue;
    public bool cardBlueCombo;
    public int steps;
    public int maxCombo;
    public bool comboBlue;
    public bool isCombo;
    public int score;

    // Indexed as Level.cardsLevel and Level.bonusCardsLevel.
    public CardState[] cards;
    public CardState[] bonusCards;

    /// <summary>
    ///     One card: its data (a copy of its ItemCard; none for a bonus card) and how its object
    ///     looked. The place (grid, pack, pile, slot) follows from the data and is not kept.
    /// </summary>
    public class CardState
    {
        public ItemCard item;
        // The move can change this card's obstacle, so undo gives its state back.
        public bool touched;
        public string name;
        public string sprite;
        public int depth;
        public Vector3 scale;
        public bool button;
        public bool collider;
        public bool blik;
        public Color blikColor;
    }
}

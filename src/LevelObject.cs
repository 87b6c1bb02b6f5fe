using System;

/// <summary>
///     Эта структура описывает объект уровня.
/// </summary>
[Serializable]
public class LevelObject
{
    // Описание уровня.
    public string description;

    // Описание цели.
    public string target;

    // Установленная цель. 
    public Target levelTarget;

    // Требуемое кол-во комбо для победы эпизода.
    public int combo;

    // Комбо - синего цвета?
    public bool comboBlue;

    // Имя корутины для фона.
    public string background;

    // Массив с информацией про анимацию для плавного отображения карт.
    public ItemAnimation[] animations;

    // Процент выполнения эпизода.
    public int progress1Star;
    /// <summary>
    /// The star thresholds are stored as percentages of episode completion, as the progress1Star
    /// comment states.
    /// </summary>
    public int progress2Star;
    public int progress3Star;

    // Вознаграждение эпизода.
    public BountyLevel bounty;

    // Массив с картами пролея.
    public ItemCard[] cards;

    // Массив с бонусными картами бустера.
    public BonusCard[] bonusCards;

    /// <summary>
    ///     Пустой конструктор.
    /// </summary>
    public LevelObject()
    {
        description = string.Empty;
        target = string.Empty;
        levelTarget = Target.Target1;
        combo = 0;
        comboBlue = false;
        background = string.Empty;
        bounty = BountyLevel.None;
        progress1Star = 0;
        progress2Star = 0;
        progress3Star = 0;
        animations = null;
        cards = null;
        bonusCards = null;
    } // LevelObject().

    /// <summary>
    ///     Конструктор копирования.
    /// </summary>
    /// <param name="obj">Входной объект.</param>
    public LevelObject(LevelObject obj)
    {
        description = obj.description;
        target = obj.target;
        levelTarget = obj.levelTarget;
        combo = obj.combo;
        comboBlue = obj.comboBlue;
        background = obj.background;
        bounty = obj.bounty;
        progress1Star = obj.progress1Star;
        progress2Star = obj.progress2Star;
        progress3Star = obj.progress3Star;
        // A deep copy. Each card, bonus card and animation is copied so that changes during play
        // do not touch the source level. All three arrays must be non-null, so a LevelObject built
        // with the empty constructor cannot be copied.
        animations = new ItemAnimation[obj.animations.Length];
        for (int i = 0; i < obj.animations.Length; i++)
        {
            animations[i] = new ItemAnimation(obj.animations[i]);
        }
        cards = new ItemCard[obj.cards.Length];
        for (int i = 0; i < obj.cards.Length; i++)
        {
            // Copying the cards goes through the ItemCard copy constructor, which resets surprise
            // and the nuisance flag and sets isCardOnField from the row.
            cards[i] = new ItemCard(obj.cards[i]);
        }
        bonusCards = new BonusCard[obj.bonusCards.Length];
        for (int i = 0; i < obj.bonusCards.Length; i++)
        {
            bonusCards[i] = new BonusCard(obj.bonusCards[i]);
        }

    } // LevelObject( obj ).
} // Class LevelObject.

using System;
using UnityEngine;

/// <summary>
///     Эта структура описывает карту, присутствующую в игре.
/// </summary>
[Serializable]
public class ItemCard
{
    // Имя карты.
    public NameCard card;

    // Значения карты.
    [HideInInspector]
    public int value;

    // Тип карты.
    public TypeCard type;

    // Статус карты.
    public StatusCard status;

    // Состояние карты.
    public StateCard state;

    // В какое ряду расположется карта.
    public RowCard row;

    // В какой колонке расположется карта.
    public ColumnCard column;

    // На какой слой расположется карта.
    public int layer;

    // Вариант размещения карты на поле.
    public UnderCard under;

    // Бонус под карты
    public SurpriseCard surprise;

    // Карта открыта?
    public bool isOpen;

    // Карта была на поле?
    public bool isCardOnField;

    // Это карта подложка?
    public bool isNuisanceCards;

    /// <summary>
    ///     Пустой конструктор.
    /// </summary>
    public ItemCard()
    {
        // The defaults describe a card that is not placed on the field, since row and column are
        // None and the card is closed.
        card = NameCard.Card2Red;
        value = 0;
        type = TypeCard.Normal;
        status = StatusCard.Normal;
        state = StateCard.Normal;
        row = RowCard.None;
        column = ColumnCard.None;
        layer = 0;
        under = UnderCard.None;
        surprise = SurpriseCard.None;
        isOpen = false;
        isCardOnField = false;
        isNuisanceCards = false;
    }

    /// <summary>
    ///     Конструктор для подсчёта "Bonus".
    /// </summary>
    public ItemCard(ItemCard[] obj)
    {
        // Picks a random non-joker card from obj. Random.Range with ints excludes its upper bound,
        // so the last two entries are never chosen. For example, a length of 5 picks from indices
        // 0 to 2. The loop never ends if every candidate is a joker, and obj needs at least three
        // elements.
        int i = 0;
        while (true)
        {
            i = UnityEngine.Random.Range(0, obj.Length - 2);
            if (obj[i].card != NameCard.CardJoker)
                break;
        }
        card = obj[i].card;
        value = obj[i].value;
        type = TypeCard.Normal;
        status = StatusCard.Normal;
        state = StateCard.Normal;
        row = RowCard.None;
        column = ColumnCard.None;
        layer = 0;
        under = UnderCard.None;
        surprise = SurpriseCard.None;
        isOpen = false;
        isCardOnField = false;
        isNuisanceCards = false;
    }

    /// <summary>
    ///     Конструктор копирования.
    /// </summary>
    /// <param name="obj">Исходный обьект.</param>
    public ItemCard(ItemCard obj)
    {
        card = obj.card;
        value = obj.value;
        type = obj.type;
        status = obj.status;
        state = obj.state;
        row = obj.row;
        column = obj.column;
        layer = obj.layer;
        under = obj.under;
        // The copy never carries over the surprise or the nuisance flag. isOpen is also reset.
        surprise = SurpriseCard.None;
        isNuisanceCards = false;
        // A card is counted as having been on the field only when it has a row. Otherwise the flag
        // keeps its default of false.
        if (row != RowCard.None)
            isCardOnField = true;
    }
} // Class ItemCard.

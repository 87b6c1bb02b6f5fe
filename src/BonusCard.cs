using System;
using UnityEngine;

/// <summary>
///     Эта структура описывает карты бустера, присутствующий в игре.
/// </summary>
[Serializable]
public class BonusCard
{
    public NameCard card;
    [HideInInspector]
    public int value;
    public StatusCard status;
    public int layer;

    /// <summary>
    ///     Пустой конструктор.
    /// </summary>
    public BonusCard()
    {
        // By default the bonus card is a joker with value 13.
        card = NameCard.CardJoker;
        value = 13;
        status = StatusCard.Normal;
        layer = 1;
    } // BonusCard().
    
    /// <summary>
    ///     Конструктор копирования.
    /// </summary>
    /// <param name="obj">Исходный обьект.</param>
    public BonusCard(BonusCard obj)
    {
        // A copy of every field. All of them are value types, so the copy shares no state with the
        // source.
        card = obj.card;
        value = obj.value;
        status = obj.status;
        layer = obj.layer;
    } // BonusCard( obj ).
} // Class BonusCard.

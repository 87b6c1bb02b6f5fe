using System;

/// <summary>
///     Эта структура описывает доп. обьекты на поле (Предматы).
/// </summary>
[Serializable]
public class SurpriseObject
{
    // Бонус.
    public SurpriseCard surprise;

    // Кол-во бонусов.
    public int count;

    // Процент появления.
    public int persentEmergence;

    // Кол-во украденных карт.
    public int countStollenCards;
} // Class SurpriseObject.

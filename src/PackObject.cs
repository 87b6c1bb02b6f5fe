using System;

/// <summary>
/// Класс описывает пак карт с сюрпризом(мешательство в игровой процесс)
/// </summary>
[Serializable]
public class PackObject{
    public string description;      // описание
    public int num;                 // номер пака карты с сюрпризом (обычно это номер мира + 1)
    public SurpriseObject[] cards;  // массив карт с сюрпризом

    public PackObject()
    {

    }
}

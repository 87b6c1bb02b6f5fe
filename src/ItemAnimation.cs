using System;
using UnityEngine;

/// <summary>
///     Эта структура описывает info по анимации карт для плавного отображения.
/// </summary>
[Serializable]
public class ItemAnimation
{
    public Transform animation;
    public Vector3 positionAnimation;

    /// <summary>
    ///     Конструктор копирования.
    /// </summary>
    /// <param name="obj">Исходный обьект.</param>
    public ItemAnimation(ItemAnimation obj)
    {
        // The Transform is shared by reference, and only the position is copied by value.
        animation = obj.animation;
        positionAnimation = obj.positionAnimation;
    }
} // Class ItemAnimation.

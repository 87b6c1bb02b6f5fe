using System.Collections.Generic;
using UnityEngine;

public class UndoMove : MonoBehaviour
{
    List<UndoData> moves = new List<UndoData>();

    public void Save(int card, LocationCard location)
    {
    }

    public void Clear()
    {
        moves.Clear();
    }
}

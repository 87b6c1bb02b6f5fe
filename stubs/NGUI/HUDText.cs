// Stand-in for NGUI's HUD Text add-on (Tasharen): HUDText, floating texts that show for a while and go.
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
    // Not NGUI: one text on show, with the time it was added (Time.time) and how long it stays.
    public class Entry
    {
        public string text;
        public Color color;
        public float time;
        public float stay;
        internal float age;
        internal int frame;
    }

    [NonSerialized] readonly List<Entry> mList = new List<Entry>();

    // Not NGUI: the texts on show, oldest first.
    public List<Entry> entries
    {
        get { return mList; }
    }

    // Shows text in the colour; it goes once it has stayed stayDuration seconds (real time).
    public void Add(object text, Color color, float stayDuration)
    {
        Entry e = new Entry();
        e.text = text == null ? "" : text.ToString();
        e.color = color;
        e.time = Time.time;
        e.stay = stayDuration;
        e.frame = Time.frameCount;
        mList.Add(e);
    }

    void Update()
    {
        float delta = Time.unscaledDeltaTime;
        for (int i = mList.Count - 1; i >= 0; i--)
        {
            Entry e = mList[i];
            // Time counts from the frame after the one it was added in.
            if (e.frame == Time.frameCount) continue;
            e.age += delta;
            if (e.age >= e.stay) mList.RemoveAt(i);
        }
    }

    void OnDisable()
    {
        mList.Clear();
    }
}

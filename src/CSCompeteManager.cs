/*
 * Keeps the running competes in a lazily created singleton, ticks each one per frame and removes
 * finished ones afterwards. A compete calls Remove(ID) from inside its own Update, so ids are only
 * queued and are dropped after the update loop ends, leaving the list unchanged while it is
 * walked. Init must run first: it creates both lists and sets _start, and until then Update does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class CSCompeteManager
{
    public enum CSCompeteType
    {
        AI1,
        AI2,
        AI3,
        PVP,
        PVP2,
        MAX
    }

    public Action<int, CSCompeteType> CSCompeteAddHander;
    public Action<int, bool> CSCompeteResultHander;

    private static CSCompeteManager _instance;
    private bool _start;
    private List<CSCompete> _competes;
    private List<int> _waitForRemove;

    public static CSCompeteManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CSCompeteManager();
            }

            return _instance;
        }
    }

    public void Init()
    {
        _competes = new List<CSCompete>();
        _waitForRemove = new List<int>();
        _start = true;
    }

    public void Add(CSCompete compete)
    {
        if (compete != null)
        {
            _competes.Add(compete);
        }
    }

    public CSCompete Get(int id)
    {
        // Searches from the end, so with duplicate ids the most recently added compete is
        // returned. Returns null when no id matches.
        for (int i = _competes.Count - 1; i >= 0; i--)
        {
            if (id == _competes[i].ID)
            {
                return _competes[i];
            }
        }
        return null;
    }

    public void Remove(int id)
    {
        if(!_waitForRemove.Contains(id))
            _waitForRemove.Add(id);
    }

    public void Update()
    {
        if (_start)
        {
            for (int i = _competes.Count - 1; i >= 0; i--)
            {
                _competes[i].Update();
            }

            // Every compete whose id is queued is removed, duplicates included, and then the queue
            // is cleared.
            for (int r = _waitForRemove.Count - 1; r >= 0; r--)
            {
                for (int c = _competes.Count - 1; c >= 0; c--)
                {
                    if (_competes[c].ID == _waitForRemove[r])
                    {
                        _competes.RemoveAt(c);
                    }
                }
            }
            _waitForRemove.Clear();
        }
    }
}

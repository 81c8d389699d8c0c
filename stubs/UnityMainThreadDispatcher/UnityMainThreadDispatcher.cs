// Replacement for the public UnityMainThreadDispatcher script, written from its callers: actions
// enqueued from any thread run on the main thread in Update. The scene holds one instance.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    static UnityMainThreadDispatcher _instance;
    readonly Queue<Action> _actions = new Queue<Action>();

    public static UnityMainThreadDispatcher Instance()
    {
        if (_instance == null)
        {
            throw new Exception("The scene needs a UnityMainThreadDispatcher.");
        }
        return _instance;
    }

    void Awake()
    {
        _instance = this;
    }

    public void Enqueue(Action action)
    {
        lock (_actions)
        {
            _actions.Enqueue(action);
        }
    }

    void Update()
    {
        while (true)
        {
            Action action;
            lock (_actions)
            {
                if (_actions.Count == 0) return;
                action = _actions.Dequeue();
            }
            action();
        }
    }
}

using UnityEngine;
using System;

/// <summary>
/// A state of a StateMachineBehaviour. Enter is given the state left, Exit the state entered; any
/// of the three may be null.
/// </summary>
public class State
{
    public Action m_Update = null;
    public Action<State> m_Enter = null;
    public Action<State> m_Exit = null;

    public State(Action _Update, Action<State> _Enter, Action<State> _Exit)
    {
        m_Update = _Update;
        m_Enter = _Enter;
        m_Exit = _Exit;
    }
}

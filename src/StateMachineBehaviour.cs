using UnityEngine;

/// <summary>
/// Runs one state in Update and one physic state in FixedUpdate. SetNextState only asks for the
/// switch; Update applies it at its start (exit of the current state, then enter of the next),
/// then runs the current state's update.
/// </summary>
public class StateMachineBehaviour : MonoBehaviour
{
    private State m_CurrentState = null;
    private State m_NextState = null;
    private bool m_bChangeState = false;
    private State m_PhysicState = null;

    public void SetNextState(State _State)
    {
        m_NextState = _State;
        m_bChangeState = true;
    }

    public void SetNextPhysicState(State _State)
    {
        m_PhysicState = _State;
    }

    public State GetCurrentState()
    {
        return m_CurrentState;
    }

    protected void Update()
    {
        if (m_bChangeState)
        {
            m_bChangeState = false;
            State LastState = m_CurrentState;
            if (LastState != null && LastState.m_Exit != null)
                LastState.m_Exit(m_NextState);
            m_CurrentState = m_NextState;
            if (m_CurrentState != null && m_CurrentState.m_Enter != null)
                m_CurrentState.m_Enter(LastState);
        }

        if (m_CurrentState != null && m_CurrentState.m_Update != null)
            m_CurrentState.m_Update();
    }

    protected void FixedUpdate()
    {
        if (m_PhysicState != null && m_PhysicState.m_Update != null)
            m_PhysicState.m_Update();
    }
}

/*
 * Keeps states by string id and runs one at a time. ChangeState exits the current state and enters
 * the new one, and Update forwards each frame to whichever state is current.
 */
using System.Collections;
using System.Collections.Generic;

public class StateMachine
{
    public string CurStateId;

    public State CurState;

    public void AddState(string stateId, State state)
    {
        if( string.IsNullOrEmpty( stateId ) || state == null)
        {
            return;
        }

        // Duplicate ids are ignored, so the first state added under an id stays.
        if( _states.ContainsKey( stateId ) )
        {
            return;
        }

        _states[stateId] = state;
    }

    public void ChangeState( string stateId )
    {
        // Unknown ids change nothing, and changing to the current id exits and re-enters that
        // state.
        if( _states.ContainsKey( stateId ) )
        {
            if( _states[stateId] != null )
            {
                if( CurState != null )
                {
                    CurState.Exit();
                }

                CurState = _states[stateId];
                CurStateId = stateId;

                if (CurState != null)
                {
                    CurState.Enter();
                }
            }
        }
    }

    public void Update()
    {
        if (CurState != null)
        {
            CurState.Update();
        }
    }

    private IDictionary<string, State> _states = new Dictionary<string, State>();
}

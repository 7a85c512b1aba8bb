/*
 * State contract: Enter and Exit plus TimeUpdate, Update, LateUpdate and FixedUpdate hooks.
 */
using UnityEngine;

public interface State
{
    void Enter();

    void Exit();

    void TimeUpdate();

    void Update();

    void LateUpdate();

    void FixedUpdate();
}

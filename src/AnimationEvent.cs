/*
 * Exposes UnityEvents for animation clips to fire: one on finish, others picked by array index.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEvent : MonoBehaviour
{
    public UnityEvent OnFinished;
    public UnityEvent[] OnEvent;

    public void Func_OnFinished()
    {
        OnFinished.Invoke();
    }

    public void Func_Event(int index)
    {
        OnEvent[index].Invoke();
    }
}

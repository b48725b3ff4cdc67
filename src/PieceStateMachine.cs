/*
 * On animation-state exit, passes delta to the piece's UpdateMove, then disables its animator.
 */
using UnityEngine;

public class PieceStateMachine : StateMachineBehaviour
{
    public Vector2 delta;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<Piece>().UpdateMove(delta);
        animator.enabled = false;
    }
}

/*
 * Reports animator state entry and exit to the rest of the program as events. It sends them
 * through EventDispatcher with a MessageData payload. Each animator state that carries this
 * behaviour is set up with a State and, for action states, an ActionIndex. OnStateEnter and
 * OnStateExit compute the same action code and differ only in the event name they send.
 */
using UnityEngine;

public class AnimationMachine : StateMachineBehaviour {

    /// <summary>
    /// Action and PetAction are bases to which ActionIndex is added; every other value is sent as
    /// it stands.
    /// </summary>
    public enum State
    {
        Free = -2,
        Disappear = -1,
        PetAction = 0,    //宠物动作,比人类动作小100
        StandBy = 1,      //站立
        Action = 100      //动作，前段已经用
    }

    public enum Layer
    {
        BaseLayer = 0,
        DanceLayer,
        MusicTheoryLayer
    }

    /// <summary>
    /// Event names that listeners match on to tell entry from exit.
    /// </summary>
    public const string EnterState = "EnterState";
    public const string ExitState = "ExitState";

    //参数状态机状态
    public State state;
    //动作层
    public Layer actionLayer;    
    //动作索引
    public int ActionIndex;
    /// <summary>
    /// Payload for the EnterState and ExitState events; action holds the code derived from state
    /// and ActionIndex.
    /// </summary>
    public struct MessageData
    {
        public Animator animator;
        public AnimatorStateInfo stateInfo;
        public int layer;
        public int action;
    }


    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        MessageData md = new MessageData();
        md.animator = animator;
        md.stateInfo = stateInfo;
        md.layer = layerIndex;
        // Example: state Action with ActionIndex 5 gives 105, PetAction with 5 gives 5, and
        // StandBy gives 1 whatever ActionIndex is.
        if (state.Equals(State.Action) || state.Equals(State.PetAction))
        {
            md.action = (int)state + ActionIndex;
        }
        else
        {
            md.action = (int)state;
        }        
        EventDispatcher.GetInstance().dispatch(new MyEvent(EnterState, md));
    }

    /// <summary>
    /// Keep this computation in step with OnStateEnter so the enter and exit events for one state
    /// carry the same action code.
    /// </summary>
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        MessageData md = new MessageData();
        md.animator = animator;
        md.stateInfo = stateInfo;
        md.layer = layerIndex;
        if (state.Equals(State.Action) || state.Equals(State.PetAction))
        {
            md.action = (int)state + ActionIndex;
        }
        else
        {
            md.action = (int)state;
        }
        EventDispatcher.GetInstance().dispatch(new MyEvent(ExitState, md));
    }

    // OnStateMachineEnter is called when entering a statemachine via its Entry Node
    override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
    }

    // OnStateMachineExit is called when exiting a statemachine via its Exit Node
    override public void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}

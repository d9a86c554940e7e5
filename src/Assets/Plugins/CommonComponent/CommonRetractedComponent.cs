/*
 * Toggles a group of transforms between their starting local positions (curState true) and one
 * shared target position, where they are hidden (curState false). A TweenPosition animates each
 * transform, and a TweenRotation on the button turns with them when present.
 * InitRetractedComponent must be called first: it records start positions in sourceV3, prepares
 * one tween per item and hooks the button click. A click plays all tweens forward or in reverse,
 * and MoveComplete counts finished tweens until AfterMoveComlete flips curState and snaps
 * positions. A real-time timer of duration plus 0.1 s also calls AfterMoveComlete as a fallback.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Plugins.CommonComponent
{
    public class CommonRetractedComponent : MonoBehaviour
    {
        public delegate void MoveCallBack(bool state);
        public MoveCallBack StartMoveCallBack;
        /// <summary>
        /// True means items sit at their source positions; false means they sit at targetV3 and are
        /// inactive.
        /// </summary>
        private bool curState = true;
        private GameObject moveBtn;
        private Dictionary<Transform, Vector3> sourceV3 = new Dictionary<Transform, Vector3>();
        private Vector3 targetV3;
        //tweenPos控制伸缩
        private bool onMove;
        private bool onPingPongMove;
        private List<TweenPosition> tweenPosList = new List<TweenPosition>();
        //如果有滚动view要对伸缩组件做处理，这个属性用来在滚动view为拖动节点的时候暂时关闭回弹
        private bool _canMove = true;
        public bool CanMove
        {
            get { return _canMove; }
            set { _canMove = value; }
        }
        /// <summary>
        /// MoveComplete compares the count of finish callbacks with the item count to detect the
        /// end of a move.
        /// </summary>
        private int retractedListCount;
        private int curFinishRetractedCount;
        //设置的保险时间在应用切后台的时候不会醒
        private float securityTime;
        public bool CurState
        {
            get { return curState; }
            set { curState = value; }
        }
        private TweenRotation moveBtnTweenRotation;
        public bool OnMove
        {
            get { return onMove; }
        }

        //处理相互联动的伸缩组件
        List<CommonRetractedComponent> partnerList = new List<CommonRetractedComponent>();
        public void InitRetractedComponent(List<Transform> retractedList, Vector3 targetV3, GameObject moveBtn, float duration, bool defaultState)
        {
            if (retractedList == null || retractedList.Count == 0)
            {
                DebugUtil.LogError("参数有误");
                return;
            }
            curState = defaultState;
            // Example: duration 0.3 gives 0.4 s, which OnClickMoveBtn turns into a 400 ms fallback
            // timer.
            securityTime = duration + 0.1f;
            this.moveBtn = moveBtn;
            this.targetV3 = targetV3;
            retractedListCount = retractedList.Count;
            if (moveBtn != null)
            {
                moveBtnTweenRotation = moveBtn.GetComponent<TweenRotation>();
            }
            if (moveBtnTweenRotation != null)
            {
                moveBtnTweenRotation.enabled = false;
                moveBtnTweenRotation.duration = duration;
            }
            // A transform may be recorded only once: Dictionary.Add throws on a key already
            // present, including one from an earlier InitRetractedComponent call.
            for (int i = 0, length = retractedList.Count; i < length; i++)
            {
                
                Vector3 localPosition = retractedList[i].localPosition;
                sourceV3.Add(retractedList[i], localPosition);

                TweenPosition tweenPosition = retractedList[i].GetComponent<TweenPosition>();
                bool reused = tweenPosition != null;
                if (!reused)
                {
                    tweenPosition = retractedList[i].gameObject.AddComponent<TweenPosition>();
                }
                // Both the normal and the ping-pong finish events feed MoveComplete, so each tween
                // reports once per play either way.
                EventDelegate mDelegateOnFinish = new EventDelegate(MoveComplete);
                tweenPosition.onFinished.Add(mDelegateOnFinish);
                EventDelegate mDelegateOnPingPang = new EventDelegate(MoveComplete);
                tweenPosition.onPingPongFinished.Add(mDelegateOnPingPang);
                tweenPosition.from = localPosition;
                tweenPosition.to = targetV3;
                tweenPosition.duration = duration;
                if (reused)
                {
                    // A reused tween is rewound so the new from and to values play from the start.
                    tweenPosition.ResetToBeginning();
                }
                tweenPosition.enabled = false;
                tweenPosList.Add(tweenPosition);

                // When starting retracted, items are hidden and placed at the target at once.
                if (!curState)
                {
                    retractedList[i].gameObject.SetActive(false);
                    retractedList[i].transform.localPosition = targetV3;
                }
            }
            if (moveBtn != null)
            {
                UIEventListener.Get(moveBtn).onClick += OnClickMoveBtn;
            }
        }

        public void AddPartner(CommonRetractedComponent partner)
        {
            if (!partnerList.Contains(partner))
            {
                partnerList.Add(partner);
            }
        }

        /// <summary>
        /// Runs the same path as a button click, guards included.
        /// </summary>
        public void ExcuteClick()
        {
            OnClickMoveBtn(moveBtn);
        }

        private void OnClickMoveBtn(GameObject go)
        {
            if (!CanMove)
            {
                return;
            }
            if (onMove || onPingPongMove)
            {
                return;
            }
            // A partner in mid ping-pong blocks this move; a partner in a normal move does not.
            if (partnerList.Count > 0)
            {
                foreach (CommonRetractedComponent partner in partnerList)
                {
                    if (partner.onPingPongMove)
                    {
                        return;
                    }
                }
            }
            onMove = true;
            // Fallback that calls AfterMoveComlete once after securityTime in milliseconds;
            // AfterMoveComlete clears it when the tweens finish first.
            GlobalFrameManager.GetInstance().setRealtimeInterval(AfterMoveComlete, (int)(securityTime * 1000), 1);
            foreach (TweenPosition tweenPosition in tweenPosList)
            {
                // Items are activated first so hidden, retracted items can animate back out.
                tweenPosition.gameObject.SetActive(true);
                tweenPosition.enabled = true;
                if (moveBtnTweenRotation != null)
                {
                    moveBtnTweenRotation.enabled = true;
                }
                // When shown, PlayForward moves items toward targetV3; when retracted, PlayReverse
                // moves them back to their source positions.
                if (curState)
                {
                    if (moveBtnTweenRotation != null)
                    {
                        moveBtnTweenRotation.PlayForward();
                    }
                    tweenPosition.PlayForward();
                }
                else
                {
                    if (moveBtnTweenRotation != null)
                    {
                        moveBtnTweenRotation.PlayReverse();
                    }
                    tweenPosition.PlayReverse();
                }
            }
            // The callback receives the state from before the move, because curState only flips in
            // AfterMoveComlete.
            if (StartMoveCallBack != null)
            {
                StartMoveCallBack(curState);
            }
        }

        private void MoveComplete()
        {
            curFinishRetractedCount++;
            // Example: with three items, the third finish callback completes the move;
            // AfterMoveComlete resets the counter.
            if (curFinishRetractedCount == retractedListCount)
            {
                AfterMoveComlete(null);
            }
        }

        private void AfterMoveComlete(FrameObject fo)
        {
            // Clearing the timer keeps the fallback from firing again after a completion from the
            // tweens.
            GlobalFrameManager.GetInstance().clearRealTimeIntervalByFun(AfterMoveComlete);
            curFinishRetractedCount = 0;
            onMove = false;
            onPingPongMove = false;
            // Snaps every item to its end position; after a retract the items are also hidden.
            if (curState)
            {
                curState = false;
                foreach (KeyValuePair<Transform, Vector3> keyValuePair in sourceV3)
                {
                    keyValuePair.Key.transform.localPosition = targetV3;
                    keyValuePair.Key.gameObject.SetActive(false);
                }
            }
            else
            {
                curState = true;
                foreach (KeyValuePair<Transform, Vector3> keyValuePair in sourceV3)
                {
                    keyValuePair.Key.transform.localPosition = keyValuePair.Value;
                }
            }
            foreach (TweenPosition tweenPosition in tweenPosList)
            {
                tweenPosition.enabled = false;
                // Puts the style back to Once, since PlayPingPong may have switched it to
                // PingPong.
                tweenPosition.style = UITweener.Style.Once;
            }
        }

        /// <summary>
        /// Enables every tween in PingPong style; completion comes through onPingPongFinished into
        /// MoveComplete. Unlike a click, it does not activate hidden items.
        /// </summary>
        public void PlayPingPong()
        {
            if (onMove || onPingPongMove)
            {
                return;
            }
            onPingPongMove = true;
            // Flipped here so that AfterMoveComlete's flip leaves the state as it was.
            curState = !curState;
            foreach (TweenPosition tweenPosition in tweenPosList)
            {
                tweenPosition.enabled = true;
                tweenPosition.style = UITweener.Style.PingPong;
            }
            if (moveBtnTweenRotation != null)
            {
                moveBtnTweenRotation.ResetToBeginning();
            }
        }

        /// <summary>
        /// Sets the state and snaps positions without animation, leaving active flags and tweens as
        /// they are.
        /// </summary>
        public void Reset(bool curState)
        {
            this.curState = curState;
            if (!curState)
            {
                foreach (TweenPosition tweenPosition in tweenPosList)
                {
                    tweenPosition.transform.localPosition = targetV3;
                }
            }
            else
            {
                foreach (TweenPosition tweenPosition in tweenPosList)
                {
                    // Transforms missing from sourceV3 keep their current position.
                    if (sourceV3.ContainsKey(tweenPosition.transform))
                    {
                        tweenPosition.transform.localPosition = sourceV3[tweenPosition.transform];
                    }
                }
            }
        }

        void OnDestroy()
        {
            // Cancels a pending fallback so the timer does not call into a destroyed component.
            GlobalFrameManager.GetInstance().clearRealTimeIntervalByFun(AfterMoveComlete);
        }
    }
}

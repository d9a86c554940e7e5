/*
 * Cycles the particle system on this object through chained Invoke calls: it plays for StayTime
 * seconds, then StopSys stops it and schedules ContinueSys after IntervalTime seconds, which plays
 * it again and schedules StopSys.
 */
using UnityEngine;

namespace Assets.Plugins
{
	public class ParticleControl : MonoBehaviour
    {
		public int IntervalTime;
		public int StayTime;

		// 挂该脚本的当前特效
		private ParticleSystem _curParicalSys;

		void Awake() 
		{
			_curParicalSys = GetComponent<ParticleSystem>();

			// With StayTime 0 at Awake no cycle starts until SetTime is called.
			if (StayTime != 0)
			{
				Invoke("StopSys", StayTime);
			}
		}

		// 设置特效出现的时间和间隔时间
		public void SetTime(int intervalTime, int stayTime)
		{
			// Clears the pending chain so two cycles never interleave.
			CancelInvoke();
			IntervalTime = intervalTime;
			StayTime = stayTime;

			Invoke("StopSys", StayTime);
		}

		// 关闭特效, 一段时间后播放
		private void StopSys()
		{
			if (_curParicalSys != null)
			{
				_curParicalSys.Stop();
				Invoke("ContinueSys", IntervalTime);
			}
		}

		// 播放特效, 一段时间后关闭
		private void ContinueSys()
		{
			if (_curParicalSys != null)
			{
				_curParicalSys.Play();
				Invoke("StopSys", StayTime);
			}
		}
	}
}

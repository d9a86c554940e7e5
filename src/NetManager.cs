/*
 * Reads Unity's Application.internetReachability three ways: as a network type, as a display name,
 * or as a bool. Local-area reachability counts as WIFI and any other reachable state as mobile.
 */
using UnityEngine;

/// <summary>
/// 网络管理器，目的是用来检测网络状况
/// </summary>
public class NetManager
{
	public enum NetType
	{
		NONETWORK,
		WIFI,
		MOBILENETWORK,
		/// <summary>
		/// An alias with the same value as NONETWORK.
		/// </summary>
		None = NONETWORK
	}

	/// <summary>
	/// 获取当前网络类型
	/// </summary>
	public static NetType GetCurNetType()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return NetType.NONETWORK;
		}
		else if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			return NetType.WIFI;
		}
		return NetType.MOBILENETWORK;
	}

	/// <summary>
	///  获取当前网络类型, 用中文字符串表示
	/// </summary>
	public static string GetCurNetName()
	{
        if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return "无";
		}
		else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			return "WIFI";
		}
		return "移动网络";
	}

	public static bool HadNetWord()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return false;
		}
		return true;
	}
}

/*
 * A popup that shows a message with either one button or two choice buttons, with or without a
 * close button, and runs the callback tied to the clicked button after hiding itself. SetViewType
 * fills the labels, stores the callbacks, picks the visible buttons and shows the view; it relies
 * on Awake having cached the child objects. When the app regains focus with StartCheckNetWork set,
 * it polls the network every few seconds until a network appears or the retries run out, then
 * calls GameLoader.hotUpdateView.ReStartCurState. The detail label's "当前网络:" line is kept in step
 * with NetManager's current network name.
 */
using UnityEngine;

namespace Assets.Plugins
{
    //网络状态改变的View
public class NoNetWorkView : MonoBehaviour
{
    /// <summary>
    /// Polls allowed before giving up: polling starts at 0 s with a 3 s interval, so polls land at
    /// 0, 3 and 6 s, and the third failure at about 6 s ends it.
    /// </summary>
    private const int MAX_CHECK_COUNT = 3;
    private const int CHECK_TIME_INTERVAL = 3;

	public const string LINK_WORDS =  "要去【设置】里打开\n移动网络或者WIFI哦~";
	public const string UNKNOW_ERROR_WORDS = "出现了未知错误，\n请重新启动";
    public const string UNKNOW_ERROR_WORDS2 = "星球信号受到音乐风暴干扰\n暂时无法登录~\n\n错误码：";
	public const string PART_ERROR_WORDS = "星球总部发现新的资料包，\n请点击更新~";
    public const string UPDATE_DATA_WORDS = "星球总部新鲜出炉的资料包\n很多有趣的新内容在等着你哦!\n更新大小:{0}MB\n当前网络:{1}\n是否更新?";
	public const string VERSION_NO_MATH_WORDS = "版本不一致，\n请重新启动";

	/// <summary>
	/// The Double types show both choice buttons and the Single types show the one button; the
	/// Force variants also hide the close button, so the user must pick an action.
	/// </summary>
	public enum ViewType
	{ 
		DoubleBtn,
		ForceDoubleBtn,
		SingleBtn,
		ForceSingleBtn
    } 

	// btn1的回调
	public delegate void ClickCallBack();

	// 双回调的btn1回调
	private ClickCallBack _btnClickCallBack1;
	// 双回调的btn2回调
    private ClickCallBack _btnClickCallBack2;
	// 取消按钮的回调
	private ClickCallBack _cancelClickCallBack;
	// 出现功能类型
    private ViewType _viewType;
	// 单一功能按钮
	private GameObject _singleBtnGo;
	// 双功能按钮1
    private GameObject _chooseBtnGo1;
	// 双功能按钮2
    private GameObject _chooseBtnGo2;
	// 关闭按钮
    private GameObject _closeBtn;

	// 返回按钮
	private UILabel _singleBtnNameLabel;
	// 功能按钮1
	private UILabel _chooseBtn1NameLabel;
	// 功能按钮2
	private UILabel _chooseBtn2NameLabel;
	// 功能介绍
	private UILabel _detailLabel;
	// 开始检测网络
	private bool _startCheckNetWork = false;
	//检测网络次数
	private int _checkNewWorkCount = 0;

	public ViewType CurViewType
	{
		get{ return _viewType;}
	}

	/// <summary>
	/// Set by callers so the next regain of focus starts polling; CheckNetWork and
	/// CancelCheckNetWork clear it again.
	/// </summary>
	public bool StartCheckNetWork
	{
		get{ return _startCheckNetWork;}
        set{ _startCheckNetWork = value;}
	}

	/// <summary>
	/// The child paths are fixed: Transform.Find returns null for a missing child, so the
	/// .gameObject or GetComponent call that follows throws. All four buttons share OnClickBtn,
	/// which tells them apart by object identity.
	/// </summary>
	void Awake()
	{
		_singleBtnGo = transform.Find("panel/Button/btn").gameObject;

		_closeBtn = transform.Find("panel/closeBtn").gameObject;

		_chooseBtnGo1 = transform.Find("panel/Button/choose1").gameObject;
		_chooseBtnGo2 = transform.Find("panel/Button/choose2").gameObject;

		_singleBtnNameLabel = _singleBtnGo.transform.Find("Text").GetComponent<UILabel>();

		_chooseBtn1NameLabel = _chooseBtnGo1.transform.Find("label").GetComponent<UILabel>();
		_chooseBtn2NameLabel = _chooseBtnGo2.transform.Find("label").GetComponent<UILabel>();

		_detailLabel = transform.Find("panel/detail").GetComponent<UILabel>();

		UIEventListener.Get(_chooseBtnGo1).onClick = OnClickBtn;
        UIEventListener.Get(_chooseBtnGo2).onClick = OnClickBtn;
        UIEventListener.Get(_singleBtnGo).onClick = OnClickBtn;
        UIEventListener.Get(_closeBtn).onClick = OnClickBtn;
	}

	/// <summary>
	/// Depth 100 makes these labels sort above any lower-depth widgets in the same panel.
	/// </summary>
	public void SetFont(UIFont font)
	{
        _singleBtnNameLabel.bitmapFont  = font;
        _detailLabel.bitmapFont = font;
        _chooseBtn1NameLabel.bitmapFont = font;
        _chooseBtn2NameLabel.bitmapFont = font;

        _singleBtnNameLabel.depth  = 100;
        _detailLabel.depth         = 100;
        _chooseBtn1NameLabel.depth = 100;
        _chooseBtn2NameLabel.depth = 100;
	}

	// btnName1 和 btnName2 第二个回调可能为null
	public void SetViewType(ViewType viewType, string btnName1, string btnName2, string detail, ClickCallBack btnClickCallBack1, ClickCallBack btnClickCallBack2 = null, ClickCallBack cancelClickCallBack = null)
	{
		_btnClickCallBack1 = btnClickCallBack1;
		_btnClickCallBack2 = btnClickCallBack2;

		_cancelClickCallBack = cancelClickCallBack;

		_viewType = viewType;

		_singleBtnNameLabel.text = btnName1;
		_chooseBtn1NameLabel.text = btnName1;
        _chooseBtn2NameLabel.text = btnName2;

		_detailLabel.text = detail;

		if (viewType == ViewType.DoubleBtn)
		{
			_singleBtnGo.gameObject.SetActive(false);
			_closeBtn.gameObject.SetActive(true);
			_chooseBtnGo1.gameObject.SetActive(true);
            _chooseBtnGo2.gameObject.SetActive(true);
		}
		else if (viewType == ViewType.ForceDoubleBtn)
		{
            _singleBtnGo.gameObject.SetActive(false);
            _closeBtn.gameObject.SetActive(false);
            _chooseBtnGo1.gameObject.SetActive(true);
            _chooseBtnGo2.gameObject.SetActive(true);
		}
		else if (viewType == ViewType.SingleBtn)
		{
            _singleBtnGo.gameObject.SetActive(true);
            _closeBtn.gameObject.SetActive(true);
            _chooseBtnGo1.gameObject.SetActive(false);
            _chooseBtnGo2.gameObject.SetActive(false);
		}
		else if (viewType == ViewType.ForceSingleBtn)
		{
            _singleBtnGo.gameObject.SetActive(true);
            _closeBtn.gameObject.SetActive(false);
            _chooseBtnGo1.gameObject.SetActive(false);
            _chooseBtnGo2.gameObject.SetActive(false);
		}

		DebugUtil.Log("打开NoNet界面", DebugUtil.FILTER_MODULE);
		gameObject.SetActive(true);
	}

	/// <summary>
	/// The view is hidden before the callback runs, so a callback that calls SetViewType again
	/// reopens it. The single button and the first choice button both run the first callback; null
	/// callbacks are skipped.
	/// </summary>
	private void OnClickBtn(GameObject go)
	{
		DebugUtil.Log("关闭noNetWorkView click:" + go.name, DebugUtil.FILTER_MODULE);
		gameObject.SetActive(false);

		if (go.Equals(_singleBtnGo))
		{
			// 返回
			if (_btnClickCallBack1 != null)
			{
				_btnClickCallBack1();
			}
		}
		else if (go.Equals(_chooseBtnGo1))
		{
			if (_btnClickCallBack1 != null)
			{
				_btnClickCallBack1();
			}
		}
        else if (go.Equals(_chooseBtnGo2))
        {
            if (_btnClickCallBack2 != null)
            {
                _btnClickCallBack2();
            }
        }
        else if (go.Equals(_closeBtn))
        {
            // 关闭按钮
			if (_cancelClickCallBack != null)
			{
				_cancelClickCallBack();
			}
        }
	}

	/// <summary>
	/// Fires only while the detail text is exactly the bare prefix; once the name is filled in, the
	/// text no longer matches, so this runs once per reset.
	/// </summary>
	void Update()
	{
		if (_detailLabel != null && _detailLabel.text.Equals("当前网络:"))
		{
			ChangeNetWorkShowName();
		}
	}

	/// <summary>
	/// On regaining focus, a pending check restarts from count 0, and CancelInvoke first keeps two
	/// repeating polls from stacking; otherwise only the shown network name is refreshed.
	/// </summary>
	public void OnApplicationFocus(bool state)
	{
		if (state)
        {
			if (_startCheckNetWork)
			{
				DebugUtil.Log("开始检测网络状态", DebugUtil.FILTER_MODULE);
				_checkNewWorkCount = 0;
				CancelInvoke("CheckNetWork");
				InvokeRepeating("CheckNetWork", 0, CHECK_TIME_INTERVAL);
			}
			else
			{
				ChangeNetWorkShowName();
			}
        }
	}

	/// <summary>
	/// Example: a text holding "当前网络:WIFI" while the device is now on mobile data becomes
	/// "当前网络:移动网络". A text with none of the known forms is left unchanged by the final Replace.
	/// </summary>
	private void ChangeNetWorkShowName()
    {
		if (_detailLabel == null)
		{
			return;
		}

		// A text that is the bare prefix, or holds one of the three known forms (the update prompt
		// holds it on a line of its own), gets the placeholder there, which is then replaced with
		// the current network name.
		if (_detailLabel.text.Equals("当前网络:"))
		{
			_detailLabel.text = "&heheda";
		}
		else if (_detailLabel.text.Contains("当前网络:无"))
		{
			_detailLabel.text  = _detailLabel.text.Replace("当前网络:无", "&heheda");
		}
		else if(_detailLabel.text.Contains("当前网络:WIFI"))
		{
			_detailLabel.text = _detailLabel.text.Replace("当前网络:WIFI", "&heheda");
		}
		else if (_detailLabel.text.Contains("当前网络:移动网络"))
		{
			_detailLabel.text = _detailLabel.text.Replace("当前网络:移动网络", "&heheda");
		}

        _detailLabel.text = _detailLabel.text.Replace("&heheda", "当前网络:" + NetManager.GetCurNetName());
	}

	// 停止检测网络状态
	public void CancelCheckNetWork()
	{
		_startCheckNetWork = false;
        _checkNewWorkCount = 0;
		CancelInvoke("CheckNetWork");
	}

	// 检测当前网络状态
	private void CheckNetWork()
	{
		_checkNewWorkCount++;
        if (NetManager.GetCurNetType() != NetManager.NetType.NONETWORK)
		{
			DebugUtil.Log("有网络了", DebugUtil.FILTER_MODULE);
			CancelInvoke("CheckNetWork");
			_startCheckNetWork = false;

			GameLoader.hotUpdateView.ReStartCurState();
			return;
		}
        DebugUtil.Log("还是木有网络", DebugUtil.FILTER_MODULE);
        // 大于检测次数就弹noNetWorkView窗口
        if (_checkNewWorkCount >= MAX_CHECK_COUNT)
        {
            CancelInvoke("CheckNetWork");
			// After the retries run out, the view is shown again before the state restarts.
			gameObject.SetActive(true);
            _startCheckNetWork = false;
            GameLoader.hotUpdateView.ReStartCurState();
		}
	}
}
}

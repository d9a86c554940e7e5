/*
 * Sends numbered sync commands over UDP as text of the form id;type;content, by default to the
 * broadcast address on port 7788. SetState(true) turns sending on and starts a one-second quiet
 * window. Send then opens a socket lazily, sends the message at once and schedules two repeats
 * through GlobalFrameManager's Time.time-driven timer at 1000 and 2000 ms. Destroy closes the
 * socket and clears the endpoint, so a later Send rebuilds both.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using System.Text;

namespace Assets.Plugins
{
    public class SynSendManager : Singleton<SynSendManager>
    {
        UdpClient _sendClient;
        IPEndPoint _sendEndpoint;

        private bool _isWorking = false;

        //同步命令发送的地址
        public static IPAddress sendAddress = IPAddress.Broadcast;

        /**是否接收其它端口的数据*/
        public bool isReceiving = false;

        /// <summary>
        /// Sequence number put in front of each message; it starts at 1 and rises by one per
        /// accepted Send, and both repeats reuse it, so a receiver sees one id up to three times.
        /// </summary>
        private uint _id = 1;
        private float _startupSendTime = 0;

        public void SetState(bool isWorking)
        {
            _isWorking = isWorking;
            if (_isWorking)
            {
                _startupSendTime = Time.time;
            }
        }

        /// <summary>
        /// Builds a slash-separated path from the root down, e.g. Root/Panel/Button, by putting
        /// each parent's name in front; a null transform gives an empty string.
        /// </summary>
        public string GetPath(Transform tran)
        {
            StringBuilder path = new StringBuilder();
            if (tran != null)
            {
                path.Append(tran.name);
                Transform temT = tran.parent;
                while (temT != null)
                {
                    path.Insert(0, "/");
                    path.Insert(0, temT.name);
                    temT = temT.parent;
                }
            }
            return path.ToString();
        }

        public void Send(int type, string content)
        {

            // Calls made while not working, or within one second of SetState(true), are dropped
            // silently.
            if (_isWorking && Time.time - _startupSendTime > 1)
            {
                // Type 6 messages are dropped unless their content contains PianoSetting.
                if (type == 6 && content.IndexOf("PianoSetting") == -1)
                {
                    return;
                }

                if(_sendClient == null)
                    _sendClient = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
                
                // The endpoint is built once from sendAddress, so changing sendAddress later has
                // no effect until Destroy clears it.
                if (_sendEndpoint == null)
                {
                    _sendEndpoint = new IPEndPoint(sendAddress, 7788);
                }

                string sendStr = _id + ";" + type + ";" + content;
                
                byte[] sendbytes = Encoding.Default.GetBytes(sendStr);
                _sendClient.Send(sendbytes, sendbytes.Length, _sendEndpoint);

                //解决UDP模式不靠谱问题，发送三次，每次相隔1000毫秒;
                for (int i = 1; i < 3; i++)
                {
                    GlobalFrameManager.GetInstance().waitForTime(OnDelaySend, 1000 * i, sendbytes);
                }
                _id++;

                DebugUtil.Log("同步命令发送：" + sendStr + "," + sendbytes.Length);
            }
        }

        /// <summary>
        /// Runs from the timer with the bytes stored in param1; if Destroy ran in between, the
        /// client is null and the repeat is skipped.
        /// </summary>
        private void OnDelaySend(FrameObject fo)
        {
            byte[] bytes = fo.param1 as byte[];
            if (_sendClient != null)
            {
                _sendClient.Send(bytes, bytes.Length, _sendEndpoint);
            }
        }

        public void Destroy()
        {
            _isWorking = false;

            if (_sendClient != null)
            {
                _sendClient.Close();
            }
            _sendClient = null;
            _sendEndpoint = null;
        }
    }
}

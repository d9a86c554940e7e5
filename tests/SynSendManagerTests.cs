/*
 * Sends commands through SynSendManager over UDP to a local socket. It checks their
 * id;type;payload form and the two resends after one and two seconds. It also checks which
 * commands are dropped: those sent right after SetState(true), those sent while it is off, and
 * type 6 unless it is for PianoSetting.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Assets.Plugins;
using UnityEngine;
using Xunit;

public class SynSendManagerTests
{
    public SynSendManagerTests() { GameScene.Reset(); }

    static string Receive(UdpClient client)
    {
        IPEndPoint from = null;
        return Encoding.Default.GetString(client.Receive(ref from));
    }

    [Fact]
    public void CommandIsSentThenResentAtOneAndTwoSeconds()
    {
        SynSendManager.sendAddress = IPAddress.Loopback;
        SynSendManager m = SynSendManager.Instance;
        using UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 7788));
        // Without a timeout, a missing datagram would block Receive for ever instead of failing
        // the test.
        client.Client.ReceiveTimeout = 2000;
        try
        {
            m.SetState(true);
            m.Send(1, "early");
            GameScene.RunTimedFrames(31);
            m.Send(2, "a/b");
            string first = Receive(client);
            Assert.EndsWith(";2;a/b", first);
            int id = int.Parse(first.Split(';')[0]);
            GameScene.RunTimedFrames(29);
            // Nothing arrives after 29 frames, and two more frames bring the first resend.
            Assert.Equal(0, client.Available);
            GameScene.RunTimedFrames(2);
            Assert.Equal(first, Receive(client));
            GameScene.RunTimedFrames(29);
            Assert.Equal(0, client.Available);
            GameScene.RunTimedFrames(2);
            Assert.Equal(first, Receive(client));
            // No third resend arrives.
            GameScene.RunTimedFrames(40);
            Assert.Equal(0, client.Available);

            // Type 6 goes only for PianoSetting; ids grow with each command sent.
            m.Send(6, "volume");
            m.Send(6, "PianoSetting/x");
            Assert.Equal((id + 1) + ";6;PianoSetting/x", Receive(client));
            m.SetState(false);
            m.Send(3, "off");
            m.SetState(true);
            m.Send(4, "restarted");
            GameScene.RunTimedFrames(31);
            m.Send(5, "on");
            // PianoSetting's resend still arrives after the off and on switch. Neither dropped
            // command took an id, so on gets id + 2.
            Assert.Equal((id + 1) + ";6;PianoSetting/x", Receive(client));
            Assert.Equal((id + 2) + ";5;on", Receive(client));
        }
        finally
        {
            // Destroy runs in finally, so it also runs when an assertion fails.
            m.Destroy();
        }
    }
}

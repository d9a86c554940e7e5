/*
 * Checks that NetManager maps each engine reachability value to a net type, a display name and a
 * has-network flag.
 */
using UnityEngine;
using Xunit;

public class NetManagerTests
{
    public NetManagerTests()
    {
        GameScene.Reset();
    }

    [Fact]
    public void ReachabilityGivesTypeNameAndWhetherThereIsANetwork()
    {
        EngineHost.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Local area network reachability reports as WIFI.
        Assert.Equal((NetManager.NetType.WIFI, "WIFI", true), (NetManager.GetCurNetType(), NetManager.GetCurNetName(), NetManager.HadNetWord()));
        EngineHost.Reachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Assert.Equal((NetManager.NetType.MOBILENETWORK, "移动网络", true), (NetManager.GetCurNetType(), NetManager.GetCurNetName(), NetManager.HadNetWord()));
        EngineHost.Reachability = NetworkReachability.NotReachable;
        Assert.Equal((NetManager.NetType.None, "无", false), (NetManager.GetCurNetType(), NetManager.GetCurNetName(), NetManager.HadNetWord()));
        // NONETWORK and None compare equal, so either one stands for the no-network case.
        Assert.Equal(NetManager.NetType.NONETWORK, NetManager.NetType.None);
    }
}

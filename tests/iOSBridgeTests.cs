using System.Runtime.InteropServices;
using Xunit;

public class iOSBridgeTests
{
    // The native stand-in's record of notes: the count, and key, velocity, open of the last.
    [DllImport("__Internal")]
    static extern int _noteCount(int[] lastNote);

    [Fact]
    public void ParametersComeBackByTypeAndNotesReachTheNativeLayer()
    {
        iOSBridge.initSDK();
        iOSBridge.setParameter(3, 42);
        iOSBridge.setParameter(4, 7);
        Assert.Equal(42, iOSBridge.getParameter(3));
        Assert.Equal(7, iOSBridge.getParameter(4));

        int[] last = new int[3];
        int before = _noteCount(last);
        iOSBridge.note(60, 100, true);
        Assert.Equal(before + 1, _noteCount(last));
        Assert.Equal(new[] { 60, 100, 1 }, last);
    }
}

/*
 * Tests the static logger. A category passes only when its bit is set in filterParam. While
 * EnableSend is on, errors are forwarded to Func, and network logs also check protobufIdFilters.
 * The constructor captures console output and collects forwarded messages in a list. Dispose puts
 * the console back and clears the statics, which would otherwise carry into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

public class DebugUtilTests : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly List<string> sent = new List<string>();

    public DebugUtilTests()
    {
        GameScene.Reset();
        Console.SetOut(output);
        // Forwarded messages land in this instance's sent list; only the message text arrives,
        // without the console prefix.
        DebugUtil.Func = sent.Add;
    }

    public void Dispose()
    {
        Console.SetOut(console);
        DebugUtil.Func = null;
        DebugUtil.EnableSend = false;
        DebugUtil.protobufIdFilters = null;
    }

    string[] Printed() { return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries); }

    [Fact]
    public void LogsPassOnlyTheirFilterBits()
    {
        DebugUtil.filterParam = DebugUtil.FILTER_WWW | DebugUtil.FILTER_NETWORK;
        DebugUtil.EnableSend = true;
        DebugUtil.Log("www", DebugUtil.FILTER_WWW);
        // With only WWW and NETWORK set, the call's default category is filtered out. So is the
        // unfiltered error further down, which is neither printed nor forwarded.
        DebugUtil.Log("module");
        DebugUtil.LogWarning("net", DebugUtil.FILTER_NETWORK);
        DebugUtil.LogWarning("temp", DebugUtil.FILTER_TEMP);
        DebugUtil.LogError("module error");
        // int.MaxValue sets every bit but the sign bit. A filter of 0 still shares no bit with it,
        // so "no type" is dropped.
        DebugUtil.filterParam = int.MaxValue;
        DebugUtil.Log("no type", 0);
        // A LogType argument passes here. Its message is printed as "Error: error" but forwarded
        // bare.
        DebugUtil.LogError("error", LogType.GAME_LOADER);
        Assert.Equal(new[] { "www", "Warning: net", "Error: error" }, Printed());
        Assert.Equal(new[] { "error" }, sent);

        // With the log off, errors are still forwarded while EnableSend is on.
        DebugUtil.EnableLog = false;
        DebugUtil.Log("quiet");
        DebugUtil.LogWarning("quiet");
        DebugUtil.LogError("forwarded");
        DebugUtil.EnableSend = false;
        DebugUtil.LogError("kept");
        // The count stays at three, so none of the four calls after EnableLog was cleared printed
        // anything, errors included.
        Assert.Equal(3, Printed().Length);
        Assert.Equal(new[] { "error", "forwarded" }, sent);
    }

    [Fact]
    public void NetworkLogsFollowTheProtobufIdFilters()
    {
        DebugUtil.filterParam = DebugUtil.FILTER_MODULE;
        // FILTER_MODULE lacks the network bit, so the message is dropped before any id is looked
        // at.
        DebugUtil.LogNetWork("no bit", 1);
        DebugUtil.filterParam = DebugUtil.FILTER_NETWORK;
        // With protobufIdFilters null, any id passes.
        DebugUtil.LogNetWork("all ids", 1);
        DebugUtil.protobufIdFilters = new List<int> { 5 };
        DebugUtil.LogNetWork("listed", 5);
        // A non-null list admits only the ids it holds; an empty list, as the next call shows,
        // admits none.
        DebugUtil.LogNetWork("unlisted", 6);
        DebugUtil.protobufIdFilters = new List<int>();
        DebugUtil.LogNetWork("empty list", 5);
        DebugUtil.protobufIdFilters = null;
        DebugUtil.EnableLog = false;
        // Even with the bit set and no id list, EnableLog off silences network logs.
        DebugUtil.LogNetWork("log off", 1);
        Assert.Equal(new[] { "all ids", "listed" }, Printed());
    }
}

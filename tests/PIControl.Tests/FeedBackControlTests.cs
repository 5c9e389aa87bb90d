/*
 * Exercises FeedBackControlInterface against the shared device memory. xUnit builds a fresh
 * instance for each test, and the constructor zeroes every register the interface reads, so
 * leftovers from earlier tests cannot leak in. Each test sets registers directly, reads them back
 * through the interface, writes through it and checks the raw hex.
 */
using System;
using System.Collections.Generic;
using PIControl;
using Xunit;

public class FeedBackControlTests
{
    private FeedBackControlInterface feedback = new FeedBackControlInterface();
    private List<string> raised = new List<string>();

    public FeedBackControlTests()
    {
        Device.Use();
        // The limit registers 16 to 24 are left out because every test that reads them writes them
        // first.
        foreach (string address in new[] { "10", "12", "14", "30", "32", "40", "42", "44", "46", "48", "4A", "4C", "4E" })
        {
            Device.Send("W " + address + " 0000");
        }
        // Records each PropertyChanged name so tests can check which writes raise events and in
        // what order.
        feedback.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
    }

    [Fact]
    public void FeedBackMethodReadsAndChooses()
    {
        // With Current at 0, Duty at 1 and PEC at 2, register value 0002 reads as PEC.
        Device.Send("W 14 0002");
        Assert.Equal(FeedBackControlOptions.PEC, feedback.FeedBackMethod);
        feedback.FeedBackMethod = FeedBackControlOptions.Duty;
        Assert.Equal("0001", Device.Send("R 14 2"));
        Assert.Equal(FeedBackControlOptions.Duty, feedback.FeedBackMethod);
        // Setting Unknown is expected to leave the register at 0001 and raise no event, so only
        // the Duty write appears in raised.
        feedback.FeedBackMethod = FeedBackControlOptions.Unknown;
        Assert.Equal("0001", Device.Send("R 14 2"));
        Assert.Equal(new[] { "FeedBackMethod" }, raised);
        // Any value outside 0 to 2, such as 7, reads as Unknown.
        Device.Send("W 14 0007");
        Assert.Equal(FeedBackControlOptions.Unknown, feedback.FeedBackMethod);
    }

    [Fact]
    public void LimitsReadAndWriteWithDecimals()
    {
        feedback.FeedBackControlPowerLowLimit = 12.5;
        // One decimal place scales 12.5 to 125, which is 007D.
        Assert.Equal("007D", Device.Send("R 16 2"));
        feedback.FeedBackControlPowerHighLimit = 20;
        feedback.FeedBackControlCurrentLowLimit = 1.5;
        feedback.FeedBackControlCurrentHighLimit = 2.5;
        feedback.FeedBackControlDutyLowLimit = 10.1;
        feedback.FeedBackControlDutyHighLimit = 90.9;
        feedback.FeedBackControlPKLowLimit = 0.3;
        // 6553.5 scales to 65535, the largest two-byte value, FFFF.
        feedback.FeedBackControlPKHighLimit = 6553.5;
        Assert.Equal(new[] { 12.5, 20, 1.5, 2.5, 10.1, 90.9, 0.3, 6553.5 }, new[] {
            feedback.FeedBackControlPowerLowLimit, feedback.FeedBackControlPowerHighLimit,
            feedback.FeedBackControlCurrentLowLimit, feedback.FeedBackControlCurrentHighLimit,
            feedback.FeedBackControlDutyLowLimit, feedback.FeedBackControlDutyHighLimit,
            feedback.FeedBackControlPKLowLimit, feedback.FeedBackControlPKHighLimit });
    }

    [Fact]
    public void PowerFeedbackWordsChangeOnlyTheirBit()
    {
        // 0004 sets only bit 2, and the enable is expected at bit 0, so Status reads false;
        // writing bit 0 must keep bit 2, which gives 0005.
        Device.Send("W 10 0004");
        Device.Send("W 12 0001");
        Assert.False(feedback.FeedBackEnable.Status);
        Assert.True(feedback.FeedBackControl.Status);
        Assert.True(feedback.FeedBackControl.QueryStatus);
        feedback.FeedBackEnable.Status = true;
        Assert.Equal("0005", Device.Send("R 10 2"));
        feedback.FeedBackControl.QueryStatus = false;
        Assert.Equal("0000", Device.Send("R 12 2"));
    }

    [Fact]
    public void VFBChannelsEnableAndSelect()
    {
        // The enable is bit 0 and the selector sits in bits 1 and 2, so selector 2 with enable
        // gives 4 + 1 = 0005, and selector 3 without enable gives 2 + 4 = 0006.
        feedback.VFBInterfaceEnabled1 = true;
        feedback.LDDFBInterface1 = 2;
        feedback.LDDFBInterface2 = 3;
        Assert.Equal("0005", Device.Send("R 30 2"));
        Assert.Equal("0006", Device.Send("R 32 2"));
        Assert.True(feedback.VFBInterfaceEnabled1);
        Assert.False(feedback.VFBInterfaceEnabled2);
        Assert.Equal(2, feedback.LDDFBInterface1);
        Assert.Equal(3, feedback.LDDFBInterface2);
        Assert.Throws<NotImplementedException>(() => feedback.VFBInterface1.VFBSettings.StatusBitItem("No Such Bit"));
    }

    [Fact]
    public void EnablesOpenAndCloseTheGate()
    {
        // With every register zero, the quick start values are expected hidden: null modes, step
        // -1 and no alarms.
        Assert.False(feedback.QuickStartOrShutDownEnable);
        Assert.Null(feedback.QuickStart);
        Assert.Null(feedback.AutoShutDown);
        Assert.Equal(-1, feedback.QuickStartStep);
        Assert.Equal(-1, feedback.AutoShutDownStep);
        Assert.Equal("", feedback.QuickStartFaultAlarms);
        feedback.AutoShutDownEnable = true;
        Assert.Equal("0001", Device.Send("R 42 2"));
        Assert.True(feedback.QuickStartOrShutDownEnable);
        // Opening the gate is expected to turn on QuickStartEnable, and closing it clears both
        // 0x40 and 0x42.
        feedback.QuickStartOrShutDownEnable = true;
        Assert.True(feedback.QuickStartEnable);
        feedback.QuickStartOrShutDownEnable = false;
        Assert.Equal("0000", Device.Send("R 40 2"));
        Assert.Equal("0000", Device.Send("R 42 2"));
        Assert.False(feedback.QuickStartOrShutDownEnable);
    }

    [Fact]
    public void OpenGateShowsRunningStepAndStatus()
    {
        Device.Send("W 40 0001");
        Device.Send("W 44 0001");
        Device.Send("W 48 0003");
        Device.Send("W 4A 0002");
        // Status 3 is the fourth QuickStartStates member, Fault.
        Device.Send("W 4C 0003");
        Assert.True(feedback.QuickStartRunningState);
        Assert.False(feedback.AutoShutDownRunningState);
        Assert.Equal(3, feedback.QuickStartStep);
        Assert.Equal(2, feedback.AutoShutDownStep);
        Assert.Equal(QuickStartStates.Fault, feedback.QuickStartStatus);
        Assert.Equal("Fault", feedback.QuickStartStatusDescription);
        Assert.False(feedback.QSIdle);
        feedback.QuickStartStep = 4;
        feedback.AutoShutDownRunningState = true;
        Assert.Equal("0004", Device.Send("R 48 2"));
        Assert.Equal("0001", Device.Send("R 44 2"));
        Assert.Equal("0001", Device.Send("R 46 2"));
    }

    [Fact]
    public void FaultAlarmsNameTheSetBits()
    {
        Device.Send("W 42 0001");
        // 0405 sets bits 10, 2 and 0, and the alarms are expected listed from the highest bit
        // down.
        Device.Send("W 4E 0405");
        Assert.Equal("Step Timeout\nCurrent Low Limit\nPower Low Limit\n", feedback.QuickStartFaultAlarms);
    }

    [Fact]
    public void PollingRaisesLiveValuesOnlyWhileTheGateIsOpen()
    {
        feedback.QueryChangeables();
        Assert.Empty(raised);
        Device.Send("W 40 0001");
        feedback.QueryChangeables();
        Assert.Equal(new[] { "QuickStartStatus", "QuickStartRunningState", "AutoShutDownRunningState", "QSIdle",
            "QuickStartStatusDescription", "QuickStartFaultAlarms" }, raised);
    }

    [Fact]
    public void DeviceFailuresThrowTheConveyedTypeAndTheLinkRecovers()
    {
        Assert.Throws<NotImplementedException>(() => CommandAndControl.GetStoredValue("NoSuchValue"));
        // After the switch to a refused port, the next read must fail with the conveyed type;
        // switching back changes the port, which forces a reconnect.
        Device.UseNone();
        Assert.Throws<NotImplementedException>(() => feedback.FeedBackEnable.Status);
        Device.Use();
        Device.Send("W 10 0001");
        Assert.True(feedback.FeedBackEnable.Status);
    }
}

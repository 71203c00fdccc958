using UnityEngine;
using Xunit;

public class SerializationTests
{
    [Fact]
    public void SerVector3KeepsTheAxesBothWays()
    {
        SerVector3 s = new Vector3(1.5f, -2f, 3.25f);
        Vector3 back = s;
        Assert.Equal(new Vector3(1.5f, -2f, 3.25f), back);
        Assert.Equal(-2f, s.y);
    }

    [Fact]
    public void BundleRoundTripsItsEntries()
    {
        SerializedBundle bundle = new SerializedBundle { bundle = new[] { new byte[] { 7, 8, 9 }, new byte[] { 1 } } };
        byte[] seq = bundle.sequenced;
        Assert.Equal(new byte[] { 3, 0, 0, 0, 7, 8, 9, 1, 0, 0, 0, 1 }, seq);
        byte[][] back = SerializedBundle.Unsequence(seq);
        Assert.Equal(2, back.Length);
        Assert.Equal(new byte[] { 7, 8, 9 }, back[0]);
        Assert.Equal(new byte[] { 1 }, back[1]);
    }

    [Fact]
    public void UnsequenceStopsAtAnOverlongLength()
    {
        byte[][] read = SerializedBundle.Unsequence(new byte[] { 1, 0, 0, 0, 5, 9, 0, 0, 0, 1 });
        Assert.Single(read);
        Assert.Null(SerializedBundle.Unsequence(new byte[0]));
    }
}

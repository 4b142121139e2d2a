/*
 * Tests Resource lookups: GetContent fills a configured entry with its parameters and gives an
 * empty string for an unknown key. ReloadResource re-reads Data/dataList.xml, so an edit to that
 * file shows in the next lookup.
 */
using System;
using System.IO;
using Fly.Resource;
using Xunit;

public class ResourceTests
{
    [Fact]
    public void GivesTheConfiguredContentFilledWithItsParameters()
    {
        Assert.Equal("Hello, World!", Resource.GetContent("Greeting", "World"));
        Assert.Equal("", Resource.GetContent("Unknown"));
    }

    [Fact]
    public void ReloadsTheResourceFile()
    {
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "dataList.xml");
        string original = File.ReadAllText(file);
        Assert.Equal("saved", Resource.GetContent("Saved"));
        try
        {
            File.WriteAllText(file, original.Replace("value=\"saved\"", "value=\"changed\""));
            Resource.ReloadResource();
            Assert.Equal("changed", Resource.GetContent("Saved"));
        }
        finally
        {
            // Restoring the file and reloading keeps later lookups on the original content even
            // when an assertion fails.
            File.WriteAllText(file, original);
            Resource.ReloadResource();
        }
    }
}

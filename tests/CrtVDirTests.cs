/*
 * Drives the program's entry point with command-line arguments against a fresh copy of the starter
 * applicationHost.config, then reloads the saved file with LINQ to XML to check what was written.
 * xUnit makes a new instance for each test, so the constructor copies the file and points
 * APPHOST_CONFIG at it, and Dispose clears the variable and deletes the copy. Run captures console
 * output so that banners and parse errors can be asserted, while Elements and Location query the
 * file after each run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// Runs the program's own Main on a temp copy of the starter applicationHost.config. One class,
/// so its tests never run at once: APPHOST_CONFIG and Console.Out belong to the whole process.
/// </summary>
public class CrtVDirTests : IDisposable
{
    private readonly string configPath = Path.GetTempFileName();

    public CrtVDirTests()
    {
        // Overwrite must be true because GetTempFileName has already created an empty file at
        // configPath.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "applicationHost.config"), configPath, true);
        Environment.SetEnvironmentVariable("APPHOST_CONFIG", configPath);
    }

    public void Dispose()
    {
        // With the variable cleared, a later ServerManager falls back to applicationHost.config in
        // the current directory instead of this deleted file.
        Environment.SetEnvironmentVariable("APPHOST_CONFIG", null);
        File.Delete(configPath);
    }

    private string Run(params string[] args)
    {
        TextWriter saved = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // The string array is wrapped in an object array because Invoke takes Main's parameter
            // list, and Main has one string[] parameter.
            Assembly.Load("CrtVDir_IIS7").EntryPoint.Invoke(null, new object[] { args });
        }
        finally
        {
            // Restoring in finally keeps Console.Out intact even when Main throws.
            Console.SetOut(saved);
        }
        return output.ToString();
    }

    private XElement[] Elements(string name)
    {
        // The file is reloaded on every call, so each query sees what the latest Run committed.
        return XDocument.Load(configPath).Descendants(name).ToArray();
    }

    private XElement Location(string path)
    {
        // SingleOrDefault gives null when there is no location and throws on a duplicate, so
        // repeated commands must reuse one location element.
        return Elements("location").SingleOrDefault(e => (string)e.Attribute("path") == path);
    }

    [Fact]
    public void CdAddsTheDirectoryWithItsAccessPolicyAndRepointsItWhenRepeated()
    {
        Run("CD", "/srv/www/app1", "App1", "513");
        XElement virDir = Elements("virtualDirectory").Single(e => (string)e.Attribute("path") == "/App1");
        Assert.Equal("/", (string)virDir.Parent.Attribute("path"));
        Assert.Equal("Default Web Site", (string)virDir.Parent.Parent.Attribute("name"));
        Assert.Equal("/srv/www/app1", (string)virDir.Attribute("physicalPath"));
        Assert.Equal("Read, Script", (string)Location("Default Web Site/App1").Descendants("handlers").Single().Attribute("accessPolicy"));

        // With no permissions argument the policy falls back to "Read", and Single shows the
        // directory was repointed rather than added twice.
        Run("CD", "/srv/www/app2", "App1");
        virDir = Elements("virtualDirectory").Single(e => (string)e.Attribute("path") == "/App1");
        Assert.Equal("/srv/www/app2", (string)virDir.Attribute("physicalPath"));
        Assert.Equal("Read", (string)Location("Default Web Site/App1").Descendants("handlers").Single().Attribute("accessPolicy"));
    }

    [Fact]
    public void RdRemovesTheDirectoryAndItsLocation()
    {
        Run("CD", "/srv/www/app1", "App1", "513");
        Run("RD", "App1");
        // Only the root directory "/" from the starter file should remain.
        Assert.Equal(new[] { "/" }, Elements("virtualDirectory").Select(e => (string)e.Attribute("path")));
        Assert.Null(Location("Default Web Site/App1"));
    }

    [Fact]
    public void CrIsapiCgiAddsThenUpdatesTheEntryAndRmIsapiCgiRemovesIt()
    {
        Run("CRISAPICGI", "/srv/cgi/app.cgi", "App CGI", "true");
        XElement entry = Elements("isapiCgiRestriction").Single().Elements("add").Single();
        Assert.Equal("/srv/cgi/app.cgi", (string)entry.Attribute("path"));
        Assert.Equal("App CGI", (string)entry.Attribute("description"));
        Assert.Equal("true", (string)entry.Attribute("allowed"));

        // Single on the add elements shows the second call rewrites the existing entry instead of
        // appending one.
        Run("CRISAPICGI", "/srv/cgi/app.cgi", "Blocked CGI", "false");
        entry = Elements("isapiCgiRestriction").Single().Elements("add").Single();
        Assert.Equal("Blocked CGI", (string)entry.Attribute("description"));
        Assert.Equal("false", (string)entry.Attribute("allowed"));

        Run("RMISAPICGI", "/srv/cgi/app.cgi");
        Assert.Empty(Elements("isapiCgiRestriction").Single().Elements("add"));
    }

    [Theory]
    [InlineData("")]
    [InlineData("cd /srv/www/app1 App1")]
    [InlineData("RD")]
    public void WrongCallsPrintTheBannerAndLeaveTheFileUnchanged(string commandLine)
    {
        string before = File.ReadAllText(configPath);
        string output = Run(commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        Assert.StartsWith("CrtVDir_IIS7.exe CD <path> <alias> [<permissions>]", output);
        Assert.Equal(before, File.ReadAllText(configPath));
    }

    [Fact]
    public void AnAllowedValueThatIsNotABoolPrintsTheParseErrorAndLeavesTheFileUnchanged()
    {
        string before = File.ReadAllText(configPath);
        // The rejected value appears quoted in the output, and nothing is written to the file.
        Assert.Contains("'yes'", Run("CRISAPICGI", "/srv/cgi/app.cgi", "App CGI", "yes"));
        Assert.Equal(before, File.ReadAllText(configPath));
    }
}

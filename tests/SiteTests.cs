using System;
using System.Net.Http;
using System.Xml;
using Xunit;

// Runs against the site that ./run.sh test starts on http://127.0.0.1:8080/.
public class SiteTests
{
    static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };
    static readonly Lazy<string> FirstInstall = new Lazy<string>(() => Get("install.aspx"));

    static string Get(string path)
    {
        return Client.GetStringAsync(path).Result;
    }

    [Fact]
    public void InstallRegistersTheExtensionOnceAndCreatesTheTable()
    {
        Assert.Contains("Webstickies successfuly installed", FirstInstall.Value);
        Assert.DoesNotContain("already exists", FirstInstall.Value);
        string again = Get("install.aspx");
        Assert.Contains("table [pluginWebstickies] already exists", again);
        XmlDocument config = new XmlDocument();
        config.Load("../../../../out/config/restExtensions.config");
        XmlNodeList extensions = config.SelectNodes("//ext[@alias='ws' and @type='webstickies.ws' and @assembly='/bin/webstickies']");
        Assert.Equal(1, extensions.Count);
        Assert.Equal(3, extensions[0].SelectNodes("permission[@allowAll='true' and (@method='getnotes' or @method='savenote' or @method='deletenote')]").Count);
    }
}

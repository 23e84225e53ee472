/*
 * Integration tests that drive the running site over HTTP: each note test goes through Base, which
 * first forces the one-time install, then calls the ws extension's methods through the /base
 * dispatcher with a UserContext cookie standing in for sign-in. Notes and Save parse the XML
 * answer, and Describe flattens a note for comparison. Each note test uses its own node id (101 to
 * 105), so notes saved by other tests on the same site do not change its counts.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Xml;
using Xunit;

// Runs against the site that ./run.sh test starts on http://127.0.0.1:8080/.
public class SiteTests
{
    static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };
    /// <summary>
    /// Whichever test runs first triggers the install, and its response is kept, so the install
    /// test can still inspect the very first install's output when other tests run before it.
    /// </summary>
    static readonly Lazy<string> FirstInstall = new Lazy<string>(() => Get("install.aspx"));

    static string Get(string path)
    {
        return Client.GetStringAsync(path).Result;
    }

    // Calls /base/ws/{call}.aspx, signed in as the given user (0: not signed in).
    static HttpResponseMessage Base(string call, int user = 7)
    {
        // Forces the install before any /base call, so that the extension is registered and the
        // table exists.
        Assert.NotNull(FirstInstall.Value);
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "base/ws/" + call + ".aspx");
        // User.GetCurrent in the stub reads this cookie; user 0 sends none, so the call runs
        // unsigned.
        if (user > 0)
            request.Headers.Add("Cookie", "UserContext=" + user);
        return Client.SendAsync(request).Result;
    }

    static XmlNodeList Notes(string call, int user = 7)
    {
        XmlDocument answer = new XmlDocument();
        answer.LoadXml(Base(call, user).Content.ReadAsStringAsync().Result);
        return answer.SelectNodes("/ws/ws-notes/ws-note");
    }

    static string Save(string call, int user = 7)
    {
        // The savenote segments are id/x/y/node/text; an id of -1 creates a note, and the answer's
        // id attribute is the saved note's id.
        return Notes("savenote/" + call, user)[0].Attributes["id"].Value;
    }

    [Fact]
    public void InstallRegistersTheExtensionOnceAndCreatesTheTable()
    {
        Assert.Contains("Webstickies successfuly installed", FirstInstall.Value);
        Assert.DoesNotContain("already exists", FirstInstall.Value);
        // A second install must detect the existing table rather than fail.
        string again = Get("install.aspx");
        Assert.Contains("table [pluginWebstickies] already exists", again);
        XmlDocument config = new XmlDocument();
        // Relative path from the test binaries to the site's output folder.
        config.Load("../../../../out/config/restExtensions.config");
        XmlNodeList extensions = config.SelectNodes("//ext[@alias='ws' and @type='webstickies.ws' and @assembly='/bin/webstickies']");
        Assert.Equal(1, extensions.Count);
        Assert.Equal(3, extensions[0].SelectNodes("permission[@allowAll='true' and (@method='getnotes' or @method='savenote' or @method='deletenote')]").Count);
    }

    [Fact]
    public void ListsTheOpenNotesOfItsNodeOnly()
    {
        // The dispatcher splits the path on '/' before URL-decoding each segment, so %2F stays in
        // the text segment and decodes to a literal slash.
        string first = Save("-1/10/20/101/first%20%3Cnote%3E%20%26%20a%20slash%2F");
        string second = Save("-1/30/40/101/second");
        Save("-1/50/60/102/elsewhere");
        XmlNodeList notes = Notes("getnotes/101");
        // The note saved on node 102 is excluded, and the two notes are expected in save order.
        Assert.Equal(2, notes.Count);
        Assert.Equal(first, notes[0].Attributes["id"].Value);
        Assert.Equal("10 20 7 first <note> & a slash/", Describe(notes[0]));
        Assert.Equal(second, notes[1].Attributes["id"].Value);
    }

    [Fact]
    public void SavingANoteWithItsIdUpdatesTextPositionAndUser()
    {
        string id = Save("-1/10/20/103/draft");
        // Saving with an existing id keeps that id, while user 8 replaces user 7 as the note's
        // user.
        Assert.Equal(id, Save(id + "/70/80/103/final", 8));
        Assert.Equal("70 80 8 final", Describe(Notes("getnotes/103")[0]));
    }

    [Fact]
    public void ClosedNotesAreNoLongerListed()
    {
        string id = Save("-1/10/20/104/done");
        Assert.Equal(id, Notes("deletenote/" + id)[0].Attributes["id"].Value);
        Assert.Empty(Notes("getnotes/104"));
        // Deleting id -1 still answers with a note carrying that id.
        Assert.Equal("-1", Notes("deletenote/-1")[0].Attributes["id"].Value);
    }

    [Fact]
    public void OnlySignedInUsersAndPermittedMethodsAreAnswered()
    {
        Save("-1/10/20/105/mine");
        foreach (string call in new[] { "getnotes/105", "savenote/-1/1/2/105/theirs", "deletenote/-1" })
            Assert.Equal("", Base(call, 0).Content.ReadAsStringAsync().Result);
        // The unsigned savenote and deletenote left node 105 with only its one note.
        Assert.Single(Notes("getnotes/105"));
        // getnote has no permission entry, so the dispatcher answers 403.
        Assert.Equal(HttpStatusCode.Forbidden, Base("getnote/105").StatusCode);
    }

    [Fact]
    public void TheNotesPageIsServedWithItsFormAndScript()
    {
        string page = Get("webstickypage.aspx");
        Assert.Contains("<form method=\"post\" action=\"webstickypage.aspx\" id=\"form1\">", page);
        Assert.Contains("callWs(['getnotes', nodeId]", page);
    }

    static string Describe(XmlNode note)
    {
        // For example, x 10, y 20, user 7 and text "draft" give "10 20 7 draft".
        return note.Attributes["xPosition"].Value + " " + note.Attributes["yPosition"].Value + " " + note.Attributes["user"].Value + " " + note.InnerText;
    }
}

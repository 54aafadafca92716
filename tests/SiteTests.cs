using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public class SiteTests
{
    /// <summary>
    /// Four levels up from the test output folder is taken as the root holding src/ and stubs/.
    /// </summary>
    static readonly string Root = Path.Combine(AppContext.BaseDirectory, "../../../../");
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test gets its own client and
    /// cookie session.
    /// </summary>
    readonly HttpClient web = new(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080/AutoVille/") };

    /// <summary>
    /// Gives the first 12 hex characters of a GUID; the "N" format has no hyphens.
    /// </summary>
    static string Unique() => Guid.NewGuid().ToString("N")[..12];

    Task<string> Get(string url) => web.GetStringAsync(url);

    /// <summary>
    /// The form is passed as alternating name, value items. An odd count fails on f[1], and a
    /// repeated name makes ToDictionary throw.
    /// </summary>
    Task<HttpResponseMessage> Post(string action, params string[] form) =>
        web.PostAsync(action, new FormUrlEncodedContent(form.Chunk(2).ToDictionary(f => f[0], f => f[1])));

    /// <summary>
    /// Location must equal "/AutoVille/" plus the given action, ignoring case. A missing header
    /// compares as null and fails.
    /// </summary>
    static void Redirects(HttpResponseMessage r, string to) =>
        Assert.Equal("/AutoVille/" + to, r.Headers.Location?.OriginalString, ignoreCase: true);

    static void NotFound(HttpResponseMessage r) => Assert.Equal(HttpStatusCode.NotFound, r.StatusCode);

    async Task<string> SignUp()
    {
        var email = Unique() + "@x.example";
        Redirects(await Post("SignU", "name", "Ann", "address", "Town", "contact", "555", "email", email, "passwd", "pw"), "Log");
        return email;
    }

    Task<HttpResponseMessage> LogIn(string uname, string passwd, string type = "User") =>
        Post("Log", "uname", uname, "passwd", passwd, "type", type);

    Task<HttpResponseMessage> Admin() => LogIn("admin@autoville.example", "admin", "Admin");

    /// <summary>
    /// Returns the new ad's id as scraped from the approve page, or an empty string if no link
    /// matches.
    /// </summary>
    async Task<string> PostAd(string type, string make)
    {
        var email = await SignUp();
        await LogIn(email, "pw");
        var form = new MultipartFormDataContent { { new StringContent(type), "type" }, { new StringContent(make), "make" }, { new StringContent("9000"), "price" } };
        // The upload's bytes are just the make text, so a test can fetch the stored image and
        // compare it to the make.
        form.Add(new StringContent(make), "image", "photo.gif");
        Redirects(await web.PostAsync("Adv", form), "Ad");
        await Admin();
        // Without Singleline, '.' does not cross newlines, so the make, the email and the update
        // link must share one line of the HTML.
        return Regex.Match(await Get("approve"), make + ".*?" + email + ".*?update/(\\d+)").Groups[1].Value;
    }

    [Fact]
    public async Task SignUpThenLogInAsUser()
    {
        var email = await SignUp();
        Redirects(await LogIn(email, "pw"), "Ad");
        Assert.Contains(email, await Get("Ad"));
        // Reads the database file as text to check that the email is not stored directly followed
        // by the plain password.
        Assert.DoesNotContain(email + "pw", File.ReadAllText(Root + "src/App_Data/AutoVille.db"));
    }

    [Fact]
    public async Task AdministratorLogsIn() => Redirects(await Admin(), "Adminhome");

    [Fact]
    public async Task WrongPasswordOrTypeGives404()
    {
        var email = await SignUp();
        NotFound(await LogIn(email, "bad"));
        NotFound(await LogIn(email, "pw", "Admin"));
    }

    [Fact]
    public async Task ResetPasswordReplacesTheOldOne()
    {
        var email = await SignUp();
        Redirects(await Post("ForgotP", "email", email, "passwd", "new"), "Log");
        Redirects(await LogIn(email, "new"), "Ad");
        NotFound(await LogIn(email, "pw"));
        // An email that was never registered gets 404 rather than a redirect.
        NotFound(await Post("ForgotP", "email", Unique(), "passwd", "new"));
    }

    [Fact]
    public async Task LogOutEndsTheSession()
    {
        var email = await SignUp();
        await LogIn(email, "pw");
        Redirects(await web.GetAsync("Ends"), "Log");
        Assert.DoesNotContain(email, await Get("Ad"));
    }

    [Fact]
    public async Task PostedAdsAreListedOnceApproved()
    {
        string car = "Car" + Unique(), bike = "Bike" + Unique();
        var carId = await PostAd("car", car);
        var bikeId = await PostAd("bike", bike);
        await PostAd("car", "Car" + Unique());
        // The ad is still pending here, so the public Cars list must not show it.
        Assert.DoesNotContain(car, await Get("Cars"));
        Redirects(await web.GetAsync("update/" + carId), "approve");
        Redirects(await web.GetAsync("bupdate/" + bikeId), "approve");
        Assert.Contains(car, await Get("Index"));
        Assert.DoesNotContain(car, await Get("approve"));
        foreach (var (page, make) in new[] { ("Cars", car), ("Bikes", bike) })
            Assert.Equal(make, await Get(Regex.Match(await Get(page), "src=\"([^\"]+)\"[^>]+> " + make).Groups[1].Value));
    }

    [Fact]
    public async Task AdminPagesNeedTheAdministrator()
    {
        var id = await PostAd("car", "Car" + Unique());
        await web.GetAsync("Ends");
        // After logging out, every admin action redirects to Log. The check at the end shows that
        // the update request did not approve the ad.
        foreach (var action in new[] { "Adminhome", "Detailcar/1", "rapr/1", "update/" + id, "Cdelete/" + id })
            Redirects(await web.GetAsync(action), "Log");
        await Admin();
        Assert.Contains("update/" + id + "\"", await Get("approve"));
    }

    [Fact]
    public async Task DeletedAdsAreGone()
    {
        string car = "Car" + Unique(), bike = "Bike" + Unique();
        Redirects(await web.GetAsync("Cdelete/" + await PostAd("car", car)), "delete");
        Redirects(await web.GetAsync("bdelete/" + await PostAd("bike", bike)), "delete");
        var all = await Get("Delete");
        Assert.DoesNotContain(car, all);
        Assert.DoesNotContain(bike, all);
    }

    [Fact]
    public async Task AdminhomeListsAllAdsAndDetailcarThePendingOnes()
    {
        string approved = "Car" + Unique(), pending = "Bike" + Unique();
        await web.GetAsync("update/" + await PostAd("car", approved));
        await PostAd("bike", pending);
        var home = await Get("Adminhome");
        Assert.Contains(approved, home);
        Assert.Contains(pending, home);
        // Detailcar/1 shows only ads still awaiting approval.
        var detail = await Get("Detailcar/1");
        Assert.DoesNotContain(approved, detail);
        Assert.Contains(pending, detail);
    }

    [Fact]
    public async Task BuyRequestIsListedUntilApproved()
    {
        var user = Unique() + "@x.example";
        // The buyer id is an arbitrary address that never signed up, and the response is JSON.
        var json = await Get("Req?uid=" + user + "&cid=" + await PostAd("car", "Car" + Unique()));
        Assert.Contains("\"message\":\"Message sent\"", json);
        var id = Regex.Match(await Get("Viewreq"), user + ".*?rapr/(\\d+)").Groups[1].Value;
        Redirects(await web.GetAsync("rapr/" + id), "viewreq");
        Assert.DoesNotContain(user, await Get("Viewreq"));
    }

    [Fact]
    public async Task FeedbackIsMailed()
    {
        var message = "Hello " + Unique();
        var r = await Post("Sendemail", "name", "Ann", "email", "ann@x.example", "message", message);
        // Unlike the other actions, this one redirects to the site root rather than under
        // /AutoVille/.
        Assert.Equal("/", r.Headers.Location?.OriginalString);
        // The stub writes each message as a file in this folder. Single throws unless exactly one
        // of them contains the unique text.
        var mail = Directory.GetFiles(Root + "stubs/smtp/data/mail/new").Select(File.ReadAllText).Single(m => m.Contains(message));
        Assert.Contains("Name : Ann", mail);
        Assert.Contains("Email : ann@x.example", mail);
    }
}

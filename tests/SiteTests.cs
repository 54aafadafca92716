using System.Net;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SiteTests
{
    static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAAAAADs=");
    readonly HttpClient web = new(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080/AutoVille/") };

    static string Unique() => Guid.NewGuid().ToString("N")[..12];

    Task<string> Get(string url) => web.GetStringAsync(url);

    async Task<HttpResponseMessage> Post(string action, params string[] form)
    {
        var fields = form.Chunk(2).Select(f => new KeyValuePair<string, string>(f[0], f[1]));
        return await web.PostAsync(action, new FormUrlEncodedContent(fields));
    }

    static void Redirects(HttpResponseMessage r, string to) =>
        Assert.Equal("/AutoVille/" + to, r.Headers.Location?.OriginalString, ignoreCase: true);

    async Task<string> SignUp()
    {
        var email = Unique() + "@x.example";
        Redirects(await Post("SignU", "name", "Ann", "address", "Town", "contact", "555", "email", email, "passwd", "pw"), "Log");
        return email;
    }

    Task<HttpResponseMessage> LogIn(string uname, string passwd, string type = "User") =>
        Post("Log", "uname", uname, "passwd", passwd, "type", type);

    async Task<string> PostAd(string type, string make)
    {
        var form = new MultipartFormDataContent();
        foreach (var (k, v) in new[] { ("type", type), ("make", make), ("price", "9000"), ("mail", "ann@x.example") })
            form.Add(new StringContent(v), k);
        form.Add(new ByteArrayContent(Gif), "image", make + ".gif");
        Redirects(await web.PostAsync("Adv", form), "Ad");
        return Regex.Match(await Get("approve"), make + ".*?update/(\\d+)").Groups[1].Value;
    }

    [Fact]
    public async Task SignUpThenLogInAsUser()
    {
        var email = await SignUp();
        Redirects(await LogIn(email, "pw"), "Ad");
        Assert.Contains(email, await Get("Ad"));
    }

    [Fact]
    public async Task AdministratorLogsIn() =>
        Redirects(await LogIn("admin@autoville.example", "admin", "Admin"), "Adminhome");

    [Fact]
    public async Task WrongPasswordOrTypeGives404()
    {
        var email = await SignUp();
        Assert.Equal(HttpStatusCode.NotFound, (await LogIn(email, "bad")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await LogIn(email, "pw", "Admin")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await LogIn("admin@autoville.example", "bad", "Admin")).StatusCode);
    }

    [Fact]
    public async Task ResetPasswordReplacesTheOldOne()
    {
        var email = await SignUp();
        Redirects(await Post("ForgotP", "email", email, "passwd", "new"), "Log");
        Redirects(await LogIn(email, "new"), "Ad");
        Assert.Equal(HttpStatusCode.NotFound, (await LogIn(email, "pw")).StatusCode);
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
        foreach (var page in new[] { "Index", "Cars", "Bikes" })
            Assert.DoesNotContain(page == "Bikes" ? bike : car, await Get(page));
        Redirects(await web.GetAsync("update/" + carId), "approve");
        Redirects(await web.GetAsync("bupdate/" + bikeId), "approve");
        Assert.Contains(car, await Get("Index"));
        Assert.Contains(car, await Get("Cars"));
        Assert.Contains(bike, await Get("Bikes"));
        Assert.DoesNotContain(car, await Get("approve"));
        Assert.Equal(Gif, await web.GetByteArrayAsync($"/Content/carimages/{car}.gif"));
        Assert.Equal(Gif, await web.GetByteArrayAsync($"/Content/bikeimages/{bike}.gif"));
    }

    [Fact]
    public async Task DeletedAdsAreGone()
    {
        string car = "Car" + Unique(), bike = "Bike" + Unique();
        var carId = await PostAd("car", car);
        var bikeId = await PostAd("bike", bike);
        Assert.Contains(car, await Get("Delete"));
        Redirects(await web.GetAsync("Cdelete/" + carId), "delete");
        Redirects(await web.GetAsync("bdelete/" + bikeId), "delete");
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
        var detail = await Get("Detailcar/1");
        Assert.DoesNotContain(approved, detail);
        Assert.Contains(pending, detail);
    }

    [Fact]
    public async Task BuyRequestIsListedUntilApproved()
    {
        var user = Unique() + "@x.example";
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
        Assert.Equal("/", r.Headers.Location?.OriginalString);
        var box = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/smtp/data/mail/new");
        var mail = Directory.GetFiles(box).Select(File.ReadAllText).Single(m => m.Contains(message));
        Assert.Contains("Name : Ann", mail);
        Assert.Contains("Email : ann@x.example", mail);
    }
}

/*
 * Runs ApiServices against a live LessonsServer. Each test starts its own server and points the
 * client at it through Api. It then checks which lesson ids come back for given filters, pages and
 * user tokens.
 */
using System.Text.Json.Nodes;
using ValroLia;
using ValroLia.Services;
using Xunit;

// Against the sample db: lessons 1-25 are teacher 1's (dated 1-25 March 2024), 26-28
// "Bible Study 1-3" teacher 2's (February); 2, 5, 9, 14, 20 and 27 are featured.
public class ApiServicesTests
{
    /// <summary>
    /// Sets the shared static App.baseUrl to this server's address before it builds the client.
    /// Because the field is static, the client is built after the server it should talk to has
    /// started.
    /// </summary>
    static ApiServices Api(LessonsServer server)
    {
        App.baseUrl = server.Url;
        return new ApiServices();
    }

    [Fact]
    public async Task Lesson_listing_filters_and_pages()
    {
        await using var server = await LessonsServer.StartAsync();
        var api = Api(server);

        var page1 = await api.GetAllSibkets(teacherid: "1", PAGE: 1);
        // Page 1 for teacher 1 holds ids 1 to 10, so pages are ten long and in id order. Page 4
        // would start at id 31, which is past teacher 1's 25 lessons, so it comes back empty.
        Assert.Equal(Enumerable.Range(1, 10), page1.Select(s => s.id));
        Assert.All(page1, s => Assert.Equal((1, 25), (s.teacher.id, s.teacher.sibketscount)));
        Assert.Empty(await api.GetAllSibkets(teacherid: "1", PAGE: 4));
        // The mixed-case query still finds the three study lessons, so the title search ignores
        // letter case.
        Assert.Equal(new[] { 26, 27, 28 }, (await api.GetAllSibkets("bIBLE sTUDY")).Select(s => s.id));
        Assert.Equal(new[] { 2, 5, 9, 14, 20, 27 }, (await api.GetAllSibkets(featured: true)).Select(s => s.id));
        // newflag sorts by date, newest first: teacher 1's lessons come first as 25, 24, 23.
        // Teacher 2's older lessons fill the last three places, from index 25 on.
        var newest = (await api.GetAllSibkets(newflag: true)).Select(s => s.id).ToList();
        Assert.Equal(new[] { 25, 24, 23 }, newest.Take(3));
        Assert.Equal(new[] { 28, 27, 26 }, newest.Skip(25));
        Assert.Equal(Enumerable.Range(1, 28), (await api.GetAllSibkets()).Select(s => s.id));
    }

    [Fact]
    public async Task Saved_lessons_are_the_users_own()
    {
        // The edit gives user 0 the saved ids 27 and then 3. The result keeps that order and
        // carries each lesson's teacher, so lesson 27 shows teacher 2.
        await using var server = await LessonsServer.StartAsync(db => db["users"][0]["sibkets"] = new JsonArray(27, 3));
        var api = Api(server);

        var saved = await api.GetUserSibkets("USER_TOKEN_1");
        Assert.Equal(new[] { 27, 3 }, saved.Select(u => u.sibket.id));
        Assert.Equal(2, saved[0].sibket.teacher.id);
        // For USER_TOKEN_2 the call returns null, not an empty list.
        Assert.Null(await api.GetUserSibkets("USER_TOKEN_2"));
    }
}

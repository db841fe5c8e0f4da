using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using App.Helper;
using App.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    // Hosts the app and starts the API stand-in on the address that appsettings.json names
    public class AppFactory : WebApplicationFactory<APP.Program>
    {
        public AppFactory()
        {
            // The API's top-level program blocks in Run, so it is started on a pool thread and
            // never awaited, with an empty args array.
            Task.Run(() => Assembly.Load("Api").EntryPoint.Invoke(null, new object[] { new string[0] }));
            using HttpClient http = new HttpClient();
            // Polls up to 100 times, 100 ms apart (about 10 seconds). Any HTTP response ends the
            // wait, even a 401 for the missing ApiKey header, because a refused connection
            // surfaces from Wait as AggregateException while a status code does not throw.
            for (int i = 0; i < 100; i++)
            {
                try { http.GetAsync(new ParameterHelper().GetParameter("API")).Wait(); return; }
                catch (AggregateException) { Thread.Sleep(100); }
            }
        }
    }

    public class AppTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory factory;
        /// <summary>
        /// xUnit creates a new instance for each test method, so every test gets its own tag, user
        /// and records.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N");

        public AppTests(AppFactory factory)
        {
            this.factory = factory;
        }

        private async Task<HttpClient> LoggedIn()
        {
            HttpClient client = factory.CreateClient();
            string form = await client.GetStringAsync("/Identity/Account/Register");
            // Registration is refused without the antiforgery token from the form. The client's
            // cookies also hold the matching antiforgery cookie from the GET.
            string token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            HttpResponseMessage result = await client.PostAsync("/Identity/Account/Register", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["Input.Email"] = tag + "@schule.ch", ["Input.Password"] = "Geheim1!",
                ["Input.ConfirmPassword"] = "Geheim1!", ["__RequestVerificationToken"] = token
            }));
            // The response must name the new account's email. The returned client keeps the
            // session cookie for later calls.
            Assert.Contains(tag + "@schule.ch", await result.Content.ReadAsStringAsync());
            return client;
        }

        private static async Task<JToken> Post(HttpClient client, string url, string json)
        {
            // Callers write JSON with single quotes. Every ' becomes a double quote, so values
            // cannot contain apostrophes.
            HttpResponseMessage result = await client.PostAsync(url, new StringContent(json.Replace('\'', '"'), Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, result.StatusCode);
            return JToken.Parse(await result.Content.ReadAsStringAsync());
        }

        // Die Datensätze dieses Tests, gefunden über die Suche nach seinem Kennzeichen
        private Task<JToken> List(HttpClient client, string controller, string more = "")
        {
            // Searches ID and name for the tag, ignoring case, and asks for the total count. The
            // more argument is appended inside the outer object, so it must start with a comma, as
            // in ",'skip':1".
            return Post(client, "/" + controller + "/UrlDatasource", "{'requiresCounts':true,'search':[{'fields':['ID','name'],'operator':'contains','key':'" + tag + "','ignoreCase':true}]" + more + "}");
        }

        private async Task<HttpClient> WithSchulhaeuser(params string[] names)
        {
            HttpClient client = await LoggedIn();
            foreach (string name in names)
                await Post(client, "/Schulhaus/Insert", "{'value':{'name':'" + tag + name + "'}}");
            return client;
        }

        [Fact]
        public async Task AnonymousIsSentToLoginAndRegisteringSignsIn()
        {
            // Redirects are not followed, so the 302 to the login page itself can be checked.
            HttpClient anonymous = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            HttpResponseMessage result = await anonymous.GetAsync("/Schulhaus");
            Assert.Equal(HttpStatusCode.Redirect, result.StatusCode);
            Assert.Equal("/Identity/Account/Login", result.Headers.Location.AbsolutePath);
            // The body is well-formed for every endpoint of both controllers, so a redirect can
            // come only from the missing sign-in.
            foreach (string url in new[] { "/Schulhaus/UrlDatasource", "/Schulhaus/Insert", "/Schulhaus/Update", "/Schulhaus/Remove", "/User/UrlDatasource", "/User/Insert", "/User/Update", "/User/Remove" })
            {
                result = await anonymous.PostAsync(url, new StringContent("{'value':{'ID':0,'name':'" + tag + "'},'key':0}".Replace('\'', '"'), Encoding.UTF8, "application/json"));
                Assert.Equal(HttpStatusCode.Redirect, result.StatusCode);
            }
            await LoggedIn();
        }

        // Schulhaus setzt als mutierer die Id des Anwenders, User 1, da diese keine Zahl ist
        [Theory]
        [InlineData("Schulhaus", "^[0-9a-f-]{36}$")]
        [InlineData("User", "^1$")]
        public async Task InsertUpdateRemoveChangeTheList(string controller, string mutierer)
        {
            HttpClient client = await LoggedIn();
            // ID is sent as null, as the grid does on insert, so the server has to assign the ID
            // itself.
            await Post(client, "/" + controller + "/Insert", "{'value':{'ID':null,'name':'" + tag + "a'},'action':'insert'}");
            // Single fails on zero or several matches, which checks that the insert made exactly
            // one row with this tag.
            JToken row = (await List(client, controller))["result"].Single();
            Assert.Equal(tag + "a", (string)row["name"]);
            // erstellt_am is stamped by the server. Only its date part is compared with the local
            // date.
            Assert.Equal(DateTime.Now.Date, ((DateTime)row["erstellt_am"]).Date);
            Assert.Matches(mutierer, (string)row["mutierer"]);

            await Post(client, "/" + controller + "/Update", "{'value':{'ID':" + row["ID"] + ",'name':'" + tag + "b'}}");
            Assert.Equal(tag + "b", (string)(await List(client, controller))["result"].Single()["name"]);

            // After the remove, the tag search finds nothing, so count is 0.
            await Post(client, "/" + controller + "/Remove", "{'key':" + row["ID"] + ",'keyColumn':'ID','action':'remove'}");
            Assert.Equal(0, (int)(await List(client, controller))["count"]);
        }

        [Fact]
        public async Task ListSortsDescendingAndCountsBeforeThePageIsCut()
        {
            HttpClient client = await WithSchulhaeuser("a", "c", "b");
            // The rows tag+a, tag+c and tag+b sorted descending give c, b, a. Skip 1 and take 1
            // leave b, while count stays 3 because it is taken before paging.
            JToken page = await List(client, "Schulhaus", ",'skip':1,'take':1,'sorted':[{'name':'name','direction':'descending'}]");
            Assert.Equal(3, (int)page["count"]);
            Assert.Equal(tag + "b", (string)page["result"].Single()["name"]);
        }

        /// <summary>
        /// TAG is replaced by this test's tag. Case two: equal tag+a picks a, greaterthan tag+b
        /// picks c, and "or" joins them into a,c. Case three: notequal a and lessthanorequal b
        /// leave b. Case four compares ID numerically with 0, so with the prefix check all three
        /// match.
        /// </summary>
        [Theory]
        [InlineData("{'field':'name','operator':'endswith','value':'B','ignoreCase':true}", "b")]
        [InlineData("{'isComplex':true,'condition':'or','predicates':[{'field':'name','operator':'equal','value':'TAGa'},{'field':'name','operator':'greaterthan','value':'TAGb'}]}", "a,c")]
        [InlineData("{'isComplex':true,'condition':'and','predicates':[{'field':'name','operator':'notequal','value':'TAGa'},{'field':'name','operator':'lessthanorequal','value':'TAGb'}]}", "b")]
        [InlineData("{'isComplex':true,'condition':'and','predicates':[{'field':'ID','operator':'greaterthanorequal','value':0},{'field':'name','operator':'startswith','value':'TAG'}]}", "a,b,c")]
        public async Task ListFiltersByOperatorAndCondition(string where, string expected)
        {
            HttpClient client = await WithSchulhaeuser("a", "b", "c");
            // Sorting ascending by name fixes the order, so the joined result can be compared
            // exactly.
            JToken list = await List(client, "Schulhaus", ",'sorted':[{'name':'name','direction':'ascending'}],'where':[" + where.Replace("TAG", tag) + "]");
            // Strips the tag prefix, so tag+"a" reads as "a", and joins the rest as in "a,c".
            Assert.Equal(expected, string.Join(",", list["result"].Select(r => ((string)r["name"]).Substring(tag.Length))));
        }

        [Fact]
        public async Task PagesShowTheGridAndTheMenuOfTheirUserType()
        {
            HttpClient client = await LoggedIn();
            string schulhaus = await client.GetStringAsync("/Schulhaus");
            foreach (string action in new[] { "UrlDatasource", "Insert", "Update", "Remove" })
                Assert.Contains("'/Schulhaus/" + action + "'", schulhaus);
            // The Schulhaus page must carry the Stammdaten entry and a link to /User. The User
            // page links back but lacks Stammdaten, so the two pages render different menus.
            Assert.Contains("\"text\":\"Stammdaten\"", schulhaus);
            Assert.Contains("\"url\":\"/User\"", schulhaus);

            string user = await client.GetStringAsync("/User");
            Assert.Contains("'/User/UrlDatasource'", user);
            Assert.Contains("\"url\":\"/Schulhaus\"", user);
            Assert.DoesNotContain("Stammdaten", user);
        }

        [Fact]
        public void MenuItemsMapTheApiItems()
        {
            var items = AppMenuItem.MenuItems("admin").Cast<AppMenuItem>().ToList();
            // Expects API order: a top entry whose parentId and url are empty or null, then two
            // children whose parentId is 1, the id of the first entry.
            Assert.Equal(new[] { "Stammdaten/", "Schulhäuser/1/Schulhaus", "Benutzer/1/User" },
                items.Select(i => i.text + "/" + i.parentId + i.url));
            Assert.Equal("1", items[0].id);
        }

        // Jeder Aufruf liest appsettings.json neu: ohne Dateiüberwachung, deren Zahl begrenzt ist
        [Fact]
        public void ParametersCanBeReadAgainAndAgain()
        {
            for (int i = 0; i < 200; i++)
                Assert.NotNull(new ParameterHelper().GetParameter("API"));
        }

        [Fact]
        public void HelperReportsWhatTheApiRefuses()
        {
            HttpClientHelper NET = new HttpClientHelper();
            // ID 999999 is assumed absent, so the API answers 404 and resultstatuscode reads
            // NotFound.
            NET.CallService("Schulhaus", "999999", "DELETE", null);
            Assert.Equal("NotFound", NET.Results.resultstatuscode);

            string settings = File.ReadAllText("appsettings.json");
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Prefixes the ApiKey value with falsch. This relies on the file spelling "ApiKey":
            // with exactly one space; otherwise nothing is replaced and the key stays valid.
            File.WriteAllText(Path.Combine(dir, "appsettings.json"), settings.Replace("\"ApiKey\": \"", "\"ApiKey\": \"falsch"));
            string current = Directory.GetCurrentDirectory();
            // The helper is built while the temporary folder is current, and the test relies on it
            // keeping the settings it read there after the directory is restored.
            Directory.SetCurrentDirectory(dir);
            NET = new HttpClientHelper();
            Directory.SetCurrentDirectory(current);
            NET.CallService("Schulhaus", "", "GET", null);
            // With the altered key the API answers 401, so resultstatus must be false.
            Assert.False(NET.Results.resultstatus);
        }
    }
}

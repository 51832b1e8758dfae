/*
 * Integration tests that fetch the test pages from the shared server, pick out rendered tags and
 * styles, and check the menu's HTML, widths, handlers and postbacks. They also check that a
 * misplaced control fails the page. A single HttpClient from the fixture serves every test, so no
 * test depends on another's state. Each postback test first GETs the page to reuse its view state.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace AMenu.Tests;

public class MenuTests : IClassFixture<SiteFixture>
{
    private readonly HttpClient client;

    public MenuTests(SiteFixture site)
    {
        client = site.Client;
    }

    /// <summary>
    /// Entities are decoded first, so the expected strings can hold plain quotes and ampersands.
    /// For example, the quotes inside the Away link's javascript href are checked as literal
    /// characters.
    /// </summary>
    private async Task<string> Get(string page) => WebUtility.HtmlDecode(await client.GetStringAsync(page));

    /// <summary>The opening tag of the element with this id.</summary>
    private static string Tag(string html, string id) => Regex.Match(html, "<[a-z]+ id=\"" + id + "\"[^>]*>").Value;

    [Fact]
    public async Task Menu_RendersItsItemsWithLinkWidthsFromWidthMarginAndIndent()
    {
        string html = await Get("Menu.aspx");

        Assert.Equal("<ul id=\"Menu\" class=\"amenu\" style=\"width:200px;font-size:13px;color:#112233;background-color:#445566;\">", Tag(html, "Menu"));
        Assert.Contains("title=\"File menu\"", Tag(html, "Menu_File"));
        // 200px less (2 x 3px margin + 10px indent); the icon's ~/ resolved
        Assert.Contains("style=\"background-image:url(/file.gif);color:#112233;width:184px;\">File", html);
        // The link's closing tag is followed directly by the item's, so the Away item carries no
        // nested list.
        Assert.Contains("width:184px;\">Away</a></li>", html);
    }

    [Fact]
    public async Task SubMenu_RendersItsNestedListWithItsOwnWidths()
    {
        string html = await Get("Menu.aspx");

        // a 13px font: table 1.5 x 13 + 1 rounded up, arrow -(13 + 5), list -(2 x 13 + 3)
        Assert.Contains("<table style=\"margin-top:21px\"><tr><td><![endif]-->", html);
        // Worked for 13px: the arrow is -(13 + 5) = -18 and the list is -(2 x 13 + 3) = -29, while
        // the table is 19.5 + 1 = 20.5, rounded to 21.
        Assert.Contains("<img class=\"arrow\" src=\"/arrow.gif\" style=\"top:-18px;\" />", html);
        Assert.Equal("<ul id=\"Menu_File_SubMenu\" class=\"sub\" style=\"margin-top:-29px;width:150px;background-color:#445566;\">", Tag(html, "Menu_File_SubMenu"));
        Assert.Contains("<li class=\"vpadding_top\" style=\"width:150px;\">", html);
        Assert.Contains("<li class=\"vpadding_bottom\" style=\"width:150px;\">", html);
        // 150px less (2 x 2px + 16px)
        Assert.Contains("width:130px;", Tag(html, "Menu_File_SubMenu_Open_LB"));
        // Comparing first occurrences puts the nested list after its item's opening tag and before
        // the next item's.
        int item = html.IndexOf("id=\"Menu_File\""), sub = html.IndexOf("id=\"Menu_File_SubMenu\""), next = html.IndexOf("id=\"Menu_Off\"");
        Assert.True(item < sub && sub < next, "the submenu stands inside its item");
    }

    [Fact]
    public async Task Click_OnSubmenuLinkRaisesItsMenuLinkClick()
    {
        string page = await Get("Menu.aspx");
        // A postback needs the page's own view state, so it is taken from the first GET and sent
        // back unchanged.
        string viewState = Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;

        // The event target is the link's name with $ separators, matching the client id
        // Menu_File_SubMenu_Open_LB.
        var click = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__VIEWSTATE"] = viewState,
            ["__EVENTTARGET"] = "Menu$File$SubMenu$Open$LB",
            ["__EVENTARGUMENT"] = "",
        });
        HttpResponseMessage response = await client.PostAsync("Menu.aspx", click);

        // The response is the re-rendered page, whose Clicked span shows what the click's handler
        // produced.
        Assert.Contains("<span id=\"Clicked\">Open:Open:doc</span>", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Hover_ColoursTheLinkOfEachEnabledItem()
    {
        string item = Tag(await Get("Menu.aspx"), "Menu_File");

        // Case is ignored so the hover colours' hex digits may come in either case. The mouseout
        // check below compares exactly.
        Assert.Contains("onmouseover=\"getElementById('Menu_File_LB').style.color='#778890';getElementById('Menu_File_LB').style.backgroundColor='#AABBCC';\"", item, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("onmouseout=\"getElementById('Menu_File_LB').style.color='#112233';getElementById('Menu_File_LB').style.backgroundColor='#445566';\"", item);
    }

    [Fact]
    public async Task Links_GoOnlyWhereTheirItemSays()
    {
        string html = await Get("Menu.aspx");

        Assert.Contains("href=\"javascript:void(0)\"", Tag(html, "Menu_File_SubMenu_Plain_LB"));
        // disabled: no postback, no submenu, its colours kept under the pointer
        Assert.Contains("href=\"javascript:void(0)\"", Tag(html, "Menu_Off_LB"));
        Assert.DoesNotContain("Menu_Off_SubMenu", html);
        // With no mouseout, the disabled item's mouseover sets the normal colour #112233, so
        // nothing visibly changes.
        Assert.DoesNotContain("onmouseout", Tag(html, "Menu_Off"));
        Assert.Contains("onmouseover=\"getElementById('Menu_Off_LB').style.color='#112233';", Tag(html, "Menu_Off"));
        // PostBackUrl posts to that page, after OnClientClick
        string away = Tag(html, "Menu_Away_LB");
        // The postback goes to /Em.aspx rather than back to Menu.aspx.
        Assert.Contains("href=\"javascript:WebForm_DoPostback(\"Menu$Away$LB\",\"\",\"/Em.aspx\",", away);
        Assert.Contains("onclick=\"return confirm('Go?');\"", away);
    }

    [Fact]
    public async Task EmMenuWithoutBorder_TakesBordersAndMarginsOutOfTheWidth()
    {
        string html = await Get("Em.aspx");

        // Worked from 15em at 12px an em: (15 x 12 - 16) / 12 = 164 / 12, or 13.666… em.
        Assert.Contains("style=\"border:none;\"", Tag(html, "Menu_File"));
        // 15em less 16px indent at 12px a em; no margins without a border
        Assert.Contains("style=\"width:13.6666666666667em;margin:0;\"", Tag(html, "Menu_File_LB"));
    }

    [Fact]
    public async Task Defaults_AreLeftToTheStylesheet()
    {
        string html = await Get("Em.aspx");

        Assert.Equal("<ul id=\"Menu\" class=\"amenu\" style=\"width:15em;\">", Tag(html, "Menu"));
        // Traced with a 12px font, -(2 x 12 + 3) = -27. Apart from this offset, the submenu has no
        // inline style.
        Assert.Equal("<ul id=\"Menu_File_SubMenu\" class=\"sub\" style=\"margin-top:-27px;\">", Tag(html, "Menu_File_SubMenu"));
        Assert.Contains("<li class=\"vpadding_top\">", html);
        Assert.Contains("style=\"width:170px;\">Open", html);
    }

    [Theory]
    [InlineData("Orphan.aspx", "MenuLink: parent is not AMenu or AMenuSub.")]
    [InlineData("SubOrphan.aspx", "AMenuSub: parent is not MenuLink.")]
    public async Task MisplacedControl_StopsThePage(string page, string message)
    {
        // A misplaced control throws while the page renders. The response is a 500 whose body
        // carries the exception's message.
        HttpResponseMessage response = await client.GetAsync(page);

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains(message, await response.Content.ReadAsStringAsync());
    }
}

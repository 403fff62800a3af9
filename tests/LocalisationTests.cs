/*
 * Tests Localiser and its UI pieces. A StringTableLoader in the Localisation/Menu prefab loads the
 * menu tables in the language the system asks for, and UILabelLocalised labels show their strings.
 * Because Localiser.Instance is static, ResetLocaliser runs both before and after every test so
 * each one starts in English with no tables and no display flags. Tests cover language changes and
 * fallbacks, case-insensitive IDs under a Turkish culture, table order, missing strings, formatted
 * arguments, ID patterns, and the loader's display switches.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Localisation: a StringTableLoader loads the tables of Resources/Localisation in the language the system asks for and
// the settings (picked by VersionCL's region) allow; UILabelLocalised labels show their strings.
public class LocalisationTests : PlayerTest, IDisposable
{
    public LocalisationTests()
    {
        // Run on construction too, so that a test which fails early can't leave another test's
        // language or tables behind.
        ResetLocaliser();
    }

    void IDisposable.Dispose()
    {
        ResetLocaliser();
        Dispose();
    }

    // The localiser is a static of the game, so it outlives Player.Reset: each test starts in English with no tables.
    private static void ResetLocaliser()
    {
        // The system language is set before SetLanguage so that loaders started later also see
        // English.
        Application.systemLanguage = SystemLanguage.English;
        Localiser.Instance.SetLanguage(SystemLanguage.English);
        Localiser.Instance.ClearStringtables();
        Localiser.Instance.DisplayInvalidHashes = false;
        Localiser.Instance.DisplayStringIDs = false;
    }

    private static GameObject LoadMenu()
    {
        GameObject menu = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Localisation/Menu"));
        Frames(1);
        return menu;
    }

    private static string Label(GameObject menu, string name)
    {
        return menu.transform.FindChild(name).GetComponent<Text>().text;
    }

    [Fact]
    public void LabelsShowTheSystemLanguageAndFollowALanguageChange()
    {
        // Set before the menu is loaded, so its loader picks German when it starts.
        Application.systemLanguage = SystemLanguage.German;
        GameObject menu = LoadMenu();
        Assert.Equal(SystemLanguage.German, Localiser.Instance.CurrentLanguage);
        // The platform's own table, German_Menu_Linux, comes before German_Menu.
        Assert.Equal("Hauptmenü", Label(menu, "Title"));

        // Enabled labels update at once on a language change, without waiting for a frame.
        Localiser.Instance.SetLanguage(SystemLanguage.French);
        Assert.Equal("Menu principal", Label(menu, "Title"));
    }

    [Fact]
    public void UnsupportedLanguagesAndCodesFallBackToTheDefaultAndDisabledLabelsCatchUpWhenEnabled()
    {
        GameObject menu = LoadMenu();
        Assert.Equal("Main Menu", Label(menu, "Title"));
        // The two-letter code "de" selects German; unsupported Turkish and the unknown code "xx"
        // both fall back to English.
        Localiser.Instance.SetLanguage("de");
        Assert.Equal("Hauptmenü", Label(menu, "Title"));
        Localiser.Instance.SetLanguage(SystemLanguage.Turkish);
        Assert.Equal(SystemLanguage.English, Localiser.Instance.CurrentLanguage);
        Assert.Equal("Main Menu", Label(menu, "Title"));
        Localiser.Instance.SetLanguage("fr");
        Assert.Equal(SystemLanguage.French, Localiser.Instance.CurrentLanguage);
        Localiser.Instance.SetLanguage("xx");
        Assert.Equal(SystemLanguage.English, Localiser.Instance.CurrentLanguage);

        UILabelLocalised title = menu.transform.FindChild("Title").GetComponent<UILabelLocalised>();
        title.enabled = false;
        Localiser.Instance.SetLanguage(SystemLanguage.German);
        // A disabled label misses the language change and keeps English until it is enabled again.
        Assert.Equal("Main Menu", Label(menu, "Title"));
        title.enabled = true;
        Assert.Equal("Hauptmenü", Label(menu, "Title"));
    }

    [Fact]
    public void NewerTablesWinUnlessTheirStringIsEmptyAndMissingStringsShowTheirIdOrMarker()
    {
        Localiser localiser = Localiser.Instance;
        localiser.LoadLanguageStringTable("Menu");
        Assert.Equal("Quit", localiser.GetString("QUIT"));
        // Extra's ID "QUIT" keeps its I under a Turkish system culture.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The Turkish culture is set only around the load, and the finally block restores it even
        // if the load throws, so later tests keep the original culture.
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        try
        {
            localiser.LoadLanguageStringTable("Extra");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        localiser.LoadLanguageStringTable("Menu");
        // Lookups ignore the case of the ID, and Extra's "Leave" is still shown after Menu is
        // loaded again.
        Assert.Equal("Leave", localiser.GetString("quit"));
        Assert.Equal("Main Menu", localiser.GetString("title"));

        // A missing ID returns the ID itself, or "###" while DisplayInvalidHashes is on.
        Assert.Equal("credits", localiser.GetString("credits"));
        localiser.DisplayInvalidHashes = true;
        Assert.Equal("###", localiser.GetString("credits"));
        localiser.DisplayStringIDs = true;
        // With DisplayStringIDs on, even a string that exists shows its ID.
        Assert.Equal("title", localiser.GetString("title"));
    }

    [Fact]
    public void ATableMissingInOneLanguageComesBackWithALanguageThatHasIt()
    {
        Localiser localiser = Localiser.Instance;
        localiser.LoadLanguageStringTable("Extra");
        localiser.SetLanguage(SystemLanguage.German);
        // German has no Extra table, so quit shows its ID; switching back to English brings the
        // table and its string back.
        Assert.Equal("quit", localiser.GetString("quit"));
        localiser.SetLanguage(SystemLanguage.English);
        Assert.Equal("Leave", localiser.GetString("quit"));
    }

    [Fact]
    public void ArgumentsAreLocalisedAndFormattedInTheLanguagesCultureAndIdPatternsTakeParameters()
    {
        Application.systemLanguage = SystemLanguage.German;
        GameObject menu = LoadMenu();
        menu.transform.FindChild("Greeting").GetComponent<UILabelLocalised>().SetTextWithArgs("greeting", "hero", 2.5);
        // The argument "hero" is itself localised, and 2.5 is formatted in the German culture with
        // a comma.
        Assert.Equal("Hallo der Held, du hast 2,5 Münzen", Label(menu, "Greeting"));
        Localiser.Instance.SetLanguage(SystemLanguage.English);
        // A language change redraws the label with the same arguments.
        Assert.Equal("Hello the hero, you have 2.5 coins", Label(menu, "Greeting"));
        Localiser.Instance.SetLanguage(SystemLanguage.German);

        UILabelLocalised level = menu.transform.FindChild("Level").GetComponent<UILabelLocalised>();
        level.SetTextIDParametes(3);
        // The parameter is put into the label's ID pattern; 4 has no string, so its ID, level_4,
        // is shown and DoesStringExist gives false.
        Assert.Equal("Stufe drei", Label(menu, "Level"));
        level.SetTextIDParametes(4);
        Assert.Equal("level_4", Label(menu, "Level"));
        Assert.True(level.DoesStringExist(3));
        Assert.False(level.DoesStringExist(4));
    }

    [Fact]
    public void LoaderShowsStringIdsAndFlashesMissingStringsOnRequest()
    {
        GameObject menu = LoadMenu();
        StringTableLoader loader = menu.GetComponent<StringTableLoader>();
        loader.DisplayStringIDs = true;
        // The loader's flag takes effect on the next frame.
        Frames(1);
        Assert.Equal("title", Label(menu, "Title"));
        loader.DisplayStringIDs = false;
        Frames(1);
        Assert.Equal("Main Menu", Label(menu, "Title"));

        // Missing strings flash as the marker every 2 s of game time; turning the display off shows their IDs again.
        loader.DisplayInvalidText = true;
        Frames(12);
        // Judging by the asserts, 12 frames fall inside the first 2 s, where the ID shows, and 10
        // more reach the marker phase.
        Assert.Equal("credits", Label(menu, "Missing"));
        Frames(10);
        Assert.Equal("###", Label(menu, "Missing"));
        Assert.Equal("Main Menu", Label(menu, "Title"));
        loader.DisplayInvalidText = false;
        // Turning the display off shows the ID again at once, without another frame.
        Assert.Equal("credits", Label(menu, "Missing"));
    }
}

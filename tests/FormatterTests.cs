/*
 * Checks the static time and number formatters and the child-search extensions against fixed
 * inputs. Every expected string follows from its input. The first test loads the Prefs/Strings
 * prefab before formatting, because the unit words it expects come from that loaded format.
 */
using System;
using UnityEngine;
using Xunit;

public class FormatterTests : PlayerTest
{
    [Fact]
    public void TimeStringsUseTheLoadedFormatForTheCoarsestUnit()
    {
        UnityEngine.Object.Instantiate(Resources.Load("Prefs/Strings"));

        // 1 day 2 h 5 min 3 s gives 26:5:3: the day folds into the hours, and minutes and seconds
        // are not padded. Below that only the two coarsest units appear. 10 days 4 h is 1w 3d, and
        // 3 h 0 min 9 s keeps its zero minutes as 3h 0m.
        Assert.Equal("26:5:3", TimeFormatter.GetHoursMinutesSeconds(new TimeSpan(1, 2, 5, 3)));
        Assert.Equal("1w 3d", TimeFormatter.GetMostAppropriateTimeString("id_time_", new TimeSpan(10, 4, 0, 0)));
        Assert.Equal("1d 3h", TimeFormatter.GetMostAppropriateTimeString("id_time_", new TimeSpan(1, 3, 20, 0)));
        Assert.Equal("3h 0m", TimeFormatter.GetMostAppropriateTimeString("id_time_", new TimeSpan(3, 0, 9)));
        Assert.Equal("2m 5s", TimeFormatter.GetMostAppropriateTimeString("id_time_", new TimeSpan(0, 2, 5)));
        Assert.Equal("42s", TimeFormatter.GetMostAppropriateTimeString("id_time_", new TimeSpan(0, 0, 42)));
    }

    [Fact]
    public void RaceAndCountdownTimesSplitMillisecondsOrShowThePlaceholder()
    {
        // 83456 ms is 1 min 23.456 s. 3660007 ms is 61 min 0.007 s, so minutes never fold into
        // hours. The countdown drops the milliseconds, and -1 gives dashes.
        Assert.Equal("01:23.456", TimeFormatter.FormatRaceTime(83456f));
        Assert.Equal("61:00.007", TimeFormatter.FormatRaceTime(3660007f));
        Assert.Equal("01:23", TimeFormatter.FormatCountdownTime(83456f));
        Assert.Equal("--:--.---", TimeFormatter.FormatRaceTime(-1f));
        Assert.Equal("--:--", TimeFormatter.FormatCountdownTime(-1f));
    }

    [Fact]
    public void NumbersAreGroupedWithoutLeadingZeros()
    {
        // The default format rounds to no decimals, so 1234.6 becomes 1,235. The expected strings
        // assume ',' between groups and '.' before decimals.
        Assert.Equal("1,235", NumberFormatter.GetCultureFormattedNumber(1234.6));
        Assert.Equal("7", NumberFormatter.GetCultureFormattedNumber(7));
        Assert.Equal("-12", NumberFormatter.GetCultureFormattedNumber(-12));
        Assert.Equal("1,234.57", NumberFormatter.GetCultureFormattedNumber(1234.567, NumberFormatter.Format.DecimalNumber2PlaceGrouped));
        Assert.Equal("5.3", NumberFormatter.GetCultureFormattedNumber(5.25f, NumberFormatter.Format.DecimalNumber1PlaceGrouped));
        Assert.Equal("0.500", NumberFormatter.GetCultureFormattedNumber(0.5m, NumberFormatter.Format.DecimalNumber3PlaceGrouped));
        Assert.Equal("12", NumberFormatter.GetCultureFormattedNumber(12.4, NumberFormatter.Format.SimpleNumberNoDecimal));
    }

    [Fact]
    public void ChildrenAreFoundByNameOrPatternAndFlattened()
    {
        Transform tank = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefs/Tank"))).transform;

        Assert.Equal("Barrel_L", tank.FindChildByRegex("Barrel").name);
        Assert.Null(tank.FindChildByRegex("Spare"));
        // Spare is found only when the second argument is true, and with it the Barrel pattern
        // matches three children instead of two.
        Assert.Equal("Barrel_Spare", tank.FindChildByRegex("Spare", true).name);
        Assert.Equal(new[] { "Barrel_L", "Barrel_R" }, Array.ConvertAll(tank.FindChildrenByRegex("^Barrel_[LR]$"), t => t.name));
        Assert.Equal(3, tank.FindChildrenByRegex("Barrel", true).Length);
        Assert.Empty(tank.FindChildrenByRegex("Track"));
        Assert.Equal(new Vector3(1, 0, 3), tank.FindChild("Turret").GetPositionFlat());
    }
}

/*
 * Tests for the UnityJson library, whose UJDocument.Create parses text into UJEntity trees,
 * ToJsonString writes those trees back, and UJWriter writes JSON directly. The tests cover a save
 * file that is read and written back, and empty input. They also cover escaping and malformed
 * writer calls, culture-independent numbers and truncated input.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityJson;
using Xunit;

public class UnityJsonTests : PlayerTest
{
    [Fact]
    public void SaveDocumentReadsIntoEntitiesAndWritesBack()
    {
        TextAsset save = Resources.Load("Prefs/Save") as TextAsset;
        UJObject doc = (UJObject)UJDocument.Create(save.text);

        Assert.Equal("Ada \"the\" Tank", doc.Properties["player"].GetValue<string>());
        Assert.Equal(3, doc.Properties["level"].GetValue<int>());
        Assert.Equal(1.5f, doc.Properties["speed"].GetValue<float>());
        Assert.True(doc.Properties["alive"].GetValue<bool>());
        // A JSON null is read as a UJNull entity, not as a missing property.
        Assert.Equal(UJContentType.UJNull, doc.Properties["clan"].ContentType);
        // A date-shaped string stays a plain string.
        Assert.Equal("2013-01-01T00:00:00", doc.Properties["since"].GetValue<string>());
        Assert.Equal(UJContentType.UJArray, doc.Properties["items"].ContentType);

        // Output puts no space after a colon and one space after each comma between members or
        // elements, and parsing this text gives the same text back.
        string written = "{\"player\":\"Ada \\\"the\\\" Tank\", \"level\":3, \"speed\":1.5, \"alive\":true, \"clan\":null, "
            + "\"since\":\"2013-01-01T00:00:00\", \"items\":[{\"id\":\"gun\", \"count\":-2}, []]}";
        Assert.Equal(written, doc.ToJsonString());
        Assert.Equal(written, UJDocument.Create(written).ToJsonString());
    }

    [Fact]
    public void TextWithoutAValueGivesNoEntity()
    {
        Assert.Null(UJDocument.Create(""));
        // Whitespace and a block comment alone hold no value, so Create returns null, just as for
        // empty text.
        Assert.Null(UJDocument.Create(" /* nothing */ "));
    }

    [Fact]
    public void WriterEscapesClosesAndRefusesMalformedOutput()
    {
        StringWriter text = new StringWriter();
        UJWriter writer = new UJWriter(text);
        writer.WriteStartObject();
        writer.WritePropertyName("tab\tquote\"");
        writer.WriteStartArray();
        writer.WriteValue("line\né");
        writer.WriteValue(-4);
        // A null string is written as JSON null.
        writer.WriteValue((string)null);
        // Closing an object while the array is the innermost open container throws.
        Assert.Throws<FormatException>(() => writer.WriteEndObject());
        // Close ends the open array and then the open object, giving the text checked below.
        writer.Close();
        Assert.Equal("{\"tab\\tquote\\\"\":[\"line\\n\\u00E9\", -4, null]}", text.ToString());
        // Once closed, the writer refuses any further value.
        Assert.Throws<FormatException>(() => writer.WriteValue(true));

        UJObject back = (UJObject)UJDocument.Create(text.ToString());
        Assert.Equal(UJContentType.UJArray, back.Properties["tab\tquote\""].ContentType);
        Assert.Equal("[\"line\\n\\u00E9\", -4, null]", back.Properties["tab\tquote\""].ToJsonString());
    }

    [Fact]
    public void NumbersAreWrittenAsJsonNumbersUnderAnyCulture()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // sv-SE writes decimals with a comma, so a culture-dependent writer would print 1,5.
        CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
        try
        {
            string json = UJDocument.Create("{\"speed\": 1.5, \"turn\": [0.25, -3]}").ToJsonString();
            Assert.Equal("{\"speed\":1.5, \"turn\":[0.25, -3]}", json);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task CutShortDocumentGivesWhatItHolds()
    {
        // Cut after a comma the reader stays on the last value; cut after a name there is no value.
        foreach (string[] cut in new[] { new[] { "[{\"a\": 1", "[{\"a\":1}]" }, new[] { "{\"a\": 1,", "{\"a\":1}" },
            new[] { "{\"a\": [1, 2,", "{\"a\":[1, 2]}" }, new[] { "{\"a\": 1, \"b\":", "{\"a\":1}" } })
        {
            // Parsing runs on a worker task raced against a five-second delay, so a reader that
            // loops on cut input fails the test instead of hanging it.
            Task<UJEntity> read = Task.Run(() => UJDocument.Create(cut[0]));
            Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
            // Each pair holds the cut input and the JSON it should write back, with its open
            // containers closed.
            Assert.Equal(cut[1], (await read).ToJsonString());
        }
    }
}

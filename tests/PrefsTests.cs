/*
 * Tests for BRIREVANPrefs and SecurePrefs. BRIREVANPrefs holds local and cloud save data as
 * Hashtables tagged with save id, timestamp and device name, and SecurePrefs values are stored in
 * the PlayerPrefs.json file. The conflict test loads local data with useData, then compares cloud
 * Hashtables built by CloudSave through checkForConflict, whose verdict getConflictResult returns.
 * Player.Reset starts a fresh run that reads back only what was saved.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class PrefsTests : PlayerTest
{
    /// <summary>
    /// Builds a cloud save with the given id and timestamp; the timestamp is stored as text through
    /// DateTime.ToString, and the device name is always "phone".
    /// </summary>
    private static Hashtable CloudSave(string saveId, DateTime time)
    {
        return new Hashtable { { BRIREVANPrefs.BoomTanksKey, "level=9" }, { "coins", 40 }, { BRIREVANPrefs.SaveIdKey, saveId },
            { BRIREVANPrefs.TimestampKey, time.ToString() }, { BRIREVANPrefs.DeviceNameKey, "phone" } };
    }

    [Fact]
    public void CloudSaveConflictsAreJudgedBySaveIdThenTime()
    {
        BRIREVANPrefs.useData(new Hashtable { { BRIREVANPrefs.BoomTanksKey, "level=3" } });
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, BRIREVANPrefs.LocalDeviceId);
        // useData stamps the local save with the current time and this device's id.
        Assert.True((DateTime.Now - BRIREVANPrefs.LocalTimestamp).TotalSeconds < 2);
        string localId = BRIREVANPrefs.LocalSaveId;
        DateTime local = BRIREVANPrefs.LocalTimestamp;

        // Choosing the cloud save before any has been loaded keeps the local one.
        BRIREVANPrefs.CloudData = null;
        BRIREVANPrefs.useCloudData();
        Assert.Equal(localId, BRIREVANPrefs.LocalSaveId);

        // A cloud save carrying the local save id is not a conflict even when an hour newer,
        // because ids are compared before times.
        Assert.False(BRIREVANPrefs.checkForConflict(CloudSave(localId, local.AddHours(1))));
        Assert.Equal(BRIREVANPrefs.ConflictResult.None, BRIREVANPrefs.getConflictResult());
        // With different ids, five minutes later gives CloudNewer, five minutes earlier gives
        // LocalNewer, and equal times give no conflict.
        Assert.True(BRIREVANPrefs.checkForConflict(CloudSave("other", local.AddMinutes(5))));
        Assert.Equal(BRIREVANPrefs.ConflictResult.CloudNewer, BRIREVANPrefs.getConflictResult());
        Assert.True(BRIREVANPrefs.checkForConflict(CloudSave("other", local.AddMinutes(-5))));
        Assert.Equal(BRIREVANPrefs.ConflictResult.LocalNewer, BRIREVANPrefs.getConflictResult());
        Assert.False(BRIREVANPrefs.checkForConflict(CloudSave("other", local)));
        // The two-argument form compares against the given local Hashtable; an empty local save
        // against any cloud save gives NoLocal.
        Assert.True(BRIREVANPrefs.checkForConflict(new Hashtable(), CloudSave("other", local)));
        Assert.Equal(BRIREVANPrefs.ConflictResult.NoLocal, BRIREVANPrefs.getConflictResult());
        // An empty cloud Hashtable reports no conflict but records NoCloud.
        Assert.False(BRIREVANPrefs.checkForConflict(new Hashtable()));
        Assert.Equal(BRIREVANPrefs.ConflictResult.NoCloud, BRIREVANPrefs.getConflictResult());

        // The player keeps the cloud save: it becomes this device's save, under a new id.
        BRIREVANPrefs.CloudData = CloudSave("cloud", local.AddMinutes(5));
        // Saving is switched off first, to show that useCloudData turns it back on.
        BRIREVANPrefs.SavingEnabled = false;
        BRIREVANPrefs.useCloudData();
        Assert.True(BRIREVANPrefs.hasKey("coins"));
        Assert.Equal(SystemInfo.deviceName, BRIREVANPrefs.LocalName);
        Assert.Equal("phone", BRIREVANPrefs.CloudName);
        // The adopted data gets a fresh save id, so it no longer matches the id of the cloud copy.
        Assert.NotEqual("cloud", BRIREVANPrefs.LocalSaveId);
        Assert.True(BRIREVANPrefs.SavingEnabled);
    }

    [Fact]
    public void UserIdIsAGuidKeptInPlayerPrefsOnlyWithCloudOff()
    {
        // The player turned cloud saves off in an earlier run; the prefs statics start unread as in a new run.
        PlayerPrefs.SetInt("save_to_cloud", 0);
        // m_useCloudStateRead is cleared by reflection so the next call reads save_to_cloud from
        // PlayerPrefs instead of using a cached value.
        typeof(BRIREVANPrefs).GetField("m_useCloudStateRead", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);

        string id = BRIREVANPrefs.GetUserID(true);
        Guid guid;
        Assert.True(Guid.TryParse(id, out guid));
        PlayerPrefs.Save();
        Player.Reset();
        // The generated id is kept in PlayerPrefs and survives a new run.
        Assert.Equal(id, BRIREVANPrefs.GetUserID(true));

        // An empty stored id counts as none, and a new GUID is generated in its place.
        PlayerPrefs.SetString("boomtanks.userId", "");
        Assert.True(Guid.TryParse(BRIREVANPrefs.GetUserID(true), out guid));
        Assert.NotEqual(id, guid.ToString());

        // Turning cloud on makes GetUserID return an empty string and writes 1 to save_to_cloud.
        BRIREVANPrefs.UseCloud = true;
        Assert.Equal(string.Empty, BRIREVANPrefs.GetUserID(true));
        Assert.Equal(1, PlayerPrefs.GetInt("save_to_cloud", 0));
    }

    [Fact]
    public void SecurePrefsSurviveASaveAndRefuseAnEditedFile()
    {
        SecurePrefs.SetInt("coins", 250);
        SecurePrefs.SetFloat("speed", 0.1f);
        SecurePrefs.SetString("name", "Ada");
        // Written through plain PlayerPrefs, gems cannot be read through SecurePrefs, which
        // returns the default instead.
        PlayerPrefs.SetInt("gems", 7);
        BRIREVANPrefs.Save();
        Player.Reset();

        Assert.Equal(250, SecurePrefs.GetInt("coins", -1));
        Assert.Equal(0.1f, SecurePrefs.GetFloat("speed", -1));
        Assert.Equal("Ada", SecurePrefs.GetString("name", "?"));
        Assert.Equal(-1, SecurePrefs.GetInt("gems", -1));

        string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        JObject file = JObject.Parse(File.ReadAllText(path));
        // Each entry in the file is an array; changing its element 1, or copying another key's
        // element 1 over it, makes SecurePrefs return the default for that key.
        file["coins"][1] = 999999;
        file["name_key"][1] = file["speed_key"][1];
        File.WriteAllText(path, file.ToString());
        Player.Reset();

        Assert.Equal(-1, SecurePrefs.GetInt("coins", -1));
        Assert.Equal("?", SecurePrefs.GetString("name", "?"));
        // The untouched speed entry still reads back, so one edited entry does not void the
        // others.
        Assert.Equal(0.1f, SecurePrefs.GetFloat("speed", -1));
    }
}

/*
 * Keeps an in-memory save table stamped with device id, device name, save time and a fresh GUID
 * save id, plus a second "cloud" table, and compares the two to decide which is newer. The
 * comparison result is kept in static state for getConflictResult to read afterwards. useData
 * copies a chosen table into the local one and restamps it. The plain Get/Set/Has/Delete calls
 * bypass both tables and go straight to Unity PlayerPrefs. Log gathers a text trail of these
 * steps.
 */
using UnityEngine; using System.Collections; using System.Collections.Generic; public static class BRIREVANPrefs{static string c_hashtableKey;static string c_save_timestamp_key;static string c_deviceIdKey;static string c_deviceNameKey;static string c_userIdKey;static string c_saveId;static Hashtable m_hashtable;static Hashtable m_loadedCloud;public enum ConflictResult{None,CloudNewer,LocalNewer,CloudLocalDiffer,NoLocal,NoCloud,}public delegate void OnUserIdReplaceDelegate(string oldId,string newId);static ConflictResult m_conflictResult;public static List<string> Log;static BRIREVANPrefs(){c_hashtableKey="boomtanks";c_save_timestamp_key="save_timestamp";c_deviceIdKey="device_id";c_deviceNameKey="device_name";c_userIdKey="boomtanks.userId";c_saveId="save_unique_id";m_hashtable=null;m_loadedCloud=null;m_conflictResult=ConflictResult.None;m_hashtable=new Hashtable();Log=new List<string>();}public static string BoomTanksKey{get{return c_hashtableKey;}}
public static string TimestampKey{get{return c_save_timestamp_key;}}
public static string DeviceIdKey{get{return c_deviceIdKey;}}
public static string SaveIdKey{get{return c_saveId;}}
public static string DeviceNameKey{get{return c_deviceNameKey;}}
/// <summary>
/// Set to true by updateHashtable and cleared by SaveHashtable.
/// </summary>
public static bool HashtableDirty{get{return m_hashTableDirty;}}
/// <summary>
/// Each assignment appends to Log, even when the value does not change.
/// </summary>
public static bool SavingEnabled{get{return m_savingEnabled;}set{m_savingEnabled=value;Log.Add("SavingEnabled "+m_savingEnabled.ToString());}}
static bool m_savingEnabled=true;
/// <summary>
/// Yields null when the table is missing or the stored value is not a string, because of the as
/// cast.
/// </summary>
public static string LocalDeviceId{get{return m_hashtable!=null?m_hashtable[c_deviceIdKey]as string:null;}}
public static string CloudDeviceId{get{return m_loadedCloud!=null?m_loadedCloud[c_deviceIdKey]as string:null;}}
public static string LocalName{get{return m_hashtable!=null?m_hashtable[c_deviceNameKey]as string:null;}}
public static string CloudName{get{return m_loadedCloud!=null?m_loadedCloud[c_deviceNameKey]as string:null;}}
/// <summary>
/// The "save_to_cloud" pref is read only once and then cached. A missing key defaults to 1, and any
/// nonzero value means true. The setter writes through and marks the flag as read, so later reads
/// never overwrite it from PlayerPrefs.
/// </summary>
static bool m_hashTableDirty=false;static bool m_useCloud=true;public static bool UseCloud{get{if(m_useCloudStateRead==false){m_useCloud=(PlayerPrefs.GetInt("save_to_cloud",1)==0)?false:true;m_useCloudStateRead=true;}return m_useCloud;}set{m_useCloudStateRead=true;m_useCloud=value;PlayerPrefs.SetInt("save_to_cloud",(value)?1:0);}}
/// <summary>
/// Both timestamps fall back to GetTime's fixed default when the table is null or its time does not
/// parse.
/// </summary>
public static System.DateTime CloudTimestamp{get{return GetTime(m_loadedCloud);}}
public static System.DateTime LocalTimestamp{get{return GetTime(m_hashtable);}}
public static string LocalSaveId{get{return m_hashtable!=null?m_hashtable[c_saveId]as string:null;}}
public static string CloudSaveId{get{return m_loadedCloud!=null?m_loadedCloud[c_saveId]as string:null;}}
public static Hashtable CloudData{get{return m_loadedCloud;}set{m_loadedCloud=value;}}
public static ConflictResult getConflictResult(){return m_conflictResult;}
public static Hashtable loadCloudData(){return loadCloudData(true);}
public static Hashtable loadCloudData(bool update){return loadLocalData();}
public static Hashtable loadLocalData(){return null;}
/// <summary>
/// Reloads only when there is no cloud table or it lacks the BoomTanksKey entry. The ?? keeps the
/// previous table if the load yields null.
/// </summary>
public static void useCloudData(){Log.Add("useCloudData");if(m_loadedCloud==null||!m_loadedCloud.ContainsKey(BoomTanksKey)){m_loadedCloud=loadCloudData()??m_loadedCloud;}if(m_loadedCloud!=null){useData(m_loadedCloud);}}
/// <summary>
/// Follows the same reload-then-apply pattern as useCloudData for the local table.
/// </summary>
public static void useLocalData(){Log.Add("useLocalData");if(m_hashtable==null||!m_hashtable.ContainsKey(BoomTanksKey)){m_hashtable=loadLocalData()??m_hashtable;}useData(m_hashtable);}
private static bool m_useCloudStateRead=false;static string m_userId=string.Empty;
/// <summary>
/// Shallow copy: keys and value references are copied, so mutable values stay shared with the
/// source.
/// </summary>
public static Hashtable CopyTable(Hashtable fromTable){Hashtable to_table=new Hashtable();foreach(object key in fromTable.Keys){to_table.Add(key,fromTable[key]);}return to_table;}
/// <summary>
/// Restamping after the copy gives the local table a new save id and time, so it no longer matches
/// the table it came from.
/// </summary>
public static void useData(Hashtable table){m_hashtable=CopyTable(table);SaveHashtable();SavingEnabled=true;}
/// <summary>
/// Entries whose key is not a string are silently dropped.
/// </summary>
private static Hashtable makeHashTableFromDictionary(IDictionary temp){Hashtable new_hash=new Hashtable();foreach(object key in temp.Keys){string we_can_hash=key as string;if(we_can_hash!=null){new_hash.Add(we_can_hash,temp[key]);}}return new_hash;}
/// <summary>
/// The id is cached in m_userId and recomputed only when empty or forced. With cloud saving off, it
/// reads the stored id or creates and stores a new GUID, and it also replaces a stored empty
/// string.
/// </summary>
public static string GetUserID(bool force=false){string id=string.Empty;if(string.IsNullOrEmpty(m_userId)||force){if(UseCloud){}else{if(PlayerPrefs.HasKey(c_userIdKey)){id=PlayerPrefs.GetString(c_userIdKey);}else{id=System.Guid.NewGuid().ToString();PlayerPrefs.SetString(c_userIdKey,id);}if(string.IsNullOrEmpty(id)){id=System.Guid.NewGuid().ToString();PlayerPrefs.SetString(c_userIdKey,id);}}m_userId=id;}return m_userId;}
/// <summary>
/// Consecutive SaveHashtable entries collapse into one Log line. Each call issues a new GUID, so
/// two saves never share a save id. The default DateTime.ToString drops fractions of a second.
/// </summary>
public static void SaveHashtable(){if(Log.Count==0||Log[Log.Count-1]!="SaveHashtable"){Log.Add("SaveHashtable");}System.DateTime timestamp=System.DateTime.Now;m_hashtable[c_deviceIdKey]=SystemInfo.deviceUniqueIdentifier;m_hashtable[c_deviceNameKey]=SystemInfo.deviceName;m_hashtable[c_save_timestamp_key]=timestamp.ToString();m_hashtable[c_saveId]=System.Guid.NewGuid().ToString();m_hashTableDirty=false;}
/// <summary>
/// Unparsable or missing timestamps map to a fixed default date, which sorts older than any real
/// save.
/// </summary>
public static System.DateTime GetTime(Hashtable table){if(table!=null&&table.ContainsKey(c_save_timestamp_key)){string timestamp=table[c_save_timestamp_key]as string;System.DateTime date;if(System.DateTime.TryParse(timestamp,out date)){return date;}}return new System.DateTime(2013,1,1);}
/// <summary>
/// Positive when table0 is later than table1.
/// </summary>
public static System.TimeSpan GetTimeDifference(Hashtable table0,Hashtable table1){System.DateTime date0=GetTime(table0);System.DateTime date1=GetTime(table1);System.TimeSpan diffDate=date0-date1;return diffDate;}
public static System.TimeSpan GetTimeDifference(Hashtable table0){return GetTimeDifference(table0,m_hashtable);}
public static bool checkForConflict(Hashtable cloud_data){if(m_hashtable==null){loadLocalData();}return checkForConflict(m_hashtable,cloud_data);}
/// <summary>
/// The result is reset to None first. Equal save ids mean the same save and no conflict. Otherwise
/// the time difference is cloud minus local, with one second of tolerance. For example, cloud at
/// 10:00:05 and local at 10:00:02 gives +3 s, so CloudNewer and true; a gap within ±1 s counts as a
/// match. Only cloud having an id gives NoLocal and true. A cloud table without an id gives NoCloud
/// and false.
/// </summary>
public static bool checkForConflict(Hashtable local_data,Hashtable cloud_data){Log.Add("checkForConflict(Hashtable)");m_conflictResult=ConflictResult.None;if(cloud_data.ContainsKey(c_saveId)&&local_data.ContainsKey(c_saveId)){string local_uid=local_data[c_saveId]as string;string cloud_uid=cloud_data[c_saveId]as string;if(local_uid==cloud_uid){return false;}System.TimeSpan timespan=GetTimeDifference(cloud_data,local_data);Log.Add(string.Format("local {0} cloud {1}",GetTime(local_data),GetTime(cloud_data)));if(timespan.TotalSeconds>1){Log.Add("Cloud is Newer than Local"+timespan.TotalSeconds.ToString());m_conflictResult=ConflictResult.CloudNewer;return true;}else if(timespan.TotalSeconds<-1){Log.Add("Local is Newer than Cloud - time diff"+timespan.TotalSeconds.ToString());m_conflictResult=ConflictResult.LocalNewer;return true;}Log.Add("Cloud And Local Match");return false;}else if(cloud_data.ContainsKey(c_saveId)){Log.Add("Cloud Exists, but No Local");m_conflictResult=ConflictResult.NoLocal;return true;}m_conflictResult=ConflictResult.NoCloud;return false;}
/// <summary>
/// Used when no cloud table is available: it applies local data and never reports a conflict.
/// </summary>
public static bool checkForConflict(){Log.Add("Cloud NOT Available");useLocalData();return false;}
/// <summary>
/// Marks the table dirty so HashtableDirty reports unsaved changes until SaveHashtable runs.
/// </summary>
private static void updateHashtable<T>(string key,T value){m_hashtable[key]=value;m_hashTableDirty=true;}
/// <summary>
/// Lower-case hasKey checks the in-memory table; HasKey below checks PlayerPrefs.
/// </summary>
public static bool hasKey(string key){return m_hashtable.ContainsKey(key);}
/// <summary>
/// These accessors read and write PlayerPrefs directly and never touch m_hashtable.
/// </summary>
public static int GetInt(string key,int default_value=0){return PlayerPrefs.GetInt(key,default_value);}
public static void SetInt(string key,int value){PlayerPrefs.SetInt(key,value);}
public static float GetFloat(string key,float default_value=0.0f){return PlayerPrefs.GetFloat(key,default_value);}
public static void SetFloat(string key,float value){PlayerPrefs.SetFloat(key,value);}
public static string GetString(string key,string default_value=""){return PlayerPrefs.GetString(key,default_value);}
public static void SetString(string key,string value){			PlayerPrefs.SetString(key,value);}
public static void DeleteKey(string key){PlayerPrefs.DeleteKey(key);}
public static void DeleteAll(){PlayerPrefs.DeleteAll();}
/// <summary>
/// Flushes pending PlayerPrefs writes to storage.
/// </summary>
public static void Save(){PlayerPrefs.Save();}
public static bool HasKey(string key){return PlayerPrefs.HasKey(key);}}

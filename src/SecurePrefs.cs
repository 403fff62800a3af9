/*
 * Stores int, float and string values in BRIREVANPrefs alongside an MD5 of a fixed prefix plus the
 * value's text, kept under the name with "_key" appended. Reads return the caller's default when
 * the stored value's hash does not match. The hash ignores the value name, so matching values
 * share a hash. A missing entry reads as the default, hashes against an empty stored key, and so
 * also yields the default.
 */
using UnityEngine; using System.Collections; using System.Security.Cryptography; using System.Text; public class SecurePrefs{private const string c_hashKey="0x043022";static MD5 m_md5;static SecurePrefs(){m_md5=MD5.Create();			m_md5=MD5.Create();}private static string GetKey<T>(string value_name,T val){byte[] str=Encoding.ASCII.GetBytes(c_hashKey+val.ToString());string hash_key=System.Convert.ToBase64String(m_md5.ComputeHash(str));return hash_key;}private static bool CheckKey<T>(string value_name,T val){string hash_key=GetKey<T>(value_name,val);string prev_key=BRIREVANPrefs.GetString(value_name+"_key",string.Empty);return prev_key.Equals(hash_key);}private static void WriteKey<T>(string value_name,T val){string hash_key=GetKey<T>(value_name,val);BRIREVANPrefs.SetString(value_name+"_key",hash_key);}
/// <summary>
/// Only the value is removed; its "_key" entry stays behind.
/// </summary>
public static void DeleteKey(string value_name){BRIREVANPrefs.DeleteKey(value_name);}
/// <summary>
/// The hash is written before the value, and every setter follows this same order.
/// </summary>
public static void SetInt(string name,int val){WriteKey<int>(name,val);BRIREVANPrefs.SetInt(name,val);}
public static void SetFloat(string name,float val){WriteKey<float>(name,val);BRIREVANPrefs.SetFloat(name,val);}
public static void SetString(string name,string val){WriteKey<string>(name,val);BRIREVANPrefs.SetString(name,val);}
/// <summary>
/// Every getter returns def_val whenever the hash check fails, including when the value was written
/// without going through SecurePrefs.
/// </summary>
public static int GetInt(string name,int def_val){int value=BRIREVANPrefs.GetInt(name,def_val);if(CheckKey<int>(name,value)){return value;}return def_val;}
public static float GetFloat(string name,float def_val){float value=BRIREVANPrefs.GetFloat(name,def_val);if(CheckKey<float>(name,value)){return value;}return def_val;}
public static string GetString(string name,string def_val){string value=BRIREVANPrefs.GetString(name,def_val);if(CheckKey<string>(name,value)){return value;}return def_val;}}

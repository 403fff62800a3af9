/*
 * Component holding a size and a hash as public serialized fields.
 */
using UnityEngine;

public class Decryptor : MonoBehaviour 
{
	public int Size;
	public byte[] Hash;
}

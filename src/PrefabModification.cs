/*
 * One recorded override: a property path on a target object, with its value given as text or as an
 * object reference.
 */
using UnityEngine;
using System;

[Serializable]
public class PrefabModification
{
    public string propertyPath;
    public UnityEngine.Object target;
    public string value;
    public UnityEngine.Object objectReference;
}

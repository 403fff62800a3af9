/*
 * Applies recorded property overrides to a spawned copy of a prefab by mapping each override's
 * target, which is an object inside the bound prefab, to the matching object in this instance.
 * Both copies keep parallel serialized arrays of components and game objects, and a target's
 * position in the prefab's arrays selects the same slot here. RestoreModification follows each
 * override's dot-separated path with reflection to reach a field, converts the stored text to that
 * field's type and writes it. In play mode it runs pre-reset calls on resettable controllers below
 * this object before the writes and reset calls after them. BindPrefab must be called first, or
 * RestoreModification does nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using Object = UnityEngine.Object;

public class NestedPrefabChild : MonoBehaviour
{
    /// <summary>
    /// The lookup methods treat this array as parallel to the bound prefab's array, so the same
    /// index names the matching component in both copies.
    /// </summary>
    [SerializeField]
    private Component[] m_componentRefs;

    /// <summary>
    /// In the combined index, game objects follow the components, so game object j has index
    /// m_componentRefs.Length + j.
    /// </summary>
    [SerializeField]
    private GameObject[] m_gameobjectRefs;

    private Transform m_transform;
    /// <summary>
    /// The prefab's own NestedPrefabChild, set by BindPrefab and used as the source for index
    /// lookups; null until bound.
    /// </summary>
    private NestedPrefabChild m_prefab;
    /// <summary>
    /// Components below this object, inactive ones included, that implement IResettableController;
    /// filled in Awake, or lazily by RestoreModification.
    /// </summary>
    private Component[] m_resettables;

    public Transform CachedTransform { get { return m_transform; } }
    /// <summary>
    /// Overrides held by the serial instantiater until the last queued child of a controller
    /// exists, then passed back to RestoreModification.
    /// </summary>
    public PrefabModification[] AsyncModifications;

    public NestedPrefabController ParentController
    {
        get
        {
            // Starts at the parent, so a controller on this same object is not returned; yields
            // the nearest ancestor controller, or null.
            for (Transform t = this.transform.parent; t != null; t = t.parent)
            {
                NestedPrefabController npc = t.GetComponent<NestedPrefabController>();
                if (npc != null)
                {
                    return npc;
                }
            }
            
            return null;
        }
    }

    private void Awake()
    {
        m_transform = this.transform;
        m_resettables = GetComponentsInChildren(typeof(IResettableController), true);  
    }

    public void BindPrefab(GameObject prefab)
    {
        // If the prefab has no NestedPrefabChild, m_prefab ends up null and later
        // RestoreModification calls return at once.
        m_prefab = prefab.GetComponent<NestedPrefabChild>();
    }

    public void BindPrefab(NestedPrefabChild prefab)
    {
        m_prefab = prefab;
    }

    public PrefabModification[] GetModifications(List<NestedPrefabChild> siblings)
    {
        List<PrefabModification> items = new List<PrefabModification>();

        return items.ToArray();
    }

    public void RestoreModification(PrefabModification[] modifications)
    {
        // Passing null makes the other overload take siblings from the parent controller's
        // ChildInstances.
        RestoreModification(modifications, null);
    }

    public void RestoreModification(PrefabModification[] modifications, List<NestedPrefabChild> siblings)
    {
        if (m_prefab == null)
        {
            return;
        }
        
        NestedPrefabController parent = ParentController;

        if (siblings == null && parent != null)
        {
            // Order matters here, because CastFieldValue reads sibling n as siblings[n - 1].
            siblings = new List<NestedPrefabChild>(parent.ChildInstances);
        }

        if (m_resettables == null)
        {
            // Covers calls that arrive before Awake has filled the array.
            m_resettables = GetComponentsInChildren(typeof(IResettableController), true);
        }

        // Call Pre resets first. This is useful if this NestedPrefab has override parameters
        // that are supposed to be misappropriated by children Resettable controllers without
        // caring for the order in which they happen to initialize.
        if (Application.isPlaying)
        {
            // Pre-resets run only in play mode; in edit mode the overrides are simply written into
            // fields.
            for (int mod = 0; mod < m_resettables.Length; ++mod)
            {
                ((IResettableController)m_resettables[mod]).PreResetController();
            }
        }

        for (int i = 0; i < modifications.Length; ++i)
        {
            PrefabModification item = modifications[i];
            
            if (item.target == null)
            {
                continue;
            }

            // The target belongs to the prefab, so its index comes from the prefab's arrays and
            // picks the same slot here. Example: the prefab has 3 components and the target is its
            // second game object, giving index 4, which returns this instance's
            // m_gameobjectRefs[1].
            int index = FindPrefabIndex(item.target);
            object targetInstance = FindLocalComponent(index);
            // Targets not listed in the prefab's arrays give -1, which yields null here and skips
            // the override.
            if (targetInstance == null)
            {
                continue;
            }

            // Note, this doesn't dynamically find material references nor does it support field
            // traversal in sub-objects (e.g. references to local gameobjects or components).
            if (item.target is Collider)
            {
                continue;
            }
            
            // Only MonoBehaviour fields are written; overrides on other component types or on game
            // objects are passed over.
            if (item.target is MonoBehaviour)
            {

                // Can determine exact instance or target we're after here by creating a list out of
                // the path for traversal.
                InstanceInfo info = GetFieldInfo(item.target.GetType(), item.propertyPath, targetInstance);
                
                // Paths look like "speed", "settings.speed", "items.Array.size" or
                // "items.Array.data[2]". A null info means the path could not be resolved or runs
                // through a List; a null instance means an array element on the way was out of
                // range.
                if (info != null && info.instance != null)
                {
						// A single segment that no class between the target type and MonoBehaviour
						// declares comes back with a null field.
						if(info.fieldInfo == null) {
							continue;
						}

                    Type fieldType = info.fieldInfo.FieldType;

                    // List fields are never written.
                    if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)) 
                    {
                        continue;
                    } 
                    else if (fieldType.IsArray)
                    {
                        Type arrayType = fieldType.GetElementType();
                        // A ".size" path replaces the array with a new one of that length that
                        // keeps the existing elements it has room for; later data[n] entries fill it.
                        if (item.propertyPath.EndsWith(".size"))
                        {
                            // Example: "items.Array.size" with value "5" on a 3-element array
                            // gives a 5-element array that keeps the first 3 entries and leaves
                            // the last 2 at their default.
                            int length = Int32.Parse(item.value);

                            Array sourceArray = Array.CreateInstance(arrayType, length);
                            Array oldArray = (info.fieldInfo.GetValue(info.instance) as Array);
                            if (oldArray != null)
                            {
                                Array.Copy(oldArray, sourceArray, Math.Min(oldArray.Length, length));
                            }
                            info.fieldInfo.SetValue(info.instance, sourceArray);
                        } 
                        else
                        {
                            Array sourceArray = (info.fieldInfo.GetValue(info.instance) as Array);
                            // Indexes past the current length are dropped, so a size entry has to
                            // be applied before the data entries it makes room for.
                            if (sourceArray != null && info.arrayIndex < sourceArray.Length)
                            {
                                object castedValue = CastFieldValue(arrayType, item, siblings);

                                sourceArray.SetValue(castedValue, info.arrayIndex);
                            }
                        }
                    }
                    else
                    {
                        // For a nested path such as "settings.speed", info.instance is the value
                        // held in settings and the field written is speed.
                        object castedValue = CastFieldValue(fieldType, item, siblings);

                        info.fieldInfo.SetValue(info.instance, castedValue);
                    }
                }
            }
        }

        // Call Original resets after all parameters are set. This is usefule for resettable controllers
        // that don't know control anything with overrides, but need to reset internal parameters after
        // receiving changed.
        if (Application.isPlaying && m_resettables != null)
        {
            // Runs only after every override has been written, so controllers reset against the
            // final values.
            for (int mod = 0; mod < m_resettables.Length; ++mod)
            {
                ((IResettableController)m_resettables[mod]).ResetController();
            }
        }
    }

    /// <summary>
    /// Needs BindPrefab to have been called first.
    /// </summary>
    public int FindPrefabIndex(Object target)
    {
        return m_prefab.FindLocalIndex(target);
    }

    /// <summary>
    /// Searches components first, then game objects offset by the component count, and returns -1
    /// if neither holds the target. Example: with 4 components, a target at m_gameobjectRefs[2]
    /// gives 6. Matching uses UnityEngine.Object equality.
    /// </summary>
    public int FindLocalIndex(Object target)
    {
        int index = Array.FindIndex<Object>(m_componentRefs, delegate(Object x) { return x == target; });
        if (index >= 0)
        {
            return index;
        }

        index = Array.FindIndex<Object>(m_gameobjectRefs, delegate(Object x) { return x == target; });
        if (index < 0)
        {
            return -1;
        }
        return index + m_componentRefs.Length;
    }

    public Object FindPrefabComponent(int index)
    {
        return m_prefab.FindLocalComponent(index);
    }

    /// <summary>
    /// Maps an object of the prefab to this instance's counterpart; CastFieldValue calls it on a
    /// sibling to resolve references into that sibling.
    /// </summary>
    public Object FindLocalComponent(Object target)
    {
        int index = m_prefab.FindLocalIndex(target);
        return FindLocalComponent(index);
    }

    /// <summary>
    /// Reverse of FindLocalIndex. Example: index 6 with 4 components returns m_gameobjectRefs[2];
    /// negative indexes or ones past both arrays return null.
    /// </summary>
    public Object FindLocalComponent(int index)
    {
        if (index < 0)
        {
            return null;
        }

        if (index < m_componentRefs.Length)
        {
            return m_componentRefs[index];
        }
        
        index -= m_componentRefs.Length;
        if (index < m_gameobjectRefs.Length)
        {
            return m_gameobjectRefs[index];
        }

        return null;
    }

    /// <summary>
    /// Result of resolving a path: the object that owns the final field, the field itself, and the
    /// element index when the path ends in an array element (0 otherwise).
    /// </summary>
    private class InstanceInfo
    {
        public object instance;
        public FieldInfo fieldInfo;
        public int arrayIndex;
    }

    /// <summary>
    /// Splitting on '.' turns "Array.data[2]" into two segments, which the overload below
    /// recognises as an array element.
    /// </summary>
    private InstanceInfo GetFieldInfo(Type type, string propertyPath, object targetInstance)
    {
        string[] s = propertyPath.Split(new char[] {'.'});
        return GetFieldInfo(type, new List<string>(s), targetInstance);
    }

    /// <summary>
    /// Resolves one segment per call and removes segments from the list as it descends, so the list
    /// is changed in place.
    /// </summary>
    private InstanceInfo GetFieldInfo(Type type, List<string> propertyPath, object targetInstance)
    {
        if (type == null)
        {
            return null;
        }

        FieldInfo fieldInfo = type.GetField(propertyPath[0], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        // GetField on a derived type does not return private fields declared in base classes, so
        // the search moves up the base types while still below MonoBehaviour.
        if (fieldInfo == null && type.IsSubclassOf(typeof(MonoBehaviour)))
        {
            return GetFieldInfo(type.BaseType, propertyPath, targetInstance);
        }
        else if (propertyPath.Count == 1 || (propertyPath.Count == 3 && fieldInfo != null && fieldInfo.FieldType.IsArray))
        {
            // Stops at the last segment, or at a three-segment array path (field.Array.data[n] or
            // field.Array.size); for size the index stays 0.
            int index = 0;
            if (propertyPath.Count == 3 && propertyPath[1] == "Array" && propertyPath[2].StartsWith("data"))
            {
                // Example: "data[7]" becomes "7".
                string indexStr = propertyPath[2].Replace("data[", string.Empty).Replace("]", string.Empty);
                index = Int32.Parse(indexStr);
            }
            return new InstanceInfo() { instance = targetInstance, fieldInfo = fieldInfo, arrayIndex = index };
        }
        else if (fieldInfo != null && targetInstance != null)
        {
            object instance = null;
            if (fieldInfo.FieldType.IsArray)
            {
                Array sourceArray = (fieldInfo.GetValue(targetInstance) as Array);
                Type arrayType = fieldInfo.FieldType.GetElementType();

                if (propertyPath[1] == "Array" && propertyPath[2].StartsWith("data") && sourceArray != null)
                {
                    string indexStr = propertyPath[2].Replace("data[", string.Empty).Replace("]", string.Empty);
                    int index = Int32.Parse(indexStr);
                    if (index < sourceArray.Length)
                    {
                        instance = sourceArray.GetValue(index);

                        // An empty slot gets a new object from the parameterless constructor, so
                        // deeper fields have an object to be written to.
                        if (instance == null)
                        {
                            ConstructorInfo c = arrayType.GetConstructor(Type.EmptyTypes);
                            instance = c.Invoke(null);
                            sourceArray.SetValue(instance, index);
                        }
                    }
                }

                // Removes the field, "Array" and "data[n]" segments and carries on in the element
                // type; an out-of-range index leaves instance null, so the final InstanceInfo has
                // no instance and the caller skips it.
                propertyPath.RemoveRange(0, 3);
                return GetFieldInfo(arrayType, propertyPath, instance);
            }
            else if (fieldInfo.FieldType.IsGenericType && fieldInfo.FieldType.GetGenericTypeDefinition() == typeof(List<>)) 
            {
                // List contents are not traversed; null makes the caller skip the override.
                return null;
            }

            // Continues into the field's current value with the rest of the path.
            instance = fieldInfo.GetValue(targetInstance);
            propertyPath.RemoveAt(0);
            return GetFieldInfo(fieldInfo.FieldType, propertyPath, instance);
        }

        // Reached when a field is missing on a type that is not below MonoBehaviour, or when there
        // is no instance to read from.
        return null;
    }

    /// <summary>
    /// Converts the stored text to fieldType; types that none of the branches handle give null.
    /// </summary>
    private object CastFieldValue(Type fieldType, PrefabModification item, List<NestedPrefabChild> siblings)
    {
        if (fieldType == typeof(bool))
        {
            // Booleans are stored as "1" for true; any other text reads as false.
            return (item.value == "1");
        }
        else if (fieldType == typeof(float))
        {
            // Invariant culture, so "0.5" parses the same way under any locale.
            return Convert.ToSingle(item.value, System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (fieldType == typeof(int))
        {
            return Convert.ToInt32(item.value);
        }
        else if (fieldType == typeof(string))
        {
            return item.value;
        }
        else if (fieldType.IsEnum)
        {
            // Enum.Parse accepts either a member name or its numeric value written as text.
            return Enum.Parse(fieldType, item.value);
        }
        else if (fieldType.IsSubclassOf(typeof(Object)))
        {
            // The value says where the reference lives: empty means objectReference is used as it
            // is, "-1" means it is a prefab object mapped into this instance, and n of 1 or more
            // means it is mapped into sibling n.
            Object castedValue = null;
            if (string.IsNullOrEmpty(item.value))
            {
                castedValue = item.objectReference;
            }
            else if (item.value == "-1")
            {
                
                castedValue = FindLocalComponent(item.objectReference);
            }
            else
            {
                int index = Convert.ToInt32(item.value);
                // Example: value "2" maps into siblings[1]; 0, other negatives, values past the
                // list, or a null list leave the result null.
                if (index > 0 && siblings != null && index <= siblings.Count)
                {
                    NestedPrefabChild child = siblings[index - 1];
                    if (child != null)
                    {
                        castedValue = child.FindLocalComponent(item.objectReference);
                    }
                }
            }

            return (castedValue != null) ? castedValue : null;
        }

        return null;
    }
}

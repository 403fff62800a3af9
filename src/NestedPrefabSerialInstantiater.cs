/*
 * Spreads queued nested prefab instantiations over frames. Each Update dequeues and instantiates
 * entries until about a thirtieth of a second of real time has gone by. Entries queued with a
 * controller fill that controller's ChildInstances slot and bind the prefab, and once the last
 * index is filled the stored overrides are applied to all of that controller's children. Entries
 * queued with only a transform are just instantiated under it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NestedPrefabSerialInstantiater : MonoSingleton<NestedPrefabSerialInstantiater>
{
    private struct InstData
    {
        public NestedPrefabData m_data;
        public NestedPrefabController m_controller;
        public Transform m_transform;
        public int m_childIndex;
    }

    public bool IsBusy {
        // Reads the queue through Instance, like the other members.
        get {  return NestedPrefabSerialInstantiater.Instance.m_queue.Count > 0; }
    }
    
    public void AddToQueue(NestedPrefabData npd, NestedPrefabController controller, int childIndex) {
        InstData instdata;
        instdata = new InstData();
        instdata.m_data = npd;
        instdata.m_controller = controller;
        instdata.m_transform = controller.transform;
        instdata.m_childIndex = childIndex;
        NestedPrefabSerialInstantiater.Instance.m_queue.Enqueue(instdata);
    }
    
    public void AddToQueue(NestedPrefabData npd, Transform t) {
        InstData instdata;
        instdata = new InstData();
        instdata.m_data = npd;
        instdata.m_controller = null;
        instdata.m_transform = t;
        // -1 marks an entry that has no controller slot to fill.
        instdata.m_childIndex = -1;
        NestedPrefabSerialInstantiater.Instance.m_queue.Enqueue(instdata);
    }

    public void Update() {
        float starttime = Time.realtimeSinceStartup;
        // Elapsed time is near zero on the first check, so at least one entry is handled per frame
        // while the queue is not empty.
        while((Time.realtimeSinceStartup - starttime) < c_maxTimeForInstantiations && 
              NestedPrefabSerialInstantiater.Instance.m_queue.Count > 0) {
            
            InstData data = NestedPrefabSerialInstantiater.Instance.m_queue.Dequeue();
            
            // false means these instances never go through the EntityManager.
            GameObject child = data.m_data.Instantiate(data.m_transform, false);
			if (child != null && data.m_childIndex != -1) {
                NestedPrefabChild nestedscript = child.GetComponent<NestedPrefabChild>();
                if (nestedscript != null) {
                    nestedscript.BindPrefab(data.m_data.PrefabComponent);
                    nestedscript.AsyncModifications = data.m_data.m_modifications;
                }
                data.m_controller.ChildInstances[data.m_childIndex] = nestedscript;
                // Completion is detected by the last index arriving; since a controller queues its
                // entries in index order and the queue is first-in first-out, that entry comes
                // last. Example: with 3 children, overrides run when index 2 is processed.
                if(data.m_childIndex == (data.m_controller.ChildInstances.Length-1) && data.m_controller.UseModifications) {
                    for (int i = 0; i < data.m_controller.ChildInstances.Length; ++i) {
                        nestedscript = data.m_controller.ChildInstances[i];
                        if(nestedscript != null) {
                            nestedscript.RestoreModification(nestedscript.AsyncModifications);
                        }
                    }
                }
            }
		}
    }

    /// <summary>
    /// About 33 milliseconds of instantiation per frame.
    /// </summary>
    private const float c_maxTimeForInstantiations = 1f/30f;
    private Queue<InstData> m_queue = new Queue<InstData>();
}               // NestedPrefabSerialInstantiater

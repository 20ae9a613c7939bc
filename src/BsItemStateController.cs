/*
 * Shows or hides this object by a requested flag filtered through chapter limits, stores that flag
 * in serializable settings, and passes it unfiltered to related objects.
 */
using UnityEngine;
using System;

public class BsItemStateController : MonoBehaviour {

    [Serializable]
    public class SerializableItemSettings {
        public bool isActive;
    }

    [SerializeField]
    public SerializableItemSettings serializableItemSettings;
    public GameObject[] relatedItems;
    public bool saveInPlayerStats;

    /// <summary>
    /// BsChapters.Count means no chapter limit for either field.
    /// </summary>
    public BsChapters onlyInChapter = BsChapters.Count;
    public BsChapters notInChapter = BsChapters.Count;

    // Use this for initialization
    void Start() {
    
    }
    
    // Update is called once per frame
    void Update() {
    
    }

    public virtual void SetActive(bool active, bool forceSet) {
        // Without player stats, current is Count, so an object limited to one chapter stays
        // hidden.
        BsChapters current = SyberioExplicitSingletonComponent<BSPlayerStats>.InstanceExists == true ? 
                                SyberioExplicitSingletonComponent<BSPlayerStats>.Instance.CurrentChapter : 
                                BsChapters.Count;

        gameObject.SetActiveRecursively(
                active == true && (onlyInChapter == current || onlyInChapter == BsChapters.Count) && (notInChapter != current || notInChapter == BsChapters.Count)
                );

        // Records the requested flag even when the chapter limits kept the object hidden.
        this.serializableItemSettings.isActive = active;

        for (var i = 0; i < this.relatedItems.Length; i++) {
            // Related items follow the requested flag and ignore the chapter limits.
            this.relatedItems[i].SetActiveRecursively(active);
        }        
    }
}

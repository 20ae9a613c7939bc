/*
 * Applies per-group burn settings to the BurnAwayController on each listed object at Start, adding
 * the controller where it is missing. SetBurnFinished later forwards to those controllers.
 */
using UnityEngine;

/// <summary>
/// Settings shared by every object in one group and copied onto each object's controller.
/// </summary>
[System.Serializable]
public class BurnAwayGroup {
	public GameObject[] burnObjects;
	public Material burnActiveMaterial; // Replaces the first 'non-burn' material found in the BurnAwayController's material array.
	public Material burnFinishedMaterial; // Replaces the first 'burn' material found in the BurnAwayController's material array.
	public float burnSpeed = 0.02f;
	public float maxBurn = 1.0f;
	public float lookupOffset = -0.5f;
    public float emberFadeStart = 0.99f;
    public float emberFadeEnd = 1.0f;
	public bool twoX = true;
}

public class BurnAwayGroupController : MonoBehaviour {
	public BurnAwayGroup[] burnAwayGroups;
	
	/// <summary>
	/// Every group's settings are copied to each object's controller, and OnFire is reset to false.
	/// Groups whose burnObjects is null are skipped.
	/// </summary>
	void Start() {
		for (int i=0; i<burnAwayGroups.Length; i++) {
			if (burnAwayGroups[i].burnObjects != null) {
				for (int j=0; j<burnAwayGroups[i].burnObjects.Length; j++) {
					BurnAwayController burnAway = burnAwayGroups[i].burnObjects[j].GetComponent(typeof(BurnAwayController)) as BurnAwayController;
					if (burnAway == null) {
						burnAway = burnAwayGroups[i].burnObjects[j].AddComponent(typeof(BurnAwayController)) as BurnAwayController;
                    }

					burnAway.burnSpeed = burnAwayGroups[i].burnSpeed;
					burnAway.twoX = burnAwayGroups[i].twoX;
					burnAway.maxBurn = burnAwayGroups[i].maxBurn;
					burnAway.lookupOffset = burnAwayGroups[i].lookupOffset;
                    burnAway.emberFadeStart = burnAwayGroups[i].emberFadeStart;
                    burnAway.emberFadeEnd = burnAwayGroups[i].emberFadeEnd;
					burnAway.burnActiveMaterial = burnAwayGroups[i].burnActiveMaterial;
					burnAway.burnFinishedMaterial = burnAwayGroups[i].burnFinishedMaterial;
					burnAway.OnFire  = false;
				}
			}
		}
	}
		
	/// <summary>
	/// Objects that have no BurnAwayController are skipped.
	/// </summary>
	public void SetBurnFinished() {
		for (int i=0; i<burnAwayGroups.Length; i++) {
			if (burnAwayGroups[i].burnObjects != null) {
				for (int j=0; j<burnAwayGroups[i].burnObjects.Length; j++) {
					BurnAwayController burnAway = burnAwayGroups[i].burnObjects[j].GetComponent(typeof(BurnAwayController)) as BurnAwayController;
					if (burnAway != null) {
						burnAway.SetBurnFinished();
					}
				}
			}
		}
	}
}

/*
 * Runs the combat move that respawns both companions around the player, but only when both are
 * dead, and enables companion AIs when the move ends. Candidate spots lie on a ring of radius
 * SpawnDistance around the player, in six 60-degree steps. A spot is accepted only when collision
 * clamping leaves it unchanged.
 */
using UnityEngine;

public class CMASheriffSummonAllies : CombatMoveAction
{
    public float SpawnDistance;
    public CMASheriffSummonAllies(float SpawnDistance)
    {
        this.SpawnDistance = SpawnDistance;
    }

    public override float Start(ActorController ctrl)
    {
        SheriffAI Sheriff = (SheriffAI)((EnemyController)ctrl).CurrentAI;
        ActorController player = PlayerController.Instance;
        BsCombatController combatController = SyberioExplicitSingletonComponent<BsSceneController>.Instance
        .CurrentController as BsCombatController; //Get current combat controller

        // Returns 0 without calling base.Start when the difficulty settings or either prefab is
        // missing.
        if(Sheriff.currentDifficultySettings == null || (null == Sheriff.currentDifficultySettings.Corrupted1Prefab) 
        || (null == Sheriff.currentDifficultySettings.Corrupted2Prefab))
        {
            return 0f;
        }
        EnemyController CorruptedPrefab = Sheriff.currentDifficultySettings.Corrupted1Prefab;
        EnemyController CorruptedPrefab2 = Sheriff.currentDifficultySettings.Corrupted2Prefab;

        // With one companion still alive, nothing spawns and only base.Start runs.
        if (Sheriff.Corrupted1Death && Sheriff.Corrupted2Death && combatController != null)
        {
            int spawnIndex = 0;
            int iterations = 0;
            Vector3 actorPos = player.transform.position;

            // Angles start at -30 degrees, giving -30, 30, 90, 150, 210 and 270. The offset is
            // (sin, 0, cos), so 0 degrees is the player's local forward.
            float angle = (2f * Mathf.PI) / 6f;
            float curPos = angle / -2f;
            // Stops after two spawns or six candidates, whichever comes first.
            while (spawnIndex < 2 && iterations < 6)
            {
                iterations++;
                Vector3 spawnOffset = new Vector3(Mathf.Sin(curPos), 0f, Mathf.Cos(curPos)) * SpawnDistance;
                curPos += angle;
                Vector3 spawnPos = player.transform.TransformPoint(spawnOffset);

                // With no CombatCollision instance, every candidate is accepted.
                Vector3 finalPos = SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists
                ? SyberioExplicitSingletonComponent<CombatCollision>.Instance.ClampActorMoveVector(player, actorPos, spawnPos, true,false, true)
                : spawnPos;

                // Unity's Vector3 equality is approximate, so a clamp that shifts the point past
                // that tolerance rejects the spot.
                if (spawnPos == finalPos)
                {
                    if(spawnIndex == 0)
                    {
                        // The first accepted spot fills slot 1 from the first prefab, and the next
                        // fills slot 2. A spawn without a CorruptedAI has its reference cleared
                        // and spawnIndex is not advanced, so the next candidate retries the same
                        // slot.
                        Sheriff.Corrupted1 = combatController.SpawnEnemy(CorruptedPrefab.Name, spawnPos, true, true);
                        if (Sheriff.Corrupted1 != null)
                        {
                            Sheriff.Corrupted1AI = Sheriff.Corrupted1.CurrentAI as CorruptedAI;
                            if (Sheriff.Corrupted1AI != null)
                            {
                                // Death flags are cleared only once the AI is confirmed.
                                Sheriff.Corrupted1WasDead = false;
                                Sheriff.Corrupted1Death = false;
                                spawnIndex++;
                            }
                            else
                            {
                                Sheriff.Corrupted1 = null;
                            }
                        }
                    }
                    else
                    {
                        Sheriff.Corrupted2 = combatController.SpawnEnemy(CorruptedPrefab2.Name, spawnPos, true, true);
                        if (Sheriff.Corrupted2 != null)
                        {
                            Sheriff.Corrupted2AI = Sheriff.Corrupted2.CurrentAI as CorruptedAI;
                            if (Sheriff.Corrupted2AI != null)
                            {
                                Sheriff.Corrupted2WasDead = false;
                                Sheriff.Corrupted2Death = false;
                                spawnIndex++;
                            }
                            else
                            {
                                Sheriff.Corrupted2 = null;
                            }
                        }
                    }
                }
            }
            if (spawnIndex < 2)
            {
                // Logs how many of the two companions could not be placed.
                Debug.LogWarning("Failed to find enough open spots for new corrupted. Skipping " + (2 - spawnIndex));
            }
        }
        return base.Start(ctrl);
    }

    public override void OnMoveEnded(ActorController ctrl, bool naturalEnd)
    {
        base.OnMoveEnded(ctrl, naturalEnd);
        SheriffAI Sheriff = (SheriffAI)((EnemyController)ctrl).CurrentAI;
        // Enables any companion whose AI reference is set, whether or not this move spawned it.
        if (Sheriff.Corrupted1AI != null)
        {
            Sheriff.Corrupted1AI.enabled = true;
        }
        if (Sheriff.Corrupted2AI != null)
        {
            Sheriff.Corrupted2AI.enabled = true;
        }
    }
}

using UnityEngine;

//turns on/off area acts as "Controller"
public class BsBossCombatController : BsCombatController
{
    //end encounter when the sheriff is at max health percentage
    public float SheriffEndHPPercentage = 0f;
    //turn on sheriff reinforcements at this percentage
    public float SheriffStartHPPercentage = 1f;

    public bool SheriffSummonsReinforcements = true;

    //not boss since we quicktime him and give him over to players
    public BsBossCombatController LinkedModifierController; // linked so when you take his gun away, he still has an equal amounts of bacon, but takes time to find it again
    protected BsActorModifierManager.ActorModifier LinkedModifier;

    protected bool BossDead = false;
    protected SheriffController Sheriff = null;


    protected override bool isFightOver()
    {
        bool fightEnded = false;
        // With the default end percentage of 0 this matches only at zero health or below; at 0.5
        // and a max of 200, the fight ends at 100.
        if(Sheriff != null && Sheriff.CurHealth <= Sheriff.MaxHealth * SheriffEndHPPercentage)
		{
		    fightEnded = true;
		}

        return BossDead || fightEnded || base.isFightOver();
    }

    protected override void SpawnInitialEnemies()
    {
        base.SpawnInitialEnemies();

        BossDead = false;


        //Find the sheriff from the enemies that were spawned at initial spawning time
        foreach(BsSceneStateController.StateControllerActor enemy in enemies)
        {
            if (enemy.ActorController is SheriffController)
            {
                // Only the first sheriff found becomes the boss.
                boss = enemy;
                Sheriff = (SheriffController)enemy.ActorController;
                break;
            }
        }

        if (Sheriff != null)
        {
            SheriffAI ai = Sheriff.GetComponent<SheriffAI>();
            if (ai != null)
            {
                ai.summonsAllies = SheriffSummonsReinforcements;
            }

            // The sheriff gets the modifier a linked controller handed over, then passes his own
            // on, so his state carries across linked fights.
            if (LinkedModifier != null)
                Sheriff.SetActorModifier(LinkedModifier);
            if (LinkedModifierController != null)
                LinkedModifierController.LinkedModifier = Sheriff.ActiveActorModifier;
            // Start health is a fraction of max; at the default 1 he starts full.
            Sheriff.CurHealth = Sheriff.MaxHealth*SheriffStartHPPercentage; // priority is currently set above
        }
        else
        {
            Debug.LogError("Couldn't find sheriff in enemies array after spawning. Does he exist?");
        }
    }

    public override void OnEnemyDied(EnemyController enemy)
    {
        if (enemy == Sheriff)
        {
            BossDead = true;
        }

        base.OnEnemyDied(enemy);
    }
    public override bool IsActorBoss(ActorController ctrl)
    {
        return bossFight && (ctrl == Sheriff);
    }

    protected override void HandleMusicSwitch(MusicState state)
    {
        if(state == MusicState.Start)
        {
            backgroundMusic = "combatmusic";
            if(bossFight)
            {
                backgroundMusic = "finalbosscombatmusic";
            }
            // Start becomes Play once the track is chosen, so the base class plays the chosen
            // music.
            state = MusicState.Play;
        }

        base.HandleMusicSwitch(state);
    }
}

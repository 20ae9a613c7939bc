/*
 * Plays a purchase effect in which emitted coin or stone particles fly toward a target. FireEffect
 * sizes the burst from an IAP item's first currency amount and, when a pause menu exists, runs
 * AnimateFX. AnimateFX locks UI input and emits, then after 0.5 s of real time sizes the particle
 * buffer so Update starts steering. After another 0.8 s it stops and clears the effect and unlocks
 * input. FireGold and FireStones emit straight toward a given point with no burst or input lock.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BsGoldPurchaseFX : MonoBehaviour 
{
    /// <summary>
    /// Squared distance to the target below which particles stop being pulled and instead turn
    /// toward it.
    /// </summary>
    public float attractorSqrDistance = 1.5f;
    public float particleMaxSpeed = 10.0f;
    /// <summary>
    /// Pull speed is squared distance times this, capped at particleMaxSpeed; a particle 4 units
    /// away gets 16 * 0.2 = 3.2.
    /// </summary>
    public float attractor = 0.2f;
    
    public ParticleSystem goldParticles;
    public ParticleSystem stoneParticles;
    public ParticleSystem coinParticles;
    public ParticleSystem stonePieces;
    
    public Vector3 target;
    
    /// <summary>
    /// Sized once from particleCount after the 0.5 s delay; Update reads and writes that many
    /// particles.
    /// </summary>
    private ParticleSystem.Particle[] particles;
    private bool playParticleAnimation;
    private int emitSize;
    private ParticleSystem burstParticles;
    private ParticleSystem pieces;
    
    /// <summary>
    /// True while AnimateFX holds the UI input lock, so the lock is released only once.
    /// </summary>
    private bool animating = false;
    
    private void Awake()
    {
        if(null != goldParticles)
            goldParticles.gameObject.SetActiveRecursively(false);
        if(null != stoneParticles)
            stoneParticles.gameObject.SetActiveRecursively(false);
        
        if(null != coinParticles)
            coinParticles.gameObject.active = false;
        if(null != stonePieces)
            stonePieces.gameObject.active = false;
    }
    
    void Update () 
    {
        if(null != pieces && pieces.isPlaying && pieces.particleCount > 0 && playParticleAnimation)
        {
            pieces.GetParticles(particles);
            for (int i=0; i < particles.Length; i++) 
            {
                Vector3 pPos = particles[i].position;
                
                // modify velocity straight away
                Vector3 d = target - pPos;
                Vector3 vel = particles[i].velocity;
                float speed = Mathf.Min(particleMaxSpeed, d.sqrMagnitude * attractor);

                
                // Far particles accelerate toward the target, scaled by real frame time. Near ones
                // keep their speed but turn to about halfway between their heading and the target
                // direction.
                if (d.sqrMagnitude > attractorSqrDistance)
                    particles[i].velocity += d.normalized * speed * SyberioGame.RealtimeDelta;
                else
                    particles[i].velocity = vel.magnitude * (d.normalized + vel.normalized).normalized;
            }
              
        

            // In v3.5.0 the following is needed
            pieces.SetParticles(particles, particles.Length);
        }        
    }
    
    public void FireGold(int emitNum, Vector3 targetPos)
    {
        pieces = coinParticles;
        FireParticles(emitNum, targetPos);
    }
    
    public void FireStones(int emitNum, Vector3 targetPos)
    {
        pieces = stonePieces;
        FireParticles(emitNum, targetPos);
    }
    
    public void FireParticles(int emitNum, Vector3 targetPos)
    {
        target = targetPos;
        
        pieces.Emit(emitNum);
        
        playParticleAnimation = false;
        
        StartCoroutine(DelayGravitateParticles());
    }
    
    /// <summary>
    /// Gives emitted particles 0.5 s of real time to spread before steering begins.
    /// </summary>
    private IEnumerator DelayGravitateParticles()
    {
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
        
        particles = new ParticleSystem.Particle[pieces.particleCount];                    
        playParticleAnimation = true;
    }
    
    public void FireEffect(BsUIInventoryItem item)
    {
        StoreItemInfoIAP iapItem = item.ItemInfo as StoreItemInfoIAP;
        if(iapItem.GameCurrencyTypes != null && iapItem.GameCurrencyTypes.Length > 0
            && iapItem.GameCurrencyValues != null && iapItem.GameCurrencyValues.Length > 0)
        {
            // Only the first currency type and amount decide the effect.
            BsIAP type = iapItem.GameCurrencyTypes[0];
            int currencyAmt = iapItem.GameCurrencyValues[0];
            
            if(type == BsIAP.Gold)
            {
                // Gold thresholds pick the piece count; 120000 gold is at least 100000 but below
                // 250000, so 40 pieces.
                if(currencyAmt >= 500000)
                    emitSize = 100;
                else if(currencyAmt >= 250000)
                    emitSize = 60;
                else if(currencyAmt >= 100000)
                    emitSize = 40;
                else if(currencyAmt >= 45000)
                    emitSize = 30;
                else if(currencyAmt >= 18000)
                    emitSize = 20;    
                else
                    emitSize = 10;
                
                if(null != goldParticles)
                    burstParticles = goldParticles;
                    
                if(null != coinParticles)
                    pieces  = coinParticles;
            }
            else
            {
                // Any non-gold currency uses the stone effect with smaller thresholds; 30 gives 50
                // pieces.
                if(currencyAmt >= 50)
                    emitSize = 100;
                else if(currencyAmt >= 25)
                    emitSize = 50;
                else if(currencyAmt >= 12)
                    emitSize = 12;    
                else if(currencyAmt >= 5)
                    emitSize = 5;    
                else
                    emitSize = 1;
                    
                 if(null != stoneParticles)
                    burstParticles = stoneParticles;
                    
                if(null != stonePieces)
                    pieces  = stonePieces;
            }
            
            // Runs only when both systems are chosen and a pause menu exists, because AnimateFX
            // aims at the pause menu's gold text.
            if(null != burstParticles 
                && null != pieces && BsPauseMenu.InstanceExists)
            {
                StartCoroutine(AnimateFX());
            }
        }
    }
    
    private void OnDisable()
    {
        // Releases the lock taken in AnimateFX if the object is disabled mid-animation, so input
        // does not stay locked when the coroutine never reaches its end.
        if(animating)
        {
            if(null != UIManager.instance)
                UIManager.instance.UnlockInput();
            animating = false;
        }
    }
    
    private IEnumerator AnimateFX()
    {
        playParticleAnimation = false;
        
        animating = true;
        
        if(null != UIManager.instance)
            UIManager.instance.LockInput();
        
        // The target is the gold text position moved one unit along negative z.
        target = BsPauseMenu.Instance.buyGoldHUD.goldText.transform.position - Vector3.forward;
        
        if(null != burstParticles)
            burstParticles.gameObject.SetActiveRecursively(true);
        
        pieces.gameObject.active = true;
        pieces.Emit(emitSize);
        
        // Every child system, inactive ones included, emits during the first 0.5 s and has
        // emission switched off once steering begins.
        ParticleSystem[] childParticles = GetComponentsInChildren<ParticleSystem>(true);
        foreach(ParticleSystem ps in childParticles)
        {
            ps.enableEmission = true;
        }
        
        if(null != burstParticles)
            burstParticles.Play(true);
        
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.5f));
        
        particles = new ParticleSystem.Particle[pieces.particleCount];
            
        playParticleAnimation = true;
        
        foreach(ParticleSystem ps in childParticles)
        {
            ps.enableEmission = false;
        }
        
        yield return StartCoroutine(SyberioUtils.WaitForRealtimeSeconds(0.8f));
        
        if(null != burstParticles)
        {
            burstParticles.Stop(true);
            burstParticles.gameObject.SetActiveRecursively(false);
        }
        
        pieces.Stop();
        pieces.Clear();
        pieces.gameObject.active = false;
        
        // The flag is checked because OnDisable may already have unlocked input.
        if(animating)
        {
            if(null != UIManager.instance)
                UIManager.instance.UnlockInput();
                
            animating = false;
        }
    }
}

/*
 * Frames combat by choosing a focus enemy (the host's target, else the last valid one, else the
 * living enemy nearest the player) and averaging the focal points of living enemies and the player
 * by weight. Move and dive lookahead points are added to that average, and the field of view comes
 * from the widest angle needed to keep actors in front. Camera and look positions are smoothed
 * independently of frame rate and handed to the camera controller. A yaw angle is eased toward a
 * desired angle, which is re-chosen at most once per rotateTimeout. EnterState seeds that yaw, the
 * timer and the rotation speed.
 */
using System;
using UnityEngine;
    [Serializable]
    public class AutoFrameCamera : CombatCameraFollowTarget
    {
        /// <summary>
        /// These distances are flat camera-to-actor distances. Falloff divides by their difference,
        /// so the two must not be equal.
        /// </summary>
        public float enemyDistanceStartFalloff = 3f;
        public float enemyDistanceEndFalloff = 6f;
        /// <summary>
        /// Bonuses added to an actor's base weight of 1 before falloff scales it.
        /// </summary>
        public float enemyAttackWeight = 50f;
        public float playerPosWeight = 80f;
        public float playerActionWeight = 50f;
        public float playerMoveWeight = 40f;
        public float playerDodgeWeight = 50f;
        public float playerAttackWeight = 20f;
        public float playerTargetWeight = 20f;
        /// <summary>
        /// Speed cap, in degrees per second, for the SmoothDampAngle call that eases
        /// currentViewAngle.
        /// </summary>
        public float defaultMaxRotationSpeed = 140f;
        /// <summary>
        /// Bounds for the height of the look position. They are applied after the follow offset is
        /// built, so they affect only where the camera looks.
        /// </summary>
        public float maxLookHeight = 1.2f;
        public float minLookHeight = 0.8f;
        /// <summary>
        /// Seconds after the player's last attack before the obstacle-avoiding swing may run.
        /// </summary>
        public float noRotateBlockingActionTimeout = 0.5f;
        /// <summary>
        /// Minimum seconds between re-evaluations of the view angle, measured from lastRotate.
        /// </summary>
        public float rotateTimeout = 2f;
        /// <summary>
        /// Looked up once in Start and dereferenced on every update, so Start must run first.
        /// </summary>
        private BsSceneController sceneController;
        /// <summary>
        /// Keeps the last focus enemy, so losing the host's target does not make the camera jump to
        /// whichever enemy is nearest.
        /// </summary>
        private TargetableObject previousTarget;
        private Vector3 toCam;
        /// <summary>
        /// Yaw in degrees about world up: desired is the goal, current is the eased value, and
        /// currentRotSpeed is the velocity SmoothDampAngle carries between calls.
        /// </summary>
        private float desiredViewAngle;
        private float currentViewAngle;
        private float currentRotSpeed;
        private float lastRotate;

        public AutoFrameCamera()
        {
        }

        public override void Start(CameraController camera, PlayerController host)
        {
            base.Start(camera, host);
            // FindObjectOfType searches the whole scene, so the result is cached here rather than
            // fetched per update.
            this.sceneController = (BsSceneController) UnityEngine.Object.FindObjectOfType(typeof (BsSceneController));
        }

        public override void UpdateAfterPlayerUpdate()
        {
            if (this.host == null)
                return;
            // Player-side checks read the global player instance, while focal-point and offset
            // math use host.
            PlayerController instance = PlayerController.Instance;
            Vector3 focalPoint = this.camera.GetFocalPoint(this.host.gameObject, this.focalPointHeightPercent);
            GameObject gameObject = (GameObject) null;
            // Null when the scene's current controller is not a combat controller; every
            // enemy-based branch below then falls through to default framing.
            BsCombatController controller = this.sceneController.CurrentController as BsCombatController;
            if (this.host.hasTarget && this.host.curTarget != null)
            {
                gameObject = this.host.curTarget.gameObject;
                this.previousTarget = this.host.curTarget;
            }
            else if (controller != null && controller.numberOfEnemiesAlive > 0)
            {
                // A remembered target is reused only while it is still targetable, alive and
                // active.
                if (this.previousTarget != null && this.previousTarget.IsValidTarget)
                {
                    ActorController component = this.previousTarget.GetComponent<ActorController>();
                    if (component != null && component.isAlive && component.gameObject.active)
                        gameObject = this.previousTarget.gameObject;
                }
                // previousTarget is cleared first, so it stays null if no enemy qualifies. Squared
                // distances keep the same ordering as true distances without square roots.
                if (gameObject == null)
                {
                    this.previousTarget = (TargetableObject) null;
                    float closestSqrDistance = float.MaxValue;
                    for (int index = 0; index < controller.enemies.Count; ++index)
                    {
                        if (controller.enemies[index].ActorController.isAlive && controller.enemies[index].ActorController.gameObject.active)
                        {
                            Vector3 toEnemy = controller.enemies[index].ActorController.transform.position - instance.transform.position;
                            if (toEnemy.sqrMagnitude < closestSqrDistance)
                            {
                                gameObject = controller.enemies[index].actor;
                                this.previousTarget = controller.enemies[index].ActorController.TargetableInstance;
                                closestSqrDistance = toEnemy.sqrMagnitude;
                            }
                        }
                    }
                }
            }
            Vector3 lookPos = Vector3.zero;
            float vFov = this.defaultFov;
            // Eased with a smoothing time of 0.5 seconds, so a new desired angle turns the view
            // gradually rather than snapping.
            this.currentViewAngle = Mathf.SmoothDampAngle(this.currentViewAngle, this.desiredViewAngle, ref this.currentRotSpeed, 0.5f, this.defaultMaxRotationSpeed);
            Quaternion viewRotation = Quaternion.AngleAxis(this.currentViewAngle, Vector3.up);
            Vector3 followOffset;
            float totalWeight = 0.0f;
            Vector3 framePos = Vector3.zero;
            // Holds the smallest positive falloff-weighted cosine between the camera forward and
            // an actor edge. It starts at 1, which means zero degrees.
            float minDot = 1f;
            // A signed sum of per-actor biases; a negative total means the weighted actors lie
            // mostly behind the camera's forward direction.
            float frontBias = 0.0f;
            if (gameObject != null && controller != null)
            {
                if (controller.numberOfEnemiesAlive >= 1)
                {
                    Vector3 camForward = this.camera.transform.forward.normalized;
                    // The loop runs one step past the last enemy, and that extra index stands for
                    // the player.
                    for (int index = 0; index <= controller.enemies.Count; ++index)
                    {
                        // For example, a player who is not attacking weighs 1 + 80 = 81 before
                        // falloff.
                        float weight = 1f;
                        ActorController actor;
                        if (index == controller.enemies.Count)
                        {
                            actor = instance;
                            weight += this.playerPosWeight;
                            if (instance.isAttacking)
                                weight += this.playerAttackWeight;
                        }
                        else
                            actor = controller.enemies[index].ActorController;
                        if (actor != null && actor.isAlive && actor.gameObject.active)
                        {
                            Vector3 toActor = actor.transform.position - this.camera.transform.position;
                            toActor.y = 0.0f;
                            float distance = toActor.magnitude;
                            float falloff;
                            // Falloff is 1 up to the start distance and 0 beyond the end distance.
                            // Between them it is (end - d) / (end - start), so with
                            // start 3 and end 6 a distance of 4.5 gives 1.5 / 3 = 0.5, falling to
                            // 0 at 6.
                            if (distance <= this.enemyDistanceEndFalloff)
                            {
                                if (distance >= this.enemyDistanceStartFalloff)
                                    falloff = (this.enemyDistanceEndFalloff - distance) / (this.enemyDistanceEndFalloff - this.enemyDistanceStartFalloff);
                                else
                                    falloff = 1f;
                            }
                            else
                                falloff = 0.0f;
                            if (actor.isAttacking)
                                weight += this.enemyAttackWeight;
                            // The enemy the attacking player is hitting keeps full weight whatever
                            // its distance. At 7 units it would otherwise be dropped, but here it
                            // weighs 1 + 50, plus 20 if it is the focus target.
                            if (instance.isAttacking && instance.curTarget == actor.TargetableInstance)
                            {
                                weight += this.playerActionWeight;
                                falloff = 1f;
                            }
                            if (this.previousTarget == actor.TargetableInstance)
                                weight += this.playerTargetWeight;
                            // The player is scaled by its own camera distance too, so a far player
                            // also fades.
                            weight *= falloff;
                            // Horizontal vector perpendicular to the camera-to-actor direction,
                            // used to reach both edges of the actor's collision radius.
                            Vector3 side = new Vector3(toActor.z, 0.0f, -toActor.x);
                            side.Normalize();
                            Vector3 toLook = actor.transform.position - this.camera.GetTargetLookPosition();
                            float bias = 1f;
                            if (actor == instance)
                                bias += 30f;
                            if (actor.TargetableInstance == this.previousTarget)
                                bias += 20f;
                            // The bias is halved at zero falloff and kept whole at full falloff.
                            // For example, the player's bias of 31 at falloff 0.5 gives 31 * 1.5 *
                            // 0.5 = 23.25.
                            float scaledBias = bias * (falloff + 1f) * 0.5f;
                            frontBias += Mathf.Sign(Vector3.Dot(camForward, toLook)) * scaledBias;
                            // sideSign takes the values -1 and then 1, probing the two sides of
                            // the actor.
                            for (int sideSign = -1; sideSign < 2; sideSign += 2)
                            {
                                toActor = toActor + sideSign * side * actor.collisionRadius;
                                toActor.Normalize();
                                float dot = Vector3.Dot(camForward, toActor);
                                float weightedDot = dot * falloff;
                                // Only edges in front of the camera count. If none qualify, minDot
                                // stays 1.
                                if (weightedDot > 0f && weightedDot < minDot)
                                    minDot = weightedDot;
                            }
                        }
                        else
                            weight = 0.0f;
                        if (actor != null)
                            framePos += this.camera.GetFocalPoint(actor.gameObject, this.focalPointHeightPercent) * weight;
                        totalWeight += weight;
                    }
                }
                // Adds a point 4 units from the player toward movePos, measured in the player's
                // local space, with weight 40 + 50 = 90 by default.
                if (instance.isMoving)
                {
                    Vector3 moveAhead = instance.transform.TransformPoint(instance.transform.InverseTransformPoint(instance.movePos).normalized * 4f);
                    // The height is set to the current weighted average, so the lookahead shifts
                    // framing sideways without pulling it up or down.
                    moveAhead.y = framePos.y / totalWeight;
                    framePos += moveAhead * (this.playerMoveWeight + this.playerActionWeight);
                    totalWeight += this.playerMoveWeight + this.playerActionWeight;
                }
                if (instance.isDiving)
                {
                    // A dive uses a longer 6-unit lookahead and weighs 50 + 50 = 100 by default.
                    Vector3 diveAhead = instance.transform.TransformPoint(instance.transform.InverseTransformPoint(instance.divePos).normalized * 6f);
                    diveAhead.y = framePos.y / totalWeight;
                    framePos += diveAhead * (this.playerDodgeWeight + this.playerActionWeight);
                    totalWeight += this.playerDodgeWeight + this.playerActionWeight;
                }
                // Turns the weighted sum into an average. If the total is zero, framePos stays at
                // its sum.
                if (totalWeight > 0f)
                    framePos /= totalWeight;
                lookPos = framePos;
                if (gameObject != null)
                {
                    Vector3 offset = this.hasTargetFollowOffset;
                    float lookDistance = (lookPos - focalPoint).magnitude;
                    // The follow distance grows to at least the gap between the host's focal point
                    // and the look point, keeping the sign. For example, z = -5 with a gap of 7
                    // gives -7.
                    offset.z = Mathf.Max(lookDistance, Mathf.Abs(offset.z)) * Mathf.Sign(offset.z);
                    // The offset is rotated by the eased yaw and placed around the look point,
                    // then expressed in host-local space for the camera controller.
                    Vector3 desiredCamPos = viewRotation * offset + lookPos;
                    followOffset = this.host.transform.InverseTransformPoint(desiredCamPos);
                }
                else
                    followOffset = this.defaultFollowOffset;
                lookPos.y = Mathf.Clamp(lookPos.y, this.minLookHeight, this.maxLookHeight);
                // A total above 1 means at least one actor carried more than its base weight.
                // Otherwise the camera falls back to its closest-position query.
                if (totalWeight > 1f)
                {
                    // 114.59156 is 2 * 180 / pi, turning the half-angle in radians from
                    // Acos(minDot) into a full angle in degrees. The +5 is
                    // added after the degree factor, so it adds 5 degrees; the clamp to
                    // minFov..maxFov that follows bounds the result.
                    vFov = 114.59156f * Mathf.Acos(minDot) + 5f;
                    // Both the follow offset and the framing point go to GetCameraPosition in
                    // host-local space.
                    Vector3 targetFollowOffset = this.host.transform.InverseTransformPoint(framePos);
                    framePos = this.camera.GetCameraPosition(followOffset, targetFollowOffset, false);
                }
                else
                    framePos = this.camera.GetClosestTargetPos(followOffset, false, true, true);
            }
            else
            {
                // With no focus enemy or no combat controller, both positions come from the
                // default offsets.
                framePos = this.camera.GetClosestTargetPos(this.defaultFollowOffset, true, true, true);
                lookPos = this.camera.GetClosestTargetPos(this.defaultLookOffset, true, false, true);
            }
            // Scaling the lerp factor by deltaTime * 60 means that at 60 fps each frame moves by
            // fovSmoothFactor.
            this.smoothFov = Mathf.Lerp(this.smoothFov, Mathf.Clamp(vFov, this.minFov, this.maxFov), this.fovSmoothFactor * Time.deltaTime * 60f);
            this.camera.camera.fieldOfView = this.smoothFov;
            // A pending reset snaps both smoothed positions to this update's targets, with no
            // blending.
            if (this.resetSmoothing)
            {
                this.resetSmoothing = false;
                this.smoothTargetPos = framePos;
                this.smoothLookPos = lookPos;
            }
            else if (Time.deltaTime > 0.0f)
            {
                // A new sample gets weight 1 / (factor + 1). With a smoothing factor of 3 that is
                // 1/4 at 60 fps and 1/2.5 = 0.4 at 30 fps. Zero deltaTime is skipped because the
                // factor divides by it.
                float targetPosFactor = this.targetPosSmoothFactor / (Time.deltaTime * 60f);
                float lookPosFactor = this.lookPosSmoothFactor / (Time.deltaTime * 60f);
                if (this.following)
                    this.smoothTargetPos = (framePos + this.smoothTargetPos * targetPosFactor) / (targetPosFactor + 1f);
                if (this.tracking)
                    this.smoothLookPos = (lookPos + this.smoothLookPos * lookPosFactor) / (lookPosFactor + 1f);
            }
            if (this.following)
                this.camera.SetTargetMovePosition(this.smoothTargetPos);
            if (this.tracking)
                this.camera.SetTargetLookPosition(this.smoothLookPos);
            // A flat unit direction from the camera's move position toward the look point. Its
            // length before normalizing sets the raycast range below.
            this.toCam = lookPos - this.camera.GetTargetMovePosition();
            this.toCam.y = 0.0f;
            float toCamDistance = this.toCam.magnitude;
            this.toCam.Normalize();
            float newViewAngle = this.desiredViewAngle;
            if (Time.time > this.lastRotate + this.rotateTimeout)
            {
                if (instance.hasTarget)
                {
                    // With a target, the view yaw follows the flattened focal-to-look direction,
                    // but only when the two points are more than sqrt(8), about 2.83 units, apart.
                    Vector2 toLook2D = (lookPos - focalPoint).To2D();
                    if (toLook2D.sqrMagnitude > 8f)
                        newViewAngle = Mathf.Atan2(toLook2D.x, toLook2D.y) * 57.29578f;
                }
                else if (controller != null && controller.numberOfEnemiesAlive == 1)
                    newViewAngle = Mathf.Atan2(instance.transform.forward.x, instance.transform.forward.z) * 57.29578f;
                // A 60-degree swing is considered when weighted actors sit behind the camera or
                // the camera's yAdjust exceeds 0.1. It is skipped during or soon after attacks and
                // while blocking.
                if (frontBias < 0f || this.camera.yAdjust > 0.1f)
                {
                    if (Time.time > instance.lastAttackTime + this.noRotateBlockingActionTimeout && !instance.isAttacking && !instance.IsBlocking)
                    {
                        RaycastHit hitInfo;
                        // A ray that hits nothing leaves MaxValue. The view turns toward the side
                        // whose ray runs farther: if the +60 ray hits at 2 and the -60 ray misses,
                        // the result is currentViewAngle - 60. When both miss, it turns +60.
                        float positiveHit = float.MaxValue;
                        float negativeHit = float.MaxValue;
                        Quaternion sweep = Quaternion.AngleAxis(60f, Vector3.up);
                        Vector3 end = this.camera.GetTargetMovePosition() + sweep * this.toCam;
                        if (SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists && Physics.Raycast(this.camera.GetTargetMovePosition(), end - this.camera.GetTargetMovePosition(), out hitInfo, toCamDistance, SyberioExplicitSingletonComponent<CombatCollision>.Instance.cameraCollisionLayer))
                            positiveHit = hitInfo.distance;
                        sweep = Quaternion.AngleAxis(-60f, Vector3.up);
                        end = this.camera.GetTargetMovePosition() + sweep * this.toCam;
                        if (SyberioExplicitSingletonComponent<CombatCollision>.InstanceExists && Physics.Raycast(this.camera.GetTargetMovePosition(), end - this.camera.GetTargetMovePosition(), out hitInfo, toCamDistance, SyberioExplicitSingletonComponent<CombatCollision>.Instance.cameraCollisionLayer))
                            negativeHit = hitInfo.distance;
                        newViewAngle = negativeHit > positiveHit ? this.currentViewAngle - 60f : this.currentViewAngle + 60f;
                    }
                }
            }
            // Because && binds before ||, the new angle is accepted whenever it differs from the
            // current one by more than 30 degrees. Accepting it restarts the rotateTimeout timer.
            if (Mathf.Abs(Mathf.DeltaAngle(this.desiredViewAngle, this.currentViewAngle)) < 30f && Mathf.Abs(Mathf.DeltaAngle(newViewAngle, this.currentViewAngle)) > 45f || Mathf.Abs(Mathf.DeltaAngle(newViewAngle, this.currentViewAngle)) > 30f)
            {
                this.desiredViewAngle = newViewAngle;
                this.lastRotate = Time.time;
            }
            else if (instance.targetToOffscreen)
            {
                // The host's current target is preferred over the remembered one.
                Vector3 targetPosition = this.previousTarget.transform.position;
                if (instance.hasTarget)
                    targetPosition = instance.curTarget.transform.position;
                Vector3 toTarget = targetPosition - instance.transform.position;
                float targetAngle = Mathf.Atan2(toTarget.x, toTarget.z) * 57.29578f;
                Vector3 toCamera = this.camera.transform.position - instance.transform.position;
                Quaternion perpendicular = Quaternion.AngleAxis(90f, Vector3.up);
                // toTarget rotated 90 degrees about up, dotted with the player-to-camera vector,
                // tells which side the camera is on. The view then aims 10 degrees off the
                // target's yaw toward that side.
                this.desiredViewAngle = Vector3.Dot(perpendicular * toTarget, toCamera) <= 0f ? targetAngle - 10f : targetAngle + 10f;
                this.lastRotate = Time.time;
            }
            else if (frontBias > 0f && Mathf.Abs(Mathf.DeltaAngle(this.desiredViewAngle, this.currentViewAngle)) < 25f || instance.IsBlocking)
            {
                this.desiredViewAngle = this.currentViewAngle;
            }
        }

        /// <summary>
        /// Seeds the view yaw from the flat host-to-camera direction, reversed when
        /// hasTargetFollowOffset.z is negative so the angle matches how the offset is later
        /// rotated. Setting current equal to desired and zeroing the speed gives no initial swing.
        /// Setting lastRotate makes the first re-evaluation wait a full rotateTimeout, and the base
        /// state is entered last.
        /// </summary>
        public override void EnterState()
        {
            this.toCam = this.camera.transform.position - this.host.transform.position;
            this.toCam.y = 0.0f;
            this.toCam.Normalize();
            if (this.hasTargetFollowOffset.z < 0f)
                this.toCam = Vector3.zero - this.toCam;
            this.desiredViewAngle = Mathf.Atan2(this.toCam.x, this.toCam.z) * 57.29578f;
            this.currentViewAngle = this.desiredViewAngle;
            this.currentRotSpeed = 0.0f;
            this.lastRotate = Time.time;
            base.EnterState();
        }
    }

/*
 * Loads weighted enemy modifiers from CMS-cached JSON settings, picks those whose type filter
 * matches an enemy, and uses reflection to write configured values into fields or properties of
 * the enemy controller or its current AI. GetModifiersForEnemy builds one ActorModifier per match
 * and sums their weights. Each ActorModifier turns its FieldModifier entries into typed
 * ActorFieldModifier objects bound to a member at construction. Apply saves each member's current
 * value and writes the new one. Restore writes the saved value back, so it only undoes a change
 * after Apply has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public class BsActorModifierManager : SyberioExplicitSingletonComponent<BsActorModifierManager>
{
    /// <summary>
    /// Cache for the settings array; stays null while the CMS is unusable, so the load is retried
    /// on each later access.
    /// </summary>
    private Modifier[] modifiers;

    [Serializable]
    public class SerializableColor
    {
        public int a;
        public int r;
        public int g;
        public int b;

        /// <summary>
        /// One shared static instance; every Modifier whose tint is not set in the data references
        /// this same object.
        /// </summary>
        public static SerializableColor white = new SerializableColor { a = 255, r = 255, g = 255, b = 255 };

        public static explicit operator Color(SerializableColor sCol)
        {
            return new UnityEngine.Color(sCol.r / 255f, sCol.g / 255f, sCol.b / 255f, sCol.a / 255f);
        }
    }

    [Serializable]
    public class FieldModifier
    {
        public string FieldName;
        public string FieldValue;
        public string FieldType;

        public bool AIModifier;
        /// <summary>
        /// When false, int and float values are added to the member's current value instead of
        /// replacing it.
        /// </summary>
        public bool ValueAbsolute;

        /// <summary>
        /// Uses Type.GetType with throwOnError false, so an unknown name yields null rather than an
        /// exception; names such as "System.Int32", "System.Single" and "System.Boolean" resolve.
        /// </summary>
        public Type GetFieldType()
        {
            return Type.GetType(FieldType, false);
        }
    }

    public abstract class ActorFieldModifierBase<T>
    {
        public FieldModifier FieldInformation;
        
        public abstract void Apply(T Subject);

        public abstract void Restore(T Subject);

        protected abstract void PrepareForSubject(T Subject);

        protected ActorFieldModifierBase(FieldModifier fieldInformation)
        {
            this.FieldInformation = fieldInformation;
        }

        /// <summary>
        /// Static, so the enclosing T plays no part; callers pick an overload by subject type.
        /// Returns null for an unresolved type, a null subject, or a type other than int, float or
        /// bool. A failed member lookup still returns a modifier, whose Member is null, so its
        /// Apply and Restore do nothing.
        /// </summary>
        public static ActorFieldModifierBase<EnemyAI> CreateFromFieldInfo(FieldModifier fieldInformation, EnemyAI Subject)
        {
            Type targetFieldType = fieldInformation.GetFieldType();

            if (targetFieldType != null && Subject != null)
            {
                ActorFieldModifierBase<EnemyAI> newModifier = null;

                if (targetFieldType == typeof(int))
                {
                    newModifier = new ActorFieldModifier<int, EnemyAI>(fieldInformation);
                }
                else if (targetFieldType == typeof(float))
                {
                    newModifier = new ActorFieldModifier<float, EnemyAI>(fieldInformation);
                }
                else if (targetFieldType == typeof(bool))
                {
                    newModifier = new ActorFieldModifier<bool, EnemyAI>(fieldInformation);
                }
                else
                {
                    Debug.Log(string.Format("Type {0} not currently supported by actor modifiers", targetFieldType));
                }

                if (newModifier != null)
                {
                    newModifier.PrepareForSubject(Subject);
                }

                return newModifier;
            }

            return null;
        }

        /// <summary>
        /// Same selection as the EnemyAI overload, but binds to members of the controller itself.
        /// </summary>
        public static ActorFieldModifierBase<EnemyController> CreateFromFieldInfo(FieldModifier fieldInformation, EnemyController Subject)
        {
            Type targetFieldType = fieldInformation.GetFieldType();

            if (targetFieldType != null && Subject != null)
            {
                ActorFieldModifierBase<EnemyController> newModifier = null;

                if (targetFieldType == typeof(int))
                {
                    newModifier = new ActorFieldModifier<int, EnemyController>(fieldInformation);
                }
                else if (targetFieldType == typeof(float))
                {
                    newModifier = new ActorFieldModifier<float, EnemyController>(fieldInformation);
                }
                else if (targetFieldType == typeof(bool))
                {
                    newModifier = new ActorFieldModifier<bool, EnemyController>(fieldInformation);
                }
                else
                {
                    Debug.Log(string.Format("Type {0} not currently supported by actor modifiers", targetFieldType));
                }

                if (newModifier != null)
                {
                    newModifier.PrepareForSubject(Subject);
                }

                return newModifier;
            }

            return null;
        }
    }

    public class ActorFieldModifier<TField, TSubject> : ActorFieldModifierBase<TSubject>
    {
        /// <summary>
        /// The bound field or property; null whenever lookup failed, which turns Apply and Restore
        /// into no-ops.
        /// </summary>
        MemberInfo Member;

        private TField PrevValue;
        private TField Value;

        public ActorFieldModifier(FieldModifier fieldInformation) : base(fieldInformation)
        {
            try
            {
                // The setting string is parsed with the invariant culture. On failure Value keeps
                // default(TField), and the modifier is still created and applied with it.
                Value = (TField)Convert.ChangeType(FieldInformation.FieldValue, typeof(TField), CultureInfo.InvariantCulture);
            }
            catch
            {
                Debug.LogError("Incorrect type specified in actor modifier");
            }
        }

        protected override void PrepareForSubject(TSubject Subject)
        {
            // Searches the subject's runtime type for public and non-public instance members, but
            // private members declared only in a base class are not returned with these flags.
            var members = Subject.GetType().GetMember(FieldInformation.FieldName,
                MemberTypes.Field | MemberTypes.Property,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            if (members != null && members.Length > 0)
            {
                Member = members[0];

                PropertyInfo propInfo = Member as PropertyInfo;

                if (propInfo != null)
                {
                    // Apply reads the old value before writing the new one, so a property needs
                    // both a getter and a setter.
                    if (!propInfo.CanWrite || !propInfo.CanRead)
                    {
                        Debug.LogError(string.Format("Property {0} found on subject {1}, but it is either read- or write-only.", FieldInformation.FieldName, Subject));

                        Member = null;
                    }
                }
            }

            if (Member == null)
            {
                Debug.LogError(string.Format("Couldn't get field {0} from subject {1}", FieldInformation.FieldName, Subject));
            }
        }

        /// <summary>
        /// Absolute mode, and every bool, simply return Value. In relative mode numbers are summed:
        /// float Value 0.5 with previous 2 gives 2.5, and int Value 3 with previous 10 gives 13.
        /// </summary>
        private TField GetNewValue(TField PrevValue)
        {
            TField newValue = Value;

            if (!FieldInformation.ValueAbsolute)
            {
                if (Value is float)
                {
                    newValue = (TField)Convert.ChangeType((Convert.ToSingle(Value) + Convert.ToSingle(PrevValue)), typeof(TField));
                }
                else if (Value is int)
                {
                    newValue = (TField)Convert.ChangeType((Convert.ToInt32(Value) + Convert.ToInt32(PrevValue)), typeof(TField));
                }
            }

            return newValue;
        }

        public override void Apply(TSubject Subject)
        {
            if (Member != null)
            {
                FieldInfo fieldInfo = Member as FieldInfo;

                if (fieldInfo != null)
                {
                    // The cast needs the member's real type to match FieldType; a float setting on
                    // an int field makes this unboxing cast throw InvalidCastException.
                    PrevValue = (TField)fieldInfo.GetValue(Subject);
                    // PrevValue is overwritten on every Apply, so relative changes stack: previous
                    // 10 plus 3 gives 13, a second Apply gives 16, and Restore then returns only
                    // to 13.
                    fieldInfo.SetValue(Subject, GetNewValue(PrevValue));
                }
                else
                {
                    PropertyInfo propInfo = Member as PropertyInfo;

                    if (propInfo != null)
                    {
                        PrevValue = (TField)propInfo.GetValue(Subject, null);
                        propInfo.SetValue(Subject, GetNewValue(PrevValue), null);
                    }
                }
            }
        }

        /// <summary>
        /// Writes back whatever the last Apply saved; before any Apply that is default(TField),
        /// e.g. 0 or false.
        /// </summary>
        public override void Restore(TSubject Subject)
        {
            if (Member != null)
            {
                FieldInfo fieldInfo = Member as FieldInfo;

                if (fieldInfo != null)
                {
                    fieldInfo.SetValue(Subject, PrevValue);
                }
                else
                {
                    PropertyInfo propInfo = Member as PropertyInfo;

                    if (propInfo != null)
                    {
                        propInfo.SetValue(Subject, PrevValue, null);
                    }
                }
            }
        }
    }

    [Serializable]
    public class Modifier
    {
        public string NamePrefix;
        public string NameSuffix;

        /// <summary>
        /// A null or empty filter matches no enemy; a NotSpecified entry matches every enemy type.
        /// </summary>
        public EnemyController.EnemyType[] EnemyTypeFilter;

        /// <summary>
        /// Relative weight; GetModifiersForEnemy adds up the weights of all matching modifiers.
        /// </summary>
        public int Weight;
        public SerializableColor NameTintColour = SerializableColor.white;
        /// <summary>
        /// Converted once on first read of NameTint, so later edits to NameTintColour are not
        /// reflected.
        /// </summary>
        private Color? nameTint = null;
        public Color NameTint
        {
            get
            {
                if (!nameTint.HasValue)
                {
                    nameTint = (Color)NameTintColour;
                }

                return nameTint.Value;
            }
        }

        public float ScaleModifier;
        public SerializableColor TintColour = SerializableColor.white;
        /// <summary>
        /// Cached like nameTint: filled from TintColour on the first read of Tint.
        /// </summary>
        private Color? tint = null;
        public Color Tint
        {
            get
            {
                if (!tint.HasValue)
                {
                    tint = (Color)TintColour;
                }

                return tint.Value;
            }
        }

        public FieldModifier[] Modifiers;

        /// <summary>
        /// Actor must be non-null, since its EnemyClass is read directly.
        /// </summary>
        public bool CanBeAppliedTo(EnemyController Actor)
        {
            if (EnemyTypeFilter == null || EnemyTypeFilter.Length == 0)
                return false;

            EnemyController.EnemyType type = Actor.EnemyClass;

            for (int i = 0; i < EnemyTypeFilter.Length; i++)
            {
                EnemyController.EnemyType filter = EnemyTypeFilter[i];

                if (filter == EnemyController.EnemyType.NotSpecified || filter == type)
                    return true;
            }

            return false;
        }
    }

    public Modifier[] Modifiers
    {
        get
        {
            if (modifiers == null)
            {
                if (BsGame.CanUseCMS)
                {
                    // Fetched as a Modifier array deserialized from JSON through the CMS client's
                    // object cache.
                    modifiers = SyberioCMSClient.Instance.GetCachedObject<Modifier[]>("Settings", "actorModifiers.txt", "Settings/actorModifiers", SyberioUtils.IOSettings.Json);
                }
            }

            return modifiers;
        }
    }

    /// <summary>
    /// WeightSum is reset to 0 even when null is returned. The result is null if the actor cannot
    /// take modifiers and an empty list if none match. Matches with weights 5 and 15 give a
    /// WeightSum of 20.
    /// </summary>
    public List<ActorModifier> GetModifiersForEnemy(EnemyController Actor, ref int WeightSum)
    {
        WeightSum = 0;

        if (Actor.canHaveActorModifiers)
        {
            List<ActorModifier> actorModifiers = new List<ActorModifier>();

            // The null check guards the case where settings never loaded.
            for (int i = 0; Modifiers != null && i < Modifiers.Length; i++)
            {
                Modifier modifier = Modifiers[i];

                if (modifier.CanBeAppliedTo(Actor))
                {
                    // Each match gets a fresh ActorModifier, whose constructor already resolves
                    // its members against this actor.
                    actorModifiers.Add(new ActorModifier(Actor, modifier));
                    WeightSum += modifier.Weight;
                }
            }

            return actorModifiers;
        }

        return null;
    }

    public class ActorModifier
    {
        public Modifier Modifier;
        public EnemyController Actor;

        private List<ActorFieldModifierBase<EnemyAI>> AIFields;
        private List<ActorFieldModifierBase<EnemyController>> ActorFields;

        public ActorModifier(EnemyController Actor,Modifier Modifier)
        {
            this.Actor = Actor;
            this.Modifier = Modifier;

            PrepareForActor();
        }

        /// <summary>
        /// Called from the constructor. Modifier.Modifiers must be non-null. Entries whose member
        /// type is unsupported or whose target is null are dropped.
        /// </summary>
        protected virtual void PrepareForActor()
        {
            AIFields = new List<ActorFieldModifierBase<EnemyAI>>();
            ActorFields = new List<ActorFieldModifierBase<EnemyController>>();
            
            for (int i = 0; i < Modifier.Modifiers.Length; i++)
            {
                FieldModifier singleModifier = Modifier.Modifiers[i];

                if (singleModifier.AIModifier)
                {
                    // If CurrentAI is null here, CreateFromFieldInfo returns null and the AI entry
                    // is skipped for good.
                    ActorFieldModifierBase<EnemyAI> aiField = ActorFieldModifierBase<EnemyAI>.CreateFromFieldInfo(singleModifier, Actor.CurrentAI);
                    if (aiField != null)
                        AIFields.Add(aiField);
                }
                else
                {
                    ActorFieldModifierBase<EnemyController> actorField = ActorFieldModifierBase<EnemyController>.CreateFromFieldInfo(singleModifier, Actor);
                    if (actorField != null)
                        ActorFields.Add(actorField);
                }
            }
        }

        /// <summary>
        /// AI members are changed before controller members, and each call uses whatever CurrentAI
        /// is at that moment.
        /// </summary>
        public void Apply()
        {
            for (int i = 0; i < AIFields.Count; i++)
            {
                AIFields[i].Apply(Actor.CurrentAI);
            }

            for (int j = 0; j < ActorFields.Count; j++)
            {
                ActorFields[j].Apply(Actor);
            }
        }

        /// <summary>
        /// Restores in the same order as Apply, from the values saved by the last Apply.
        /// </summary>
        public void Restore()
        {
            for (int i = 0; i < AIFields.Count; i++)
            {
                AIFields[i].Restore(Actor.CurrentAI);
            }

            for (int j = 0; j < ActorFields.Count; j++)
            {
                ActorFields[j].Restore(Actor);
            }
        }
    }
}

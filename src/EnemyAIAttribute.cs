using System;

/// <summary>
/// Marks a class as an enemy AI behaviour state (an AIState an EnemyAI can switch to).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class EnemyAIAttribute : Attribute
{
}

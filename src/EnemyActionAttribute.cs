using System;

/// <summary>
/// Marks a class as an enemy action state (an ActorState an enemy performs, such as an attack).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
public class EnemyActionAttribute : Attribute
{
}

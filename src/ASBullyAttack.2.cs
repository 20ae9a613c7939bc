/*
 * An AttackState subclass whose only change is the name it reports, "Bully Attack".
 */
using UnityEngine;

public class ASBullyAttack : AttackState
{
	#region Enums

	#endregion
	#region Members

	#endregion
	#region Properties

	#endregion
	#region UnityMethods

	#endregion
	#region Methods

	public override string name
	{
		get { return "Bully Attack"; }
	}

	#endregion
}

/*
 * Base for behaviours that a BsTrigger on the same GameObject runs when it fires; by default it
 * does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(BsTrigger))]
public class BsTriggerBehavior : MonoBehaviour
{
	public virtual void OnTriggerActivated(){}
}

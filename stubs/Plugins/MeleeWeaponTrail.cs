// Stand-in for MeleeWeaponTrail (blade trail script): Emit, Lifetime, Subdivisions, GetMaterial, Stop; records the blade's sweep as trail sections that age out, and draws nothing.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trail behind a blade. While emitting and enabled it records, each frame the blade has moved,
/// a section from the blade's base to its tip; sections older than <see cref="Lifetime"/> drop
/// off the end. The material it would draw with is its own copy of <see cref="_material"/>.
/// </summary>
public class MeleeWeaponTrail : MonoBehaviour
{
	/// <summary>One recorded section of the trail.</summary>
	internal struct Section
	{
		public Vector3 basePosition;
		public Vector3 tipPosition;
		public float time;
	}

	/// <summary>The material set up for the trail.</summary>
	public Material _material;

	/// <summary>The blade's ends; this object's own position stands for a missing one.</summary>
	public Transform _base;
	public Transform _tip;

	/// <summary>The blade has to move this far before a new section is recorded.</summary>
	public float _minVertexDistance = 0.1f;

	[SerializeField]
	bool _emit = true;

	[SerializeField]
	float _lifeTime = 1f;

	[SerializeField]
	int _subdivisions = 4;

	Material trailMaterial;
	readonly List<Section> sections = new List<Section>();

	/// <summary>Whether the blade leaves a trail. Turning it off lets the recorded sections age out.</summary>
	public bool Emit
	{
		get { return _emit; }
		set { _emit = value; }
	}

	/// <summary>Seconds a section stays in the trail.</summary>
	public float Lifetime
	{
		get { return _lifeTime; }
		set { _lifeTime = value; }
	}

	/// <summary>How many smoothed steps the drawn trail puts between two recorded sections.</summary>
	public int Subdivisions
	{
		get { return _subdivisions; }
		set { _subdivisions = Mathf.Max(0, value); }
	}

	/// <summary>The sections now in the trail, oldest first.</summary>
	internal IList<Section> Sections
	{
		get { return sections.AsReadOnly(); }
	}

	/// <summary>The trail's own material (the same object on every call), or null when none is set up.</summary>
	public Material GetMaterial()
	{
		if (trailMaterial == null && _material != null)
		{
			trailMaterial = new Material(_material);
		}
		return trailMaterial;
	}

	/// <summary>Stops emitting and clears the trail at once.</summary>
	public void Stop()
	{
		_emit = false;
		sections.Clear();
	}

	void Update()
	{
		float now = Time.time;
		while (sections.Count > 0 && now - sections[0].time > _lifeTime)
		{
			sections.RemoveAt(0);
		}

		if (!_emit)
		{
			return;
		}

		Vector3 basePosition = _base != null ? _base.position : transform.position;
		Vector3 tipPosition = _tip != null ? _tip.position : transform.position;
		if (sections.Count > 0)
		{
			Section last = sections[sections.Count - 1];
			if ((last.basePosition - basePosition).sqrMagnitude < _minVertexDistance * _minVertexDistance
				&& (last.tipPosition - tipPosition).sqrMagnitude < _minVertexDistance * _minVertexDistance)
			{
				return;
			}
		}
		Section section = new Section();
		section.basePosition = basePosition;
		section.tipPosition = tipPosition;
		section.time = now;
		sections.Add(section);
	}

	void OnDisable()
	{
		sections.Clear();
	}
}

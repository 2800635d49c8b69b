/*
 * Names a mesh to fade and marks it as hologram or glass.
 */
using System;
using UnityEngine;

[Serializable]
public class WallFadeData
{
	public MeshRenderer target;

	public bool caseHologram;

	public bool caseGlass;

	public WallFadeData(MeshRenderer _mesh)
	{
		target = _mesh;
	}
}

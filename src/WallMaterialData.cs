/*
 * Pairs a mesh renderer with the material array stored for restoring it.
 */
using System;
using UnityEngine;

[Serializable]
public class WallMaterialData
{
	public MeshRenderer wall;

	public Material[] arrayOfMaterials;

	public WallMaterialData(MeshRenderer _wall, Material[] _arr)
	{
		wall = _wall;
		arrayOfMaterials = _arr;
	}
}

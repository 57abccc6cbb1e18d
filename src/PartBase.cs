/*
 * The definition of one body part: its id and name, which slot it fits, its class and its image.
 */
using System;
using UnityEngine;

[Serializable]
public class PartBase
{
	public string partId;
	public string partName;
	public PartType partType;
	public AxieClass partClass;
	public Sprite image;
}

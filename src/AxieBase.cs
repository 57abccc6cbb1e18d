/*
 * The class of a creature: its class sprite, the gem type it has affinity with and its card colour.
 */
using System;
using UnityEngine;

[Serializable]
public class AxieBase
{
	public Sprite classSprite;
	public AxieGemType baseAffinity;
	public Color baseColor;
}

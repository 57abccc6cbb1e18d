/*
 * Request body for morphing a creature part with a morph scroll.
 */
using System;

[Serializable]
public class MorphPartRequest
{
	public MorphPartRequestData data;
}

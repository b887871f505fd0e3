/*
 * Declares hooks that fill vertex position, color and UV arrays for one SpriteBatch.Link, and one
 * that also takes a z value for invisible vertices.
 */
using UnityEngine;

namespace lib.sprite
{
	internal interface VertexUpdater
	{
		void point(Vector3[]		vertices,	SpriteBatch.Link link);
		void color(Color32[]		colors,		SpriteBatch.Link link);
		void uv(Vector2[]			uvs,		SpriteBatch.Link link);
		void invisible(Vector3[]	vertices,	float z, SpriteBatch.Link link);
	}
}

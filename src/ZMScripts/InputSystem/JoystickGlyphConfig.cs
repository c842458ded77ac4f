/*
 * ScriptableObject asset that ties a controller Guid string to glyph textures, each keyed by an
 * element Id.
 */
using System;
using UnityEngine;

namespace SCBInput {
	public class JoystickGlyphConfig : ScriptableObject {
		public string Guid;
		[SerializeField]
		public GlyphConfig[] Glyphs;

		[Serializable]
		public class GlyphConfig {
			public string Name;
			public int Id;
			public Texture2D Glyph;
		}
	}
}

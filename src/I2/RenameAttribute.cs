/*
 * Unity inspector attribute holding a display name, an optional tooltip and a horizontal space;
 * the name-only constructor sets the space to 0.
 */
using UnityEngine;

namespace I2
{
	public class RenameAttribute : PropertyAttribute
	{
		public readonly string Name;
		public readonly string Tooltip;
		public readonly int HorizSpace;

		public RenameAttribute(int hspace, string name, string tooltip = null)
		{
			Name = name;
			Tooltip = tooltip;
			HorizSpace = hspace;
		}

		public RenameAttribute(string name, string tooltip = null)
			: this(0, name, tooltip)
		{
		}
	}
}

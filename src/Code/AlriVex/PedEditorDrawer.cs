using System;

namespace AlriVex
{
	
	/// <summary>
	/// Attribute to declare a custom drawer class for a certain type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PedEditorDrawer : Attribute {
		public Type type;
		
		public PedEditorDrawer(Type type) {
			this.type = type;
		}
		
	}
}

/*
 * An attribute for fields carrying an order number and a name, both set by its constructor.
 */
using System;

namespace AlriVex
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SaveField : Attribute
	{
		public int Order;
		public string Name;

		public SaveField(int order, string name)
		{
			Order = order;
			Name = name;
		}
	}
}

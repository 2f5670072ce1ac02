/*
 * Marks a method as a console command; the constructor sets Name, and Description is an optional
 * named field.
 */
using System;

namespace AlriVex
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ConsoleCommand : Attribute
	{
		public string Name;
		public string Description;

		public ConsoleCommand(string name)
		{
			Name = name;
		}
	}
}

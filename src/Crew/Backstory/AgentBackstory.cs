/*
 * Describes backstory entries as a tree: each element has a type, title, description, age and
 * point change, and may hold nested child elements.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Crew.Backstory
{
	public enum BackstoryElementTypes
	{
		Job,
		Education,
		Hobby,
		Accolade,
		PersonalLife,
		NA
	}

	public class BackstoryElement
	{
		public string title { get; set; }
		public string description { get; set; }
		public BackstoryElementTypes elementType { get; set; }
		public int pointChange { get; set; }
		public int age { get; set; }

		public List<BackstoryElement> childBackstoryElements = new List<BackstoryElement>();
	}
}

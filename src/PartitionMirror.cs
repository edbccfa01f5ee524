/*
 * Exposes a partition's area and full name once each is known, returning null before that.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Reflection;

public class PartitionMirror : Mirror, IKnowledgeMirror {

	private PartitionGameModel referenceModel;

	#region Displayed

	public string Area {
		get { 
			if(knownProps.Contains (typeof(PartitionMirror).GetProperty ("Area")) )
			{
				return (referenceModel.w * referenceModel.h).ToString() + " units";
		}
		return null;
		}
	}

	
	
	public string FullName {
		get {
			return knownProps.Contains (typeof(PartitionMirror).GetProperty ("FullName")) ? referenceModel.FullName : null;
		}
	}
	
	#endregion Displayed

	public PartitionMirror(PartitionGameModel pModel, KnowledgeManager km) {
		//set up displayed properties
		foreach (var p in typeof(PartitionMirror).GetProperties().Where(p => p.CanRead).Shuffle()) {
			
			// Area is worth the partition's width times height, so a 3x4 partition earns 12 and
			// displays "12 units"; FullName is worth nothing.
			if(p.Name == "Area")
				knowables.Add(p, (int)(pModel.w * pModel.h));
			else
				knowables.Add(p, 0);
		}
		
		referenceModel = pModel;

		this.KnowledgeManager = km;	
	}
}

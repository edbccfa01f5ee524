/*
 * Holds one map partition: its template, its form, its grid rectangle and a grid of zones.
 * FromTemplate copies the template's names, and AssignForm sets the width, height and layout.
 * AssignForm must run before the zone grid or the alignment arrays are read. StructuralIntegrity
 * and ZoneLayout are computed on first read and cached in private fields. The alignment arrays are
 * rebuilt from x1, y1, w and h on every read.
 */
using Iterable;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using PartitionZones = PlacesTemplateManager.PartitionZones;

// Okay it's about time and space, right?
public class PartitionGameModel : GameModel
{

	#region PROPS
	public string name;
	public string shortName;

	public PartitionTemplate partitionTemplate {get; set;}
	public PartitionForm partitionForm {get; set;}

	public string templateName
	{
		get{ return this.partitionTemplate.name; }
	}
	public string templateDesc
	{
		get{ return this.partitionTemplate.desc; }
	}
	public int templateId
	{
		get{ return this.partitionTemplate.id; }
	}
	public string templateLayoutName
	{
		get{ return this.partitionTemplate.layoutName; }
	}
	public int templateLayoutId
	{
		get{ return this.partitionTemplate.layoutId; }
	}
		

	public long dbRef = -1;

	public PlacesTemplateManager.SignalFactors PrimarySignal {get; set;}

	private int _structuralIntegrity = -1; 
	public bool InAccessible {get; set;}

	// The partition one additional layer up the
	// parent stack than the one who's knowledge
	// this partition contains
	public PartitionMirror Knowledge {get; set;}
	public string FullName {get; set;}

	public int StructuralIntegrity
	{
		get 
		{
			// A negative backing value means not yet rolled. Random.Range with int bounds excludes
			// the upper bound, so an inaccessible partition gets 1 to 9 and any other gets 30 to
			// 54. Setting a negative value makes the next read roll again.
			if (this._structuralIntegrity < 0) {
				if (this.InAccessible) {
					this._structuralIntegrity = UnityEngine.Random.Range (1, 10);
				} else {
					this._structuralIntegrity = UnityEngine.Random.Range (30, 55);
				}
			}
			return this._structuralIntegrity;
		}
		set
		{
			this._structuralIntegrity = value;
		}
	}



	// Zone layout
	public PartitionLayout partitionLayout {get; set;}
	private PartitionZones[,] _zoneGrid {get; set;}
	public PartitionZones[,] ZoneLayout
	{
		get
		{
			// The grid is built once and cached, so a layout assigned after the first read does
			// not replace it.
			if (this.partitionLayout != null && this._zoneGrid == null) {
				this._zoneGrid = this.partitionLayout.GetPlan (1);
				// If the plan's first dimension is not w, the plan is rotated once and checked
				// again, and a second mismatch throws.
				if (this._zoneGrid.GetLength (0) != this.w) {
					this._zoneGrid = this._zoneGrid.Rotate ();
					if (this._zoneGrid.GetLength (0) != this.w) {
						throw new Exception ("Could not match zone layout to partition game model: " + this.partitionLayout.name + " > " + this.name);
					}
				}

			} else if (this.partitionLayout == null && this._zoneGrid == null) {
				// If we don't have a layout, just make default VACANT zones
				// so we don't have downstream zone null errors
				this._zoneGrid = new PartitionZones[(int)w,(int)h];
				for(int x = 0; x < w; x++)
				for(int y = 0; y < h; y++)
				{
					_zoneGrid[x,y] = PartitionZones.VACANT;
				}



			}
			return this._zoneGrid;
		}
	}

	public Dictionary<Point,PartitionZones> ZoneToLocationCoord {get;set;}
	public string ZoneLayoutReadable
	{
		get
		{
			if (this.ZoneLayout != null) {
				return PartitionLayout.GetPlanAsReadableString (this.ZoneLayout);
			}
			return null;
			
		}
	}

	// Topography
	// -1 or 1... + origin
	public float x1 {get; set;}
	public float y1 {get; set;}
	/// <summary>
	/// x2 and y2 are inclusive end cells: x1 = 3 and w = 4 give x2 = 6.
	/// </summary>
	public float x2
	{
		get { return this.x1 + this.w - 1; }
	}
	public float y2
	{
		get { return this.y1 + this.h - 1; }
	}
	public float w {get; set;}
	public float h {get; set;}


	// Connections and Situation
	public HashSet<PartitionGameModel> connections = new HashSet<PartitionGameModel>();
	public Dictionary<AgentManager.SituationFactors,int> SituationFactors 
		= new Dictionary<AgentManager.SituationFactors, int>(EnumComparer<AgentManager.SituationFactors>.Comparer);



	public Vector2 centrePoint
	{
		get
		{
			// On even sizes this picks the lower middle cell: w = 5 gives x1 + 2, while w = 4
			// gives x1 + 1.
			return new Vector2(this.x1 + Mathf.Ceil(this.w/2) - 1f, this.y1 + Mathf.Ceil(this.h/2) - 1f);
		}
	}

	private float halfDivision = Mathf.Ceil(5f/2f);
	/// <summary>
	/// Reads partitionForm, so AssignForm must have run. A joining partition wider than 5 gets one
	/// entry per column, x1 + i. Any partition 5 or narrower gets a single entry at the centre x.
	/// </summary>
	public float[] xAlignments
	{
		get
		{
			if (this.partitionForm.IsJoiningPartition)
			{
				var xAlignments = new float[Math.Max(1, (int)Mathf.Floor(this.w / 5f))];
				if (this.w > 5)
				{
					xAlignments = new float[(int)this.w];
				} 

				for (int i = 0; i < xAlignments.Length; i++)
				{
					if (this.w <= 5)
					{
						xAlignments[i] = this.centrePoint.x;
					} else {
						xAlignments[i] = this.x1 + i;
					}
				}
				return xAlignments;
			} else {
				// The width is cut into whole blocks of 5, with each entry in the middle of its
				// block: w = 12 gives x1 + 2 and x1 + 7, and the leftover columns get no entry.
				var xAlignments = new float[Math.Max(1, (int)Mathf.Floor(this.w / 5f))];

				for (int i = 0; i < xAlignments.Length; i++)
				{
					if (this.w <= 5)
					{
						xAlignments[i] = this.centrePoint.x;
					} else {
						xAlignments[i] = this.x1 + (i * 5) + this.halfDivision - 1;
					}
				}
				return xAlignments;
			}
		}
	}

	/// <summary>
	/// Same rules as xAlignments, applied to h, y1 and the centre y.
	/// </summary>
	public float[] yAlignments
	{
		get
		{
			if (this.partitionForm.IsJoiningPartition)
			{
				var yAlignments = new float[Math.Max(1, (int)Mathf.Floor(this.h / 5f))];
				if (this.h > 5)
				{
					yAlignments = new float[(int)this.h];
				} 

				for (int i = 0; i < yAlignments.Length; i++)
				{
					if (this.h <= 5)
					{
						yAlignments[i] = this.centrePoint.y;
					} else {
						yAlignments[i] = this.y1 + i;
					}
				}
				return yAlignments;
			} else {
				float[] yAlignments = new float[Math.Max(1, (int)Mathf.Floor(this.h / 5f))];

				for (int i = 0; i < yAlignments.Length; i++)
				{
					if (this.h <= 5)
					{
						yAlignments[i] = this.centrePoint.y;
					} else {
						yAlignments[i] = this.y1 + (i * 5) + this.halfDivision - 1;
					}
				}
				return yAlignments;
			}
		}
	}
	#endregion



	#region TEMPLATE FUNCTIONS
	public override void FromTemplate (ModelTemplate template)
	{
		// The cast throws if the template is not a PartitionTemplate. Only name gets the
		// "(Instanced) " prefix.
		var ct = (PartitionTemplate)template;

		this.partitionTemplate = ct;
		this.name = "(Instanced) " + this.templateName;
		this.shortName = this.templateName;
		this.FullName = this.shortName;

	}
	/// <summary>
	/// The layout is picked from form.layouts using each entry's value as the weight, and the
	/// chosen entry's key is kept.
	/// </summary>
	public void AssignForm(PartitionForm form)
	{
		// Form reference
		this.partitionForm = form;

		// Dimensions
		this.w = form.width;
		this.h = form.height;

		// Partition layout 
		this.partitionLayout = form.layouts.RandomElementByWeight(x => x.Value).Key;

	}



	#endregion
}

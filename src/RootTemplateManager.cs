/*
 * Loads game template data from an SQLite database on a background thread and registers it with
 * the places, artifacts and other template lookups. Initialise sets the shared connection and
 * starts a BackgroundWorker with the requested package IDs. DoWork checks those IDs against the
 * packages in the database, then runs each Initialise step in dependency order, loads the roster
 * from the user database, and leaves con open on the core database. The completion handler either
 * raises OnTemplateInitialisationComplete or logs the error, then tears the worker down. After
 * loading, GetConnectionTemplates runs per-location queries on that same open connection, filtered
 * by activePackages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;

using System.ComponentModel;

using UnityEngine;

/// <summary>
/// Pulls in all of template data from the templates database and hold them all, such that we can look them up very quickly.
/// </summary>
public partial class RootTemplateManager : Singleton<RootTemplateManager>
{
	/// <summary>
	/// Database connection that we use when pulling the templates from the database.
	/// </summary>
	private SQLiteConnection con;
	/// <summary>
	/// The worker exists only while a load is running. Initialise creates it when the field is
	/// null, and the completion handler unhooks, disposes and clears it, so the next Initialise
	/// builds a new one.
	/// </summary>
	private BackgroundWorker databaseWorker;

	/// <summary>
	/// Event that is triggered when all the templates are read in.
	/// </summary>
	public event System.Action OnTemplateInitialisationComplete;

	/// <summary>
	/// Initialise all the managers for the templates whose package IDs match those specifed.
	/// </summary>
	public void Initialise (params int[] packageIds)
	{
		// Duplicate package IDs collapse in the HashSet. For example, Initialise(1, 1, 2) hands
		// {1, 2} to the worker.
		Initialise(new HashSet<int>(packageIds));
	}

	/// <summary>
	/// Called when [database worker_ run worker completed].
	/// </summary>
	/// <param name="sender">The sender.
	/// Check whether the asynch method worked.
	/// </param>
	/// <param name="e">The <see cref="RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
	private void databaseWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		// First, handle the case where an exception was thrown.
		if (e.Error != null)
		{
			// An error is logged and the completion event is not raised, so listeners never go on
			// with templates half loaded.
			Debug.LogError(e.Error.ToString());
		}
		else if (OnTemplateInitialisationComplete != null)
		{
			OnTemplateInitialisationComplete();
		}
		// This teardown runs on both the success and the error path. Removing the handlers before
		// disposal leaves the worker holding no references to this manager.
		this.databaseWorker.DoWork -= this.databaseWorker_DoWork;
		this.databaseWorker.RunWorkerCompleted -= this.databaseWorker_RunWorkerCompleted;
		this.databaseWorker.Dispose();
		this.databaseWorker = null;
	}

	/// <summary>
	/// The slot for doing all the work to initialize the templates from the database.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void databaseWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		// This creates all static data instances.

		IEnumerable<int> packageIds = (IEnumerable<int>)e.Argument;

		// Every step below runs on the worker thread through the one shared con, which Initialise
		// assigned before starting the worker.
		con.Open();
		// validPackages must be filled before AddPackages, because AddPackage checks each ID
		// against it. Clearing activePackages first means a new load replaces the earlier package
		// set instead of adding to it.
		validPackages = this.GetValidPackageIDs();
		this.activePackages.Clear();
		this.AddPackages(packageIds);
		// An unknown ID has already thrown inside AddPackage, so this check only catches an empty
		// request, such as Initialise() with no arguments. Anything thrown in DoWork arrives in
		// the completion handler as e.Error, so the completion event is not raised.
		if (this.activePackages.Count() == 0)
		{
			throw new Exception("Could not activate a package ID");
		}

		// The order matters because later steps look up templates that earlier steps registered.
		// InitialisePartitions reads artifacts.ArtifactTemplateIDLookup, and InitialiseLocations
		// needs partitions and forms. InitialiseSectors links to locations, and InitialiseDomains
		// links to sectors.
		this.InitialiseActions();
		UnityEngine.Debug.Log("RTM: actions initialised");
		this.InitialiseCultures();
		UnityEngine.Debug.Log("RTM: cultures initialised");

		this.InitialiseCharacteristics();
		UnityEngine.Debug.Log("RTM: characteristics initialised");

		this.InitialiseArtifactProperties();
		UnityEngine.Debug.Log("RTM: artifact properties initialised");
		this.InitialiseArtifactComponents();
		UnityEngine.Debug.Log("RTM: artifact components initialised");
		this.InitialiseArtifacts();
		UnityEngine.Debug.Log("RTM: artifacts initialised");

		this.InitialiseBackstory();
		UnityEngine.Debug.Log("RTM: back stories initialised");

		this.InitialiseAgents();
		UnityEngine.Debug.Log("RTM: agents initialised");
		this.InitialiseChatter();
		UnityEngine.Debug.Log("RTM: chatter initialised");

		this.InitialisePartitions();
		UnityEngine.Debug.Log("RTM: partitions initialised");

		this.InitialiseLocations();
		UnityEngine.Debug.Log("RTM: locations initialised");
		this.InitialiseSectors();
		UnityEngine.Debug.Log("RTM: sectors initialised");
		this.InitialiseDomains();
		UnityEngine.Debug.Log("RTM: domains initialised");

		this.InitialiseCampaigns();
		UnityEngine.Debug.Log("RTM: campaigns initialised");

		this.InitialiseWords();
		UnityEngine.Debug.Log("RTM: words initialised");


		// The roster is read from the user database. The core connection is therefore closed and
		// con is replaced for that one step.
		con.Close();
		con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.User);


		con.Open();
		LoadRoster();
		UnityEngine.Debug.Log("RTM: roster loaded");
		con.Close();

		// Ends with con open on the core database, which GetConnectionTemplates later uses
		// and leaves open.
		this.con = DatabaseManager.GetDatabaseConnection(DatabaseManager.Databases.Core);
		con.Open();
	}

	/// <summary>
	/// Initializes the template managers for the specified package IDs (and their dependences).
	/// </summary>
	/// <param name="packageIds">The package ids.</param>
	public void Initialise(IEnumerable<int> packageIds)
	{
		// The connection is only assigned here. It is opened later, on the worker thread, at the
		// start of DoWork.
		this.con = DatabaseManager.GetDatabaseConnection();
		// An existing worker is reused. BackgroundWorker throws InvalidOperationException if
		// RunWorkerAsync is called while it is still busy, so a second Initialise has to wait
		// until the completion handler has cleared the field.
		if (this.databaseWorker == null)
		{
			this.databaseWorker = new BackgroundWorker();
			this.databaseWorker.DoWork += this.databaseWorker_DoWork;
			this.databaseWorker.RunWorkerCompleted += this.databaseWorker_RunWorkerCompleted;
		}
		this.databaseWorker.RunWorkerAsync(packageIds);
	}

	private DataTable PullDataFromView(string viewName)
	{
		// Passing null for both filter arguments leaves off the WHERE clause, so the whole view is
		// read.
		return this.PullDataFromView(viewName, null, null);
	}

	/// <summary>
	/// Requires con to be open. It builds "Select * FROM" plus the view name, and adds "WHERE
	/// idColName IN (...)" only when both withIDs and idColName are given. For example, view
	/// vwPlacesSectors with IDs {1, 3} and column "package" adds a WHERE on package, with the IDs
	/// joined by StringUtilities.JoinAsString using a comma separator.
	/// </summary>
	private DataTable PullDataFromView(string viewName, IEnumerable<int> withIDs, string idColName)
	{
		if (this.con.State == ConnectionState.Closed)
		{
			throw new Exception("Cannot pull data from a closed connection");
		}
		DataTable ret;

		// Load everything from a table - here, we assume that no data change once it is in the database.
		using (SQLiteCommand command = con.CreateCommand())
		{
			// The view and column names are formatted into the command text because SQL parameters
			// can only carry values, not identifiers.
			command.CommandText = string.Format("Select * FROM {0}", viewName);

			if (withIDs != null && idColName != null)
			{
				command.CommandText += string.Format(" WHERE {0} IN (" + StringUtilities.JoinAsString(withIDs, ",", true) + ")", idColName);
			}

			using (ret = new DataTable())
			{
				using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
				{
					adapter.Fill(ret);
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// One ID that is not in validPackages throws, which ends the whole load instead of skipping
	/// that package.
	/// </summary>
	private void AddPackage(int packageId)
	{
		if (this.validPackages.Contains(packageId))
		{
			this.activePackages.Add(packageId);
			return;
		}
		throw new Exception("Could not find package ID: " + packageId);
	}

	private void AddPackages(IEnumerable<int> packageIds)
	{
		foreach (int packageId in packageIds)
		{
			this.AddPackage(packageId);
		}
	}

	/// <summary>
	/// Reads every id in vwPackages into a set with a data reader. It relies on DoWork having
	/// already opened con.
	/// </summary>
	private HashSet<int> GetValidPackageIDs()
	{
		HashSet<int> ret = new HashSet<int>();
		using (SQLiteCommand command = this.con.CreateCommand())
		{
			command.CommandText = "SELECT id FROM vwPackages";

			SQLiteDataReader reader = command.ExecuteReader();
			while (reader.Read())
			{
				ret.Add(reader.GetInt32(0));
			}
			reader.Close();
		}
		return ret;
	}

	public void InitialisePartitions()
	{
		// Only partition templates are filtered by active package here. The layout, form and
		// form-layout views below are read in full.
		DataTable dt_rooms_full = this.PullDataFromView("vwPlacesPartitions", this.activePackages, "package");
		foreach (DataRow room_data in dt_rooms_full.Rows)
		{
			PartitionTemplate room = new PartitionTemplate();
			room.id = Convert.ToInt32(room_data["id"]);
			room.name = (string)room_data["name"];
			// short_name must match a PartitionTypes member name, ignoring case. Enum.Parse throws
			// otherwise, which stops the load.
			room.partitionType = (PlacesTemplateManager.PartitionTypes)Enum.Parse(typeof(PlacesTemplateManager.PartitionTypes), (string)room_data["short_name"], true);
			room.desc = (string)room_data["desc"];
			places.RegisterTemplate(room);
		}

		DataTable dt_partition_layouts = this.PullDataFromView("vwPlacesLayouts");
		foreach (DataRow partition_data in dt_partition_layouts.Rows)
		{
			PartitionLayout partitionLayout = new PartitionLayout();
			partitionLayout.id = Convert.ToInt32(partition_data["id"]);
			partitionLayout.name = (string)partition_data["name"];
			partitionLayout.desc = (string)partition_data["desc"];
			partitionLayout.layoutType = (PlacesTemplateManager.PartitionLayouts)Enum.Parse(typeof(PlacesTemplateManager.PartitionLayouts), (string)partition_data["short_name"], true);
			partitionLayout.LoadRawPlan((string)partition_data["pattern"]);
			// The same layout object is stored under both its enum type and its numeric id.
			// InitialisePartitions later links forms to it by type, and other code can find it by
			// id.
			places.PartitionLayoutTypeLookup.Add(partitionLayout.layoutType, partitionLayout);
			places.PartitionLayoutIDLookup.Add(partitionLayout.id, partitionLayout);
		}

		DataTable dt_partition_form_data = this.PullDataFromView("vwPlacesPartitionFormTypes");
		foreach (DataRow partition_form_data in dt_partition_form_data.Rows)
		{
			PartitionForm partitionForm = new PartitionForm();
			partitionForm.id = Convert.ToInt32(partition_form_data["id"]);
			partitionForm.name = (string)partition_form_data["name"];
			partitionForm.desc = (string)partition_form_data["desc"];
			partitionForm.width = Convert.ToInt32(partition_form_data["width"]);
			partitionForm.height = Convert.ToInt32(partition_form_data["height"]);
			partitionForm.partitionFormType = (PlacesTemplateManager.PartitionForms)Enum.Parse(typeof(PlacesTemplateManager.PartitionForms), (string)partition_form_data["short_name"], true);
			partitionForm.IsJoiningPartition = Convert.ToBoolean(partition_form_data["joining_partition"]);
			places.PartitionFormTypeLookup.Add(partitionForm.partitionFormType, partitionForm);
			places.PartitionFormIDLookup.Add(partitionForm.id, partitionForm);
		}

		// Pull from database
		DataTable dt_partition_formlayout_data = this.PullDataFromView("vwPlacesFormLayouts");
		// Go through all the data
		foreach (DataRow partition_form_layout in dt_partition_formlayout_data.Rows)
		{
			// A form-layout row is used only when both its form and its layout were registered
			// above. Its weight is stored in the form's layouts, keyed by that layout.
			PlacesTemplateManager.PartitionForms partition_form = (PlacesTemplateManager.PartitionForms)Enum.Parse(typeof(PlacesTemplateManager.PartitionForms), (string)partition_form_layout["form_short_name"], true);
			PlacesTemplateManager.PartitionLayouts partition_layout = (PlacesTemplateManager.PartitionLayouts)Enum.Parse(typeof(PlacesTemplateManager.PartitionLayouts), (string)partition_form_layout["layout_short_name"], true);
			int weight = Convert.ToInt32(partition_form_layout["weight"]);

			PartitionForm partitionForm;
			PartitionLayout partitionLayout;
			if (places.PartitionFormTypeLookup.TryGetValue(partition_form, out partitionForm)
				&& places.PartitionLayoutTypeLookup.TryGetValue(partition_layout, out partitionLayout))
				partitionForm.layouts.Add(partitionLayout, weight);
		}

		// Add in details about what artifacts can be found in each partition
		DataTable dt_template_artifacts_partition = this.PullDataFromView("vwTemplateArtifactsPartitions", this.activePackages, "package_id");

		// An artifact-partition pair is kept only if both templates are registered and the
		// partition has no entry for that artifact yet. The first row for a pair therefore wins.
		// Each entry is stored as a two-element array, {min, max}.
		foreach (DataRow artiFields in dt_template_artifacts_partition.Rows)
		{
			int partition_id = Convert.ToInt32(artiFields["partition_id"]);
			int artifact_id = Convert.ToInt32(artiFields["artifact_id"]);
			int min = Convert.ToInt32(artiFields["min"]);
			int max = Convert.ToInt32(artiFields["max"]);
			ArtifactTemplate artifactTemplate;
			PartitionTemplate partitionTemplate;
			if (artifacts.ArtifactTemplateIDLookup.TryGetValue(artifact_id, out artifactTemplate)
				&& places.PartitionIDLookup.TryGetValue(partition_id, out partitionTemplate)
				&& !partitionTemplate.artifactsMinMax.ContainsKey(artifactTemplate))
				partitionTemplate.artifactsMinMax.Add(artifactTemplate, new int[] { min, max });
		}
	}

	public void InitialiseLocations()
	{
		DataTable dt_locations = this.PullDataFromView("vwPlacesLocationsAndFamilies", this.activePackages, "package");

		foreach (DataRow locationData in dt_locations.Rows)
		{
			// Check if it is already in the lookup table
			int ID = Convert.ToInt32(locationData["id"]);
			LocationTemplate current;
			// The view joins locations with their families, so a location can appear once per
			// family. The template is built from its first row, and each later row only adds
			// another family to it.
			if (!places.LocationIDLookup.TryGetValue(ID, out current))
			{
				current = new LocationTemplate();
				current.id = Convert.ToInt32(locationData["id"]);
				current.name = (string)locationData["name"];
				current.locationType = (PlacesTemplateManager.LocationTypes)Enum.Parse(typeof(PlacesTemplateManager.LocationTypes), (string)locationData["short_name"], true);
				current.desc = (string)locationData["desc"];
				current.minPartitions = Convert.ToInt32(locationData["partitions_min"]);
				current.maxPartitions = Convert.ToInt32(locationData["partitions_max"]);
				places.RegisterTemplate(current);
			}

			// Get the family association (add in)
			string familyName = (string)locationData["family_name"];
			PlacesTemplateManager.LocationFamilies familyType = (PlacesTemplateManager.LocationFamilies)Enum.Parse(typeof(PlacesTemplateManager.LocationFamilies), familyName, true);
			LocationFamily locationFamily;
			if (!places.LocationFamilyLookup.TryGetValue(familyType, out locationFamily))
			{
				locationFamily = new LocationFamily();
				locationFamily.name = familyName;
				locationFamily.desc = (string)locationData["family_desc"];
				locationFamily.familyType = familyType;
			}
			// Add in the family to the location
			current.families.Add(locationFamily);
		}

		// Find out what partitions each location can contain
		DataTable dt_location_partitions = this.PullDataFromView("vwPlacesLocationsPartitions");
		foreach (DataRow locationPartitionData in dt_location_partitions.Rows)
		{
			int partitionId = Convert.ToInt32(locationPartitionData["partition_id"]);
			PartitionTemplate pt;
			// This view is not filtered by package. Rows whose partition or location was not
			// registered, for instance ones from inactive packages, are skipped by these
			// TryGetValue checks.
			if (places.PartitionIDLookup.TryGetValue(partitionId, out pt))
			{
				int locationId = System.Convert.ToInt32(locationPartitionData["location_id"]);
				LocationTemplate lt;
				if (places.LocationIDLookup.TryGetValue(locationId, out lt))
				{
					PlacesTemplateManager.PartitionForms pft = (PlacesTemplateManager.PartitionForms)Enum.Parse(typeof(PlacesTemplateManager.PartitionForms), (string)locationPartitionData["partition_type_name"], true);
					// The form lookup is indexed directly. partition_type_name must therefore name
					// a form that InitialisePartitions has already registered.
					PartitionForm pf = places.PartitionFormTypeLookup[pft];

					int weight = System.Convert.ToInt32(locationPartitionData["weight"]);
					int min_partitions = System.Convert.ToInt32(locationPartitionData["min_partitions"]);
					int max_partitions = System.Convert.ToInt32(locationPartitionData["max_partitions"]);
					lt.RegisterPartitionRule(pt, pf, weight, min_partitions, max_partitions);
				}
			}
		}

		DataTable dt_crew_ranks = this.PullDataFromView("vwPlacesCrewRanks");
		foreach (DataRow rankData in dt_crew_ranks.Rows)
		{
			CrewRank rank = new CrewRank();
			// Fine to do this if they're in a single table
			rank.id = Convert.ToInt32(rankData["rank_id"]);
			rank.name = (string)rankData["name"];
			rank.desc = (string)rankData["desc"];
			rank.minCrewSizeRequired = Convert.ToInt32(rankData["min_crew_size_required"]);
			rank.maxSubordinates = Convert.ToInt32(rankData["max_subordinates"]);

			places.CrewRanks.Add(rank.id, rank);
		}

		DataTable dt_crew_ranks_hierarchy = this.PullDataFromView("vwPlacesCrewRanksHierarchy");
		foreach (DataRow rankHierarchyData in dt_crew_ranks_hierarchy.Rows)
		{
			// All ranks are loaded in the pass above before any are linked. That way each rank's
			// reports_to id can point at any rank, whatever the row order.
			CrewRank rankFind = places.CrewRanks[Convert.ToInt32(rankHierarchyData["rank_id"])];
			CrewRank rankFindParent = places.CrewRanks[Convert.ToInt32(rankHierarchyData["reports_to"])];
			rankFind.reportsTo = rankFindParent;
		}

		DataTable dt_crew_branches = this.PullDataFromView("vwPlacesCrewBranches");
		foreach (DataRow branchData in dt_crew_branches.Rows)
		{
			CrewBranch branch = new CrewBranch();
			branch.id = Convert.ToInt32(branchData["id"]);
			branch.name = (string)branchData["name"];
			branch.desc = (string)branchData["desc"];
			branch.layoutProgression = Convert.ToInt32(branchData["layout_progression"]);

			places.CrewBranches.Add(branch.id, branch);
		}

		DataTable dt_crew_branches_ranks = this.PullDataFromView("vwPlacesCrewBranchRanks");
		foreach (DataRow branchRankData in dt_crew_branches_ranks.Rows)
		{
			// Ranks, branches and partitions must all be loaded by this point, since this pass and
			// the next one index CrewRanks, CrewBranches and PartitionIDLookup directly by id.
			CrewRank rank = places.CrewRanks[Convert.ToInt32(branchRankData["rank"])];
			CrewBranch branch = places.CrewBranches[Convert.ToInt32(branchRankData["branch"])];
			rank.appropriateBranches.Add(branch);
		}

		DataTable dt_partition_branches = this.PullDataFromView("vwPlacesPartitionBranches");
		foreach (DataRow branchPartitionData in dt_partition_branches.Rows)
		{
			CrewBranch branch = places.CrewBranches[Convert.ToInt32(branchPartitionData["branch"])];
			PartitionTemplate pt = places.PartitionIDLookup[Convert.ToInt32(branchPartitionData["partition"])];
			pt.crewBranchWeight.Add(branch, Convert.ToInt32(branchPartitionData["weight"]));
		}
	}

	public void InitialiseSectors()
	{
		// Sectors are filtered to active packages. The link view below is read in full, and only
		// rows whose location and sector are both registered become location rules.
		DataTable dt_sectors = this.PullDataFromView("vwPlacesSectors", this.activePackages, "package");
		foreach (DataRow sectorData in dt_sectors.Rows)
		{
			SectorTemplate sector = new SectorTemplate();
			sector.id = Convert.ToInt32(sectorData["id"]);
			sector.name = (string)sectorData["name"];
			sector.desc = (string)sectorData["desc"];
			places.RegisterTemplate(sector);
		}

		DataTable dt_sector_locations = this.PullDataFromView("vwPlacesSectorsLocations");
		foreach (DataRow sectorLocationData in dt_sector_locations.Rows)
		{
			int locationId = System.Convert.ToInt32(sectorLocationData["location_id"]);
			LocationTemplate lt;
			if (places.LocationIDLookup.TryGetValue(locationId, out lt))
			{
				int sectorId = Convert.ToInt32(sectorLocationData["sector_id"]);
				SectorTemplate st;
				if (places.SectorIDLookup.TryGetValue(sectorId, out st))
				{
					st.RegisterLocationRule(lt, Convert.ToInt32(sectorLocationData["weight"]));
				}
			}
		}
	}


	public void InitialiseDomains()
	{
		// Domains follow the same pattern as sectors. They are filtered by package, and a
		// domain-sector link is registered only when both ids resolve, with the row's weight.
		DataTable dt_domains = this.PullDataFromView("vwPlacesDomains", this.activePackages, "package");
		foreach (DataRow domainData in dt_domains.Rows)
		{
			DomainTemplate domain = new DomainTemplate();
			domain.id = Convert.ToInt32(domainData["id"]);
			domain.name = (string)domainData["name"];
			domain.desc = (string)domainData["desc"];
			places.RegisterTemplate(domain);
		}

		DataTable dt_domains_sectors = this.PullDataFromView("vwPlacesDomainsSectors");
		foreach (DataRow domainSectorData in dt_domains_sectors.Rows)
		{
			int domainId = Convert.ToInt32(domainSectorData["domain_id"]);
			DomainTemplate dt;
			if (places.DomainIDLookup.TryGetValue(domainId, out dt))
			{
				int sectorId = Convert.ToInt32(domainSectorData["sector_id"]);
				SectorTemplate st;
				if (places.SectorIDLookup.TryGetValue(sectorId, out st))
				{
					dt.RegisterSectorRule(st, Convert.ToInt32(domainSectorData["weight"]));
				}
			}
		}
	}

	/// <summary>
	/// Meant to be called after loading finishes, when DoWork has left con open on the core
	/// database. It reopens con if it has been closed since then. Each row produces a new
	/// PartitionTemplate built from the row's own columns, not one taken from PartitionIDLookup.
	/// </summary>
	public HashSet<PartitionTemplate> GetConnectionTemplates(int location_id)
	{
		HashSet<PartitionTemplate> ret = new HashSet<PartitionTemplate>();

		// The shared con is kept open and not disposed, so later calls can use it again.
		{
			if (con.State != ConnectionState.Open)
				con.Open();
			using (SQLiteCommand command = con.CreateCommand())
			{
				// The active package IDs are bound one parameter each in an IN list, so each is
				// matched separately against partition_package_id.
				command.CommandText = "select * from vwTemplateLocationPartitionsConnections WHERE location_id = @location_id AND (partition_package_id IN (" + LocationTemplateBuilder.AddPackageIdParameters(command, activePackages) + "))";
				command.Parameters.AddWithValue("location_id", location_id);

				using (DataTable dt = new DataTable())
				{
					using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
					{
						adapter.Fill(dt);
						foreach (DataRow templateRoomData in dt.Rows)
						{
							ret.Add(this.GetPartitionTemplate(templateRoomData));
						}
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Builds a template from the connection view's partition and layout columns, including width
	/// and height. important defaults to false, and GetConnectionTemplates never passes it.
	/// </summary>
	private PartitionTemplate GetPartitionTemplate(DataRow partitionData, bool important = false)
	{
		PartitionTemplate ret = new PartitionTemplate()
		{
			id = Convert.ToInt32(partitionData["partition_id"]),
			name = (string)partitionData["partition_name"],
			desc = (string)partitionData["partition_desc"],
			important = important,
			layoutId = Convert.ToInt32(partitionData["layout_id"]),
			layoutName = (string)partitionData["layout_name"],
			width = Convert.ToInt32(partitionData["partition_width"]),
			height = Convert.ToInt32(partitionData["partition_height"]),
		};

		return ret;
	}
}

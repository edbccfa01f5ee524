using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using DamageMethods = ArtifactTemplateManager.DamageMethods;
using DamageEffects = ArtifactTemplateManager.DamageEffects;
using DetectionTypes = ArtifactTemplateManager.DetectionTypes;
#region Alien Agents |

/// <summary>
/// KnowledgeMirror for Alien Agents. Reveal the height and culture of the Species. Ship's log of the AlienShip that calls the shots. Reveal personal information.
/// </summary>
public class AlienAgentMirror : Mirror, IKnowledgeMirror {
	private AlienAgentGameModel referenceModel;
	
	private string _crewLog;

	/// <summary>
	/// The Species, but nothing more. The color of the Uniform and Skin tells everything else.
	/// </summary>
	public AgentTemplate Species { get { return (knownProps.Contains(GetType().GetProperty("Species")) && ((AlienSpeciesMirror)referenceModel.template.Knowledge).SpeciesName != null) ? referenceModel.template : null; } }

	/// <summary>
	/// The official log for crews acting independently. Most lack this because they answer to an AlienShip.
	/// </summary>
	public string CrewLog { get {
			if (knownProps.Contains(GetType().GetProperty("CrewLog"))) {
				// If the crew member is not in charge and has no CrewLog, _crewLog stays null, so
				// the property returns null even though it is known.
				if (_crewLog == null) {
					StringBuilder sb = new StringBuilder();
					// A crew member whose rank reports to itself is treated as the one in charge.
					// It shows the mission's ship log instead of a personal log. If that ship log
					// is still hidden, null is cached, so this branch runs again on the next read.
					if (referenceModel.Rank.reportsTo == referenceModel.Rank) {
						_crewLog = referenceModel.AssignedTo.CampaignMission.Knowledge.ShipLog;
					} else if (referenceModel.CrewLog != null) {
						// Each entry renders as "[yyyy.MM.dd HH:mm] text" followed by a blank
						// line. Only entries returned by GetDiscoveredLog are included.
						foreach (KeyValuePair<DateTime, string> logEntry in referenceModel.CrewLog.GetDiscoveredLog) {
							sb.AppendFormat("[{0}] {1}\n\n", logEntry.Key.ToString("yyyy.MM.dd HH:mm"), logEntry.Value);
						}
						// Once built, the text is cached and never rebuilt. Log entries discovered
						// after the first read will not show up in this text.
						_crewLog = sb.ToString();
					}
				}
				return _crewLog;
			} else {
				return null;
			}
		} 
	}
	
	
	/// <summary>
	/// Basic alien name
	/// </summary>
	public string AgentName { get { return (knownProps.Contains(GetType().GetProperty("AgentName"))) ? referenceModel.SecondNameAndRank : null; } }
	
	/// <summary>
	/// Male, Female, Other. Revealed mostly for puns.
	/// </summary>
	public string Gender { get { return (knownProps.Contains(GetType().GetProperty("Gender"))) ? referenceModel.gender.ToString() : null; } }
    
    /// <summary>
	 /// Their standing with other alien crews
	 /// </summary>
    public Dictionary<AgentGameModel, int> Relationships { get { return (knownProps.Contains(GetType().GetProperty("Relationships"))) ? referenceModel.Relationships : null; } }
	
	/// <summary>
	/// A number representing how surprised people will be at this persona's age
	/// </summary>
	public int Age { get { return (knownProps.Contains(GetType().GetProperty("Age"))) ? referenceModel.age : -1; } }
	
	/// <summary>
	/// The branch of service: Science, Medical, Command, Tactical, Operations
	/// </summary>
	public string Branch { get { return (knownProps.Contains(GetType().GetProperty("Branch"))) ? referenceModel.Branch.name : null; } }
	
	/// <summary>
	/// The alien ship, outpost, or fighter that gives them orders
	/// </summary>
	public AlienAgentGameModel ReportsTo { get { return (knownProps.Contains(GetType().GetProperty("ReportsTo"))) ? referenceModel.ReportingTo : null; } }
	
	/// <summary>
	/// While on a mission, they are attached to an AlienShip/AlienOutpost/AlienFighter
	/// </summary>
	public LocationGameModel AssignedTo { get { return (knownProps.Contains(GetType().GetProperty("AssignedTo"))) ? referenceModel.AssignedTo : null; } }
	
	/// <summary>
	/// The species has a unique inventory that doesn't include items found on dead aliens. If you do find alien gear, you could blame the Management or it could be ancient and outdated.
	/// </summary>
	public HashSet<ArtifactGameModel> Inventory { get { return (knownProps.Contains(GetType().GetProperty("Inventory"))) ? referenceModel.inventory : null; } }
	
	/// <summary>
	/// How the alien died. Cause of death doesn't directly give an indication of attitude toward the Deadnaut crew because its a testament to their combat ability in a multi-species group.
	/// </summary>
	public string HowDied { get { return (knownProps.Contains(GetType().GetProperty("HowDied"))) ? referenceModel.HowDied : null; } }

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="model"></param>
	public AlienAgentMirror(AlienAgentGameModel model, KnowledgeManager km) {
		// Every readable property starts with weight 10, so alien agent facts are all equally
		// likely to come up. The order is shuffled once per instance, so each alien can reveal its
		// facts in a different order.
		foreach (PropertyInfo info in typeof(AlienAgentMirror).GetProperties().Where(p => p.CanRead).Shuffle()) { knowables.Add(info, 10); }
		// AgentName is set as the initial property, so ToString has a name to return as soon as it
		// is known.
		initialProp = typeof(AlienAgentMirror).GetProperty("AgentName");
		referenceModel = model;
		KnowledgeManager = km;
	}
	
	/// <summary>
	/// Completely unnecessary, but cool.
	/// </summary>
	/// <returns>The agent's name</returns>
	public override string ToString() {
		// Returns null until AgentName is known.
		return AgentName;
	}

}

/// <summary>
/// The KnowledgeMirror for Alien Species.
/// </summary>
public class AlienSpeciesMirror : Mirror, IKnowledgeMirror {
	private AgentTemplate referenceModel;
	
	private string _cultureDescription;
	
	/// <summary>
	/// "The violence of the Straight Razor Empire", "The spiritual solidarity of the Duct Tape Republic"
	/// </summary>
	public string SpeciesName { get { return (knownProps.Contains(GetType().GetProperty("SpeciesName"))) ? referenceModel.name : null; } }
	
	/// <summary>
	/// Description of the species adds flavor and reveals the average height of an alien so you don't need to dock points for individual height to compensate for evolutionary differences
	/// </summary>
	public string CultureDescription { get { 
			if (knownProps.Contains(GetType().GetProperty("CultureDescription"))) {
				// The description is cached on first read. After that, changes to
				// referenceModel.desc are not reflected.
				if (_cultureDescription == null) {
					_cultureDescription = referenceModel.desc;
				}
				return _cultureDescription;
			} else {
				return null;
			}
		} }
	
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="model"></param>
	public AlienSpeciesMirror(AgentTemplate model, KnowledgeManager km) {
		// Species facts start with weight 0, unlike the weight 10 that alien agents get.
		foreach (PropertyInfo info in typeof(AlienSpeciesMirror).GetProperties().Where(p => p.CanRead).Shuffle()) { knowables.Add(info, 0); }
		referenceModel = model;
		KnowledgeManager = km;
	}
}

#endregion


#region Clues |

/// <summary>
/// When discovered, link to the Species' Logbook
/// </summary>
public class BridgeClue : IClue {
	
    /// <summary>
    /// Reference to the KnowledgeManager
    /// </summary>
    public KnowledgeManager KM { get; set; }
	
    /// <summary>
    /// Which Artifact contains this clue
    /// </summary>
    public ArtifactGameModel AttachedTo { get; set; }
	
    /// <summary>
    /// How hard the Knowledge roll is to discover
    /// </summary>
    public int Difficulty { get; set; }

    #region Constructors |

    /// <summary>
    /// Creates a new BridgeClue
    /// </summary>
    public BridgeClue(KnowledgeManager km) {
        KM = km;
    }
    #endregion
	
    /// <summary>
    /// Get a bonus to the knowledge check and grant access to the Alien Log
    /// </summary>
    /// <param name="discoveredBy">The Agent</param>
    /// <param name="bonus">The modifier from the Agent's Knowledge stat (not considering focus)</param>
    /// <returns>True if successfully. False if already discovered.</returns>
    public bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus) {
        // The bonus is ignored. This overload only forwards to the PropertyInfo version.
        return Discover(discoveredBy);
    }

    /// <summary>
    /// Get a bonus to the knowledge check and grant access to the Alien Log
    /// </summary>
    /// <param name="discoveredBy">The Agent</param>
    /// <param name="prop"></param>
    /// <returns>True if successfully. False if already discovered.</returns>
    public bool Discover(DeadnautAgentGameEntity discoveredBy, PropertyInfo prop = null) {
		
		//produce a generic message with the ship log. In this case, its seen by the core crew over the ship's speakers
		LocationGameModel currentLocation = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
		MissionMirror mission = currentLocation.CampaignMission.Knowledge;
        // First throws if no crew member at this location has a rank that reports to itself. That
        // leader's facts are all revealed before the ship log is set, even if setting the log then
        // fails.
        currentLocation.Crew.First(c => c.Rank.reportsTo == c.Rank).Knowledge.SetKnownAll();

        // A false result leaves the clue attached to the artifact, so it can be discovered again
        // later.
        bool success = mission.SetKnown(discoveredBy, "ShipLog");

        if(success == true) {
            AttachedTo.RemoveClue(this);
			
            if (discoveredBy != null) {
                discoveredBy.Say("Downloading Ship's log");
            }
        } 
        return success;
	}
}

/// <summary>
/// When discovered, reveal the Corpses diary
/// </summary>
public class CrewClue : IClue {
	
    /// <summary>
    /// Reference to the KnowledgeManager
    /// </summary>
    public KnowledgeManager KM { get; set; }
	
    /// <summary>
    /// Which Artifact contains this clue
    /// </summary>
    public ArtifactGameModel AttachedTo { get; set; }
	
    /// <summary>
    /// How hard the Knowledge roll is to discover
    /// </summary>
    public int Difficulty { get; set; }

    #region Constructors |

    /// <summary>
    /// Creates a new CrewClue
    /// </summary>
    public CrewClue(KnowledgeManager km) {
        KM = km;
    }
    #endregion
	
    /// <summary>
    /// Get a bonus to the knowledge check and reveal the Crew's private log
    /// </summary>
    /// <param name="discoveredBy">The Agent</param>
    /// <param name="bonus">The modifier from the Agent's Knowledge stat (not considering focus)</param>
    /// <returns>True if successfully revealed the crew log. False if already discovered.</returns>
    public bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus) {
        return Discover(discoveredBy);
    }

    /// <summary>
    /// Get a bonus to the knowledge check and reveal the Crew's private log
    /// </summary>
    /// <param name="discoveredBy">The Agent</param>
    /// <param name="prop"></param>
    /// <returns>True if successfully revealed the crew log. False if already discovered.</returns>
    public bool Discover(DeadnautAgentGameEntity discoveredBy, PropertyInfo prop = null) {
		
		// The cast assumes the artifact's corpse is an alien agent. Any other model type throws
		// InvalidCastException.
		AlienAgentGameModel crew = (AlienAgentGameModel)AttachedTo.GetCorpseReference();
		AlienAgentMirror mirror = crew.Knowledge;
		
		bool success = true;
		// The result of SetKnownAll is not checked. success is always true, so the clue is always
		// removed.
		mirror.SetKnownAll(discoveredBy, "CrewLog");
		
		if(success == true) {
		
			AttachedTo.RemoveClue(this);
			if (discoveredBy != null) {
				discoveredBy.Say(ChatType.CORPSE_INVESTIGATED, (AlienAgentGameModel)AttachedTo.GetCorpseReference());
				// The investigation is counted only when an agent made the discovery. Discoveries
				// with a null agent are not counted.
				DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(discoveredBy.GetGameModel<AgentGameModel>(), StatTracker.Stats.CORPSES_INVESTIGATED, 1);
			}
		}
		return success;
	}
}

/// <summary>
/// When discovered, a technical trick will loot a new Artifact and let you make the deal here and now
/// </summary>
public class LootClue : IClue {
	
    /// <summary>
    /// Reference to the KnowledgeManager
    /// </summary>
    public KnowledgeManager KM { get; set; }
	
    /// <summary>
    /// Which Artifact contains this clue
    /// </summary>
    public ArtifactGameModel AttachedTo { get; set; }
	
    /// <summary>
    /// How hard the Knowledge roll is to discover
    /// </summary>
    public int Difficulty { get; set; }

    #region Constructors |

    /// <summary>
    /// Creates a new LootClue
    /// </summary>
    public LootClue(KnowledgeManager km) {
        KM = km;
    }
    #endregion
	
    /// <summary>
    /// Get a bonus to the knowledge check and loot a new Artifact
    /// </summary>
    /// <param name="discoveredBy">The Agent</param>
    /// <param name="bonus">The modifier from the Agent's Knowledge stat (not considering focus)</param>
    /// <returns>True if successfully looted. False if already discovered.</returns>
    public bool Discover(DeadnautAgentGameEntity discoveredBy, int bonus) {
        return Discover(discoveredBy);
    }

    /// <summary>
    /// Get a bonus to the knowledge check and loot a new Artifact
    /// </summary>
    /// <param name="discoveredBy">The Agent</param>
    /// <param name="prop"></param>
    /// <returns>True if successfully looted. False if already discovered.</returns>
    public bool Discover(DeadnautAgentGameEntity discoveredBy, PropertyInfo prop = null) {
		
		// Normally this is meaningless, Weapon is the only concern. Chose from 4 random technical options (Sensors, Cloak, Shield, Field), inject alien penetration/effect
		
		LocationGameModel currentLocation = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
		// First throws if this artifact is not among the location's positioned artifacts.
		UnityEngine.Point lootPoint = currentLocation.ArtifactPositions.First(kvp => kvp.Value == AttachedTo).Key;
		PlacesTemplateManager.PartitionTypes partitionType = currentLocation.PointsToPartitions[lootPoint].partitionTemplate.partitionType;
		List<ArtifactTemplateManager.AttachmentTypes> lootSelection;
		if(LocationBuilder.FurnitureGenerator.LootRooms.TryGetValue(partitionType, out lootSelection) == false) {
			// Loot clues may only sit in partition types listed in LootRooms. Any other partition
			// is an error, not a silent skip.
			throw new Exception(string.Format("Found loot clue in partition type {0} but this isn't a valid loot room", partitionType));
		}
		ArtifactTemplateManager.AttachmentTypes selectedType = lootSelection.Random();
		ArtifactGameModel newSchematic = null;
		
		// Only levels 1 to 3 are matched. Any other level keeps LOW. At level 2 the quality is a
		// 50/50 choice between LOW and MED.
		MarketManager.Quality quality = MarketManager.Quality.LOW;
		if (currentLocation.CampaignMission.Level == 1) {
			quality = MarketManager.Quality.LOW;
		} else if (currentLocation.CampaignMission.Level == 2) {
			quality = Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED;
		} else if (currentLocation.CampaignMission.Level == 3) {
			quality = MarketManager.Quality.MED;
		}
		
		switch (selectedType) {
			case ArtifactTemplateManager.AttachmentTypes.WEAPONS:
				// On a d6, a roll of 5 or 6 (a 2 in 6 chance) gives a trap instead of a weapon.
				if(Dice.RollD6() >= 5) {
					// Each TryGetMarketItem call passes 5 along with its generator lambda. If no
					// item is produced, newSchematic stays null and the corrupted-schematic
					// message is shown.
					newSchematic = KM.TryGetMarketItem(() => { return MarketManager.GenerateNewTrap(quality); }, 5);
				} else {
					DamageMethods? penetration = null;
					DamageEffects? effect = null;
					if(currentLocation.Enemies.Any()) {
						KeyValuePair<EnemyAgentGameModel, UnityEngine.Point> randomEnemy = currentLocation.Enemies.Random();
						EnemyAgentGameEntity enemy = EntityManager.ModelToEntity<EnemyAgentGameEntity>(randomEnemy.Key);
						if(enemy != null) {
							var penetrations = enemy.GetPenetrationResistances();
							if(penetrations.Any()) {
								// Ordering ascending by value picks the lowest resistance, so the
								// weapon targets what this enemy resists least. The shuffle first
								// makes ties break at random instead of always by enumeration
								// order.
								var greatestPenetration = penetrations.Shuffle().OrderBy(kvp => kvp.Value).First();
								penetration = greatestPenetration.Key;
							}
							var effects = enemy.GetDamageResistances();
							if(effects.Any()) {
								var greatestEffect = effects.Shuffle().OrderBy(kvp => kvp.Value).First();
								effect = greatestEffect.Key;
							}
						}
					}
					
					// If there are no enemies, no matching entity, or an empty resistance list,
					// the fallback is a random value. NEUTRAL is excluded only for the effect.
					if(penetration == null) penetration = ((DamageMethods[])Enum.GetValues(typeof(DamageMethods))).Random();
					if(effect == null) effect = ((DamageEffects[])Enum.GetValues(typeof(DamageEffects))).Where(e => e != DamageEffects.BASE).Random();
					
					// Only ballistic weapons pass a random value for the last argument. All other
					// penetration types always pass true.
					if(penetration == DamageMethods.BALLISTIC) {
						newSchematic = KM.TryGetMarketItem(() => { return MarketManager.GenerateNewWeapon(penetration.Value, effect.Value, quality, Coin.Toss()); }, 5);
					} else {
						newSchematic = KM.TryGetMarketItem(() => { return MarketManager.GenerateNewWeapon(penetration.Value, effect.Value, quality, true); }, 5);
					}
				}
				break;
			case ArtifactTemplateManager.AttachmentTypes.DEFENSE:
				if(Coin.Toss()) {
					newSchematic = KM.TryGetMarketItem(() => {
						// Each of the two damage types is left null on its own coin toss, so the
						// item may have neither, one, or both.
						DamageMethods? penetrationType = Coin.Toss() ? EnumExtensions.RandomEnum<DamageMethods>() /* hahahaha */ : null;
						DamageEffects? effectType = Coin.Toss() ? EnumExtensions.RandomEnum<DamageEffects>() /* hahahaha */ : null;
						return MarketManager.GenerateNewShield(penetrationType, effectType, quality); }
					, 5);
				} else {
					newSchematic = KM.TryGetMarketItem(() => {
						DamageMethods? penetrationType = Coin.Toss() ? EnumExtensions.RandomEnum<DamageMethods>() /* hahahaha */ : null;
						DamageEffects? effectType = Coin.Toss() ? EnumExtensions.RandomEnum<DamageEffects>() /* hahahaha */ : null;
						return MarketManager.GenerateNewField(penetrationType, effectType, quality); }
					, 5);
				}
				break;
			case ArtifactTemplateManager.AttachmentTypes.SENSORS:
				if(Coin.Toss()) {
					newSchematic = KM.TryGetMarketItem(() => { 
						DetectionTypes? detectionDirection = Coin.Toss() ? EnumExtensions.RandomEnum<DetectionTypes>() : null;
						DetectionTypes? passiveScanType = Coin.Toss() ? EnumExtensions.RandomEnum<DetectionTypes>() : null;
						return MarketManager.GenerateNewSensor(detectionDirection, passiveScanType, quality, Coin.Toss()); 
					}, 5);
				} else {
					newSchematic = KM.TryGetMarketItem(() => { 
						DetectionTypes? detectionDirection = Coin.Toss() ? EnumExtensions.RandomEnum<DetectionTypes>() : null;
						DetectionTypes? passiveScanType = Coin.Toss() ? EnumExtensions.RandomEnum<DetectionTypes>() : null;
						return MarketManager.GenerateNewCloak(detectionDirection, passiveScanType, quality); }
					, 5);
				}
				break;
			case ArtifactTemplateManager.AttachmentTypes.TECH:
				newSchematic = KM.TryGetMarketItem(() => { return MarketManager.GenerateNewHackTool(null, quality); }, 5);
				break;
		}
		
		// The clue is removed whether or not a schematic was produced, so a corrupted result
		// cannot be rerolled. This method always returns true.
		AttachedTo.RemoveClue(this);
		
		// The schematic is added to the market only when an agent made the discovery. With a null
		// agent, the generated item is dropped.
		if(discoveredBy != null) {
		
			if (newSchematic == null) {
				discoveredBy.Say("Found a schematic, but it's corrupted. ");
			} else {
				discoveredBy.Say("Found a schematic: " + newSchematic.name + ". Adding to the library");
				// The cost is set to 0 before the purchase, so taking the schematic costs nothing.
				// It is added to the market first, so the purchase can find it there.
				newSchematic.baseCost = 0;
				KM.AddItemToMarket(newSchematic);
				KM.PurchaseItem(newSchematic);
			}
		}
		return true;
	}
}
#endregion


#region Enemy Agents |

/// <summary>
/// Normal mirror for an alien enemy.
/// </summary>
public class EnemyAgentMirror : Mirror, IKnowledgeMirror {
	private EnemyAgentGameModel referenceModel;
	
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="model"></param>
	public EnemyAgentMirror(EnemyAgentGameModel model, KnowledgeManager km) {
		// Weight 0, as for species. Since this class declares no public properties of its own,
		// only the readable ones it inherits from Mirror are added here.
		foreach (PropertyInfo info in typeof(EnemyAgentMirror).GetProperties().Where(p => p.CanRead).Shuffle()) { knowables.Add(info, 0); }
		referenceModel = model;
		KnowledgeManager = km;
	}
}
#endregion

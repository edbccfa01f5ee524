/*
 * Tracks the player's knowledge score and what it is spent on. Each registered game object gets a
 * mirror, stored in a dictionary for its kind. BuildScoreCache sums the mirrors' scores per mirror
 * type into earned, and the Arsenal's purchase prices give spent. KnowledgeAvailable adds
 * incidental points to earned and subtracts spent, the cloning bill and siphoned amounts. Market
 * generation fills the Market according to mission level, TryGetMarketItem rejects names already
 * offered or owned, and PurchaseItem and UndoPurchaseItem move items between Market and Arsenal at
 * their stored prices. Register must run for an object before GetKnowledge or the score sums can
 * see it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds a listing of what the player knows about anything in the game, from enemies to locations to agents to items. 
/// An abstract/screenscale variable.  Things are known, discovered, seen.   It is not directly assigned to an agent. 
/// The top Manager Knowledge Manager (because we need something known at a higher order organisation for campaign persistence) 
///  -- also holds the Market etc. to cyrstallise that knowledge.
/// </summary>
public class KnowledgeManager
{
    public long dbRef = -1;

    /// <summary>
    /// Each dictionary maps a game object to the mirror Register created for it. The same mirror is
    /// also stored on the object's Knowledge property, so both sides refer to one instance.
    /// </summary>
    public Dictionary<AgentTemplate, AlienSpeciesMirror> AlienSpeciesKnowledge = new Dictionary<AgentTemplate, AlienSpeciesMirror>();
    public Dictionary<AgentTemplate, EnemySpeciesMirror> EnemySpeciesKnowledge = new Dictionary<AgentTemplate, EnemySpeciesMirror>();
    public Dictionary<EnemyAgentGameModel, EnemyAgentMirror> EnemyAgentIndividuals = new Dictionary<EnemyAgentGameModel, EnemyAgentMirror>();
    public Dictionary<AlienAgentGameModel, AlienAgentMirror> HostAgentIndividuals = new Dictionary<AlienAgentGameModel, AlienAgentMirror>();
    public Dictionary<LocationGameModel, LocationMirror> Locations = new Dictionary<LocationGameModel, LocationMirror>();
    public Dictionary<PartitionGameModel, PartitionMirror> Partitions = new Dictionary<PartitionGameModel, PartitionMirror>();
    public Dictionary<Mission, MissionMirror> Missions = new Dictionary<Mission, MissionMirror>();

    /// <summary>
    /// Arsenal holds owned items with the price paid, and Market holds offered items with the price
    /// fixed when they were added. PurchaseItem and UndoPurchaseItem move an item between them at
    /// its stored price, and both recompute spent as the sum of Arsenal's values.
    /// </summary>
    private Dictionary<ArtifactGameModel, int> Arsenal = new Dictionary<ArtifactGameModel, int>();
    private Dictionary<ArtifactGameModel, int> Market = new Dictionary<ArtifactGameModel, int>();

    /// <summary>
    /// Total score per mirror type. After BuildScoreCache its keys are the seven mirror types,
    /// which EarnKnowledge relies on when indexing.
    /// </summary>
    private Dictionary<Type, int> _scoreCache = new Dictionary<Type, int>();

    private int earned = 0;
    private int spent = 0;
    private int _siphoned = 0;
    public int _incidentalKnowledge = 0;
    private int _cloningBill = 0;

    /// <summary>
    /// Knowledge charged for each successful Mutate call, added to _cloningBill every time.
    /// </summary>
    private static int cloneCost = 3000;


    private StatTracker _statTracker;
    /// <summary>
    /// Throws rather than returning null, so AssignStatTracker must have been called before
    /// anything reads this.
    /// </summary>
    public StatTracker StatTracker
    {
        get
        {
            if (_statTracker == null)
            {
                throw new System.Exception("No stat tracker found; must assign to Knowledge Manager with existing deadnaut crew");
            }
            return _statTracker;
        }
    }

    public static int CloneCost
    {
        get
        {
            return cloneCost;
        }
    }

    public int KnowledgeEarned
    {
        get
        {
            return earned;
        }
    }

    public int KnowledgeSpent
    {
        get
        {
            return spent;
        }
    }

    public int Siphoned
    {
        get
        {
            return _siphoned;
        }
    }

    public int IncidentalKnowledge
    {
        get
        {
            return _incidentalKnowledge;
        }
    }

    public int CloningBill
    {
        get
        {
            return _cloningBill;
        }
    }

    /// <summary>
    /// Worked example: earned 1000, incidental 200, spent 400, cloning bill 0 and siphoned 100 give
    /// 1200 - 500 = 700. Nothing clamps the result, so it goes negative if SetSiphoned or
    /// CreateCloningBillWithBalance set totals larger than the gains.
    /// </summary>
    public int KnowledgeAvailable
    {
        get
        {
            return earned + IncidentalKnowledge - (spent + CloningBill + _siphoned);
        }
    }

    /// <summary>
    /// BuildScoreCache runs first, so earned and spent hold current sums before any purchase is
    /// checked against KnowledgeAvailable. Each artifact the deadnaut template can access is listed
    /// at cost modifier 0 and then bought. PurchaseItem moves it into the Arsenal only when its
    /// stored price is covered; otherwise it stays on the Market.
    /// </summary>
    public KnowledgeManager(bool loadStartingEquipment = true)
    {
        // loadStartingEquipment = false for testing
        BuildScoreCache();
        if (loadStartingEquipment)
        {
            foreach(ArtifactGameModel model in Singleton<RootTemplateManager>.Instance.agents.DeadnautTemplate.accessibleArtifacts.Keys)
            {
                AddItemToMarket(model, 0f);
                PurchaseItem(model); // this is a bit drastic but also sensible.
            }
        }
    }

    public void AssignStatTracker(StatTracker statTracker)
    {
        _statTracker = statTracker;
    }

    public void ForceSetKnownAll()
    {
        // Useful for debug, such as map generator test.

        AlienSpeciesKnowledge.Values.ForEach(m => m.SetKnownAll());
        EnemySpeciesKnowledge.Values.ForEach(m => m.SetKnownAll());
        EnemyAgentIndividuals.Values.ForEach(m => m.SetKnownAll());
        HostAgentIndividuals.Values.ForEach(m => m.SetKnownAll());
        Locations.Values.ForEach(m => m.SetKnownAll());
        Partitions.Values.ForEach(m => m.SetKnownAll());
        Missions.Values.ForEach(m => m.SetKnownAll());
    }

    /// <summary>
    /// Order matters here. On level 1 all alien species are revealed first, then the mission's own
    /// knowledge, then optionally its location. The cache rebuild comes last so earned reflects
    /// every reveal. With initialiseLocation true the cache is rebuilt twice, once inside
    /// InitialiseLocation.
    /// </summary>
    public void InitialiseMission(Mission mission, bool initialiseLocation)
    {
        if (mission.Level == 1)
        {
            InitialiseCampaignKnowledge();
        }
        mission.Knowledge.SetKnownAll(exclusions: new string[] { "ShipLog" }); // we don't want to reveal ship logs

        if (initialiseLocation)
        {
            InitialiseLocation(mission.Location);
        }
        BuildScoreCache();
    }

    /// <summary>
    /// Both checks throw before SetKnownAll is reached, so a location without a mirror is reported
    /// by name rather than failing on a null reference. The rebuild at the end makes the revealed
    /// location count toward earned.
    /// </summary>
    public void InitialiseLocation(LocationGameModel loc)
    {
        if (loc == null)
        {
            throw new System.Exception("Can't initialise mission, location is null");
        }
        if (loc.Knowledge == null)
        {
            throw new System.Exception("Can't initialise mission, location's mirror is null");
        }
        loc.Knowledge.SetKnownAll();
        BuildScoreCache();
    }

    private void InitialiseCampaignKnowledge()
    {
        AlienSpeciesKnowledge.Values.ForEach(m => m.SetKnownAll());
    }

    public List<AlienSpeciesMirror> GetAlienSpeciesKnowledge()
    {
        return AlienSpeciesKnowledge.Values.ToList();
    }

    /// <summary>
    /// Returns one entry per registered location, listing the mirror held on each crew member's
    /// Knowledge. Crew members are read from the location itself, not from HostAgentIndividuals.
    /// </summary>
    public Dictionary<LocationGameModel, List<AlienAgentMirror>> GetAliensCrewKnowledge()
    {
        return Locations.Select(loc => new { location = loc.Key, crew = loc.Key.Crew.Select(c => c.Knowledge).ToList() }).ToDictionary(l => l.location, l => l.crew);
    }

    public List<LocationMirror> GetLocationKnowledge()
    {
        // Sorted by campaign mission level, lowest first. OrderBy is stable, so locations sharing
        // a level keep their dictionary enumeration order.
        return this.Locations.OrderBy(
            loc => loc.Key.CampaignMission.Level
            ).Select(loc => loc.Value).ToList();
    }

    public List<EnemySpeciesMirror> GetThreatKnowledge()
    {
        return this.EnemySpeciesKnowledge.Values.ToList();
    }

    public List<EnemyAgentGameModel> GetIndividualThreats(AgentTemplate ofTemplate)
    {
        // Lists registered enemy individuals whose template equals the one given; a template with
        // no registered individuals yields an empty list.
        return this.EnemyAgentIndividuals.Keys.Where(e => e.template == ofTemplate).ToList();
    }

    public List<MissionMirror> GetMissionKnowledge()
    {
        // Missions are sorted by level, lowest first; ties keep dictionary enumeration order.
        return this.Missions.OrderBy(
           m => m.Key.Level
           ).Select(m => m.Value).ToList();
    }


    /// <summary>
    /// Adds only to _incidentalKnowledge, which sits outside the score cache, so BuildScoreCache
    /// does not reset it.
    /// </summary>
    public void ReceiveIncidentalKnowledge(int amount)
    {
        _incidentalKnowledge += amount;
    }

    /// <summary>
    /// Runs only when more than 500 is available. The ceiling is the smaller of 500 and percent of
    /// the available amount, and the siphon is drawn between half that ceiling and the ceiling,
    /// then truncated. With 4000 available and the default 0.05, the ceiling is 200, so 100 to 200
    /// is siphoned. With 20000 available, 1000 is capped to 500, so 250 to 500 is siphoned. Returns
    /// true only when an amount was added.
    /// </summary>
    public bool SiphonKnowledge(float percent = 0.05f)
    {
        int costAvailable = KnowledgeAvailable;
        if (costAvailable > 500)
        {
            float siphonUpper = Mathf.Min(500f, costAvailable * percent); // a share of your available knowledge goes to your enemies.
            int siphonAmount = (int)UnityEngine.Random.Range(siphonUpper * 0.5f, siphonUpper);
            if (costAvailable - siphonAmount > 0)
            {
                _siphoned += siphonAmount;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Replaces the siphoned total outright rather than adding to it.
    /// </summary>
    public void SetSiphoned(int totalSiphoned)
    {
        _siphoned = totalSiphoned;
    }

    /// <summary>
    /// Sums every registered mirror's score for each mirror type, so a reveal made after the last
    /// rebuild is missing from earned until this runs again. spent is recomputed from the Arsenal's
    /// purchase prices in the same pass.
    /// </summary>
    public void BuildScoreCache()
    {
        _scoreCache.Clear();
        _scoreCache.Add(typeof(AlienSpeciesMirror), GetTotalKnowledge(AlienSpeciesKnowledge.Values));
        _scoreCache.Add(typeof(EnemySpeciesMirror), GetTotalKnowledge(EnemySpeciesKnowledge.Values));
        _scoreCache.Add(typeof(EnemyAgentMirror), GetTotalKnowledge(EnemyAgentIndividuals.Values));
        _scoreCache.Add(typeof(AlienAgentMirror), GetTotalKnowledge(HostAgentIndividuals.Values));
        _scoreCache.Add(typeof(LocationMirror), GetTotalKnowledge(Locations.Values));
        _scoreCache.Add(typeof(PartitionMirror), GetTotalKnowledge(Partitions.Values));
        _scoreCache.Add(typeof(MissionMirror), GetTotalKnowledge(Missions.Values));

        // Incidental knowledge is kept out of earned here, because KnowledgeAvailable adds
        // IncidentalKnowledge on top of earned. After a rebuild, incidental points count once:
        // with 1000 from mirrors and 200 incidental, earned is 1000 and available before costs is
        // 1200.
        earned = _scoreCache.Values.Sum();
        spent = Arsenal.Values.Sum();
    }

    /// <summary>
    /// Adds the bonus to both the per-type cache and earned. The type must be one of the seven
    /// mirror types BuildScoreCache adds, or the indexer throws KeyNotFoundException. A later
    /// BuildScoreCache replaces both values with sums taken from the mirrors.
    /// </summary>
    public void EarnKnowledge(Type type, int bonus)
    {
        _scoreCache[type] += bonus;
        earned += bonus;
    }

    private int GetTotalKnowledge<T>(IEnumerable<T> mirrors) where T : Mirror
    {
        return mirrors.Sum(m => m.GetKnowledgeScore());
    }

    /// <summary>
    /// Returns a new set on each call; changing it leaves the Arsenal untouched.
    /// </summary>
    public HashSet<ArtifactGameModel> GetKnownItems()
    {
        return Arsenal.Keys.ToHashSet();
    }

    public Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactGameModel>> GetKnownItemsInCategories()
    {
        return GetKnownItems().SplitIntoEquipTypes();
    }

    public HashSet<ArtifactGameModel> GetMarketItems()
    {
        return Market.Keys.ToHashSet();
    }

    public Dictionary<ArtifactTemplateManager.EquipTypes, HashSet<ArtifactGameModel>> GetMarketItemsInCategories()
    {
        return GetMarketItems().SplitIntoEquipTypes();
    }

    /// <summary>
    /// Reads the dead from the current sector's game model rather than from any state held by this
    /// class.
    /// </summary>
    public List<AgentGameModel> GetDeadDeanauts()
    {
        return SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().BringOutTheDead().ToList();
    }

    /// <summary>
    /// Requires at least CloneCost (3000) available, then mutates the deadnaut by 0.25 and bills
    /// the cost. For example, 3500 available leaves 500 afterwards. Below 3000 nothing changes and
    /// false is returned.
    /// </summary>
    public bool Mutate(DeadnautAgentGameModel dn)
    {
        if (KnowledgeAvailable >= cloneCost)
        {
            dn.Mutate(0.25f);
            _cloningBill += cloneCost;
            return true;
        }
        return false;
    }

    /// <summary>
    /// MarketManager.Initialise runs before any generation, and forceLevel overrides the current
    /// campaign mission's level. Level 1, and any level outside 2 to 4, adds nothing. Each suit
    /// round adds at most one suit, and each market round at most one item per slot, because
    /// TryGetMarketItem may return null.
    /// </summary>
    public void GenerateNewItems(int? forceLevel = null)
    {
        MarketManager.Initialise(); // Call into symbols and equip types

        int level = forceLevel ?? DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Level;
        switch (level) // Campaign mission 4, is a throwaway option, never go there. 
        {
            default:
                break;
            case 1:
                break;
            case 2:
                GenerateSuitRound(MarketManager.Quality.LOW);
                GenerateSuitRound(MarketManager.Quality.LOW);
                GenerateSuitRound(MarketManager.Quality.LOW);
                // The last suit at level 2 is LOW or MED with equal odds. The same coin pattern at
                // level 3 picks MED or HIGH.
                GenerateSuitRound(Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED);
                GenerateMarketRound(MarketManager.Quality.LOW);
                GenerateMarketRound(MarketManager.Quality.MED);
                break;
            case 3:
                GenerateSuitRound(MarketManager.Quality.MED);
                GenerateSuitRound(MarketManager.Quality.MED);
                GenerateSuitRound(Coin.Toss() ? MarketManager.Quality.MED: MarketManager.Quality.HIGH);
                GenerateMarketRound(MarketManager.Quality.MED);
                // In a partial round each slot is offered only on a coin toss, so the HIGH round
                // at level 3 adds fewer items on average than the full MED round.
                GenerateMarketRound(MarketManager.Quality.HIGH, partial: true);
                break;
            case 4:
                GenerateSuitRound(MarketManager.Quality.HIGH);
                GenerateSuitRound(MarketManager.Quality.HIGH);
                GenerateMarketRound(MarketManager.Quality.HIGH);
                break;
        }
    }

    /// <summary>
    /// The priority attachment type is recomputed from market and arsenal on every round. A suit
    /// added by one round therefore shifts the choice for the next round within the same
    /// GenerateNewItems call.
    /// </summary>
    private void GenerateSuitRound(MarketManager.Quality qual)
    {
        ArtifactTemplateManager.AttachmentTypes suitPriority = GetPrioritySuitAttachmentType();
        ArtifactGameModel suit = TryGetMarketItem(() => MarketManager.GenerateNewSuit(suitPriority, qual));
        if (suit != null)
        {
            AddItemToMarket(suit);
        }
    }

    /// <summary>
    /// When partial is false every slot block runs; when partial is true each block is gated by its
    /// own coin toss. The primary weapon's damage method is drawn once per call.
    /// </summary>
    private void GenerateMarketRound(MarketManager.Quality qual, bool partial = false)
    {
        var methods = EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>();

        if (!partial || Coin.Toss())
        {
            ArtifactGameModel weapon = TryGetMarketItem(() => MarketManager.GenerateNewWeapon(methods,
            EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>(),
            qual,
            primaryOnly: true));
            if (weapon != null)
            {
                AddItemToMarket(weapon);
            }
        }

        if (!partial || Coin.Toss())
        {
            // The secondary weapon ignores qual. Its quality is LOW on a first heads and otherwise
            // LOW or MED on a second toss, giving LOW three times in four and MED once in four.
            // Its damage method is BALLISTIC or BEAM.
            ArtifactGameModel weapon = TryGetMarketItem(() => MarketManager.GenerateNewWeapon(
                Coin.Toss() ? ArtifactTemplateManager.DamageMethods.BALLISTIC : ArtifactTemplateManager.DamageMethods.BEAM,
                EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>(),
                Coin.Toss() ? MarketManager.Quality.LOW : Coin.Toss() ? MarketManager.Quality.LOW : MarketManager.Quality.MED,
                primaryOnly: false));
            if (weapon != null)
            {
                AddItemToMarket(weapon);
            }
        }

        if (!partial || Coin.Toss())
        {
            ArtifactGameModel stim = TryGetMarketItem(() => MarketManager.GenerateNewStim(EnumExtensions.RandomEnum<AgentTemplate.Attributes>(), qual));
            if (stim != null)
            {
                AddItemToMarket(stim);
            }
        }

        if (!partial || Coin.Toss())
        {
            // The damage method and the damage effect are each a random value or null with even
            // odds, giving four combinations. Fields use the same pattern.
            ArtifactGameModel shield = TryGetMarketItem(() => MarketManager.GenerateNewShield(
                Coin.Toss() ? EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>() : null,
                Coin.Toss() ? EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>() : null,
                qual));
            if (shield != null)
            {
                AddItemToMarket(shield);
            }
        }

        if (!partial || Coin.Toss())
        {
            // This slot yields a field half the time and a repulsor otherwise.
            if (Coin.Toss())
            {
                ArtifactGameModel field = TryGetMarketItem(() => MarketManager.GenerateNewField(
                Coin.Toss() ? EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>() : null,
                Coin.Toss() ? EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageEffects>() : null,
                qual));
                if (field != null)
                {
                    AddItemToMarket(field);
                }
            }
            else
            {
                ArtifactGameModel repulsor = TryGetMarketItem(() => MarketManager.GenerateNewRepulsor(qual));
                if (repulsor != null)
                {
                    AddItemToMarket(repulsor);
                }
            }
        }

        if (!partial || Coin.Toss())
        {
            // This slot yields a sensor or a projector with even odds. Each sensor detection type
            // is null half the time, and the last argument is a fresh coin toss.
            if (Coin.Toss())
            {
                ArtifactGameModel sensor = TryGetMarketItem(() => MarketManager.GenerateNewSensor(
                    Coin.Toss() ? null : EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(),
                    Coin.Toss() ? null : EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(),
                    qual,
                    Coin.Toss()));
                if (sensor != null)
                {
                    AddItemToMarket(sensor);
                }
            }
            else
            {
                ArtifactGameModel projector = TryGetMarketItem(() => MarketManager.GenerateNewProjector(qual));
                if (projector != null)
                {
                    AddItemToMarket(projector);
                }
            }
        }

        if (!partial || Coin.Toss())
        {
            ArtifactGameModel cloak = TryGetMarketItem(() => MarketManager.GenerateNewCloak(
                Coin.Toss() ? null : EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(),
                Coin.Toss() ? null : EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>(),
                qual));
            if (cloak != null)
            {
                AddItemToMarket(cloak);
            }
        }

        if (!partial || Coin.Toss())
        {
            ArtifactGameModel hackTool = TryGetMarketItem(() => MarketManager.GenerateNewHackTool(null, qual));
            if (hackTool != null)
            {
                AddItemToMarket(hackTool);
            }
        }

        if (!partial || Coin.Toss())
        {
            // The chance of trying for a generator falls with quality: LOW always tries, MED one
            // time in two, HIGH one time in four. Any other quality leaves pwrGen null.
            ArtifactGameModel pwrGen = null;

            if (qual == MarketManager.Quality.LOW)
            {
                pwrGen = TryGetMarketItem(() => MarketManager.GenerateNewPowerGenerator(qual));
            }
            else if (Coin.Toss())
            {
                if (qual == MarketManager.Quality.MED)
                {
                    pwrGen = TryGetMarketItem(() => MarketManager.GenerateNewPowerGenerator(qual));
                }
                else if (qual == MarketManager.Quality.HIGH)
                {
                    if (Coin.Toss())
                    {
                        pwrGen = TryGetMarketItem(() => MarketManager.GenerateNewPowerGenerator(qual));
                    }
                }
            }

            if (pwrGen != null)
            {
                AddItemToMarket(pwrGen);
            }
        }
    }

    /// <summary>
    /// Names already on the market or in the arsenal are gathered once, then f is called up to
    /// attempts times. The first item with a new name is returned, so duplicates are judged by
    /// name, not by reference. After that many misses, or when attempts is 0 or less, null is
    /// returned and callers skip the slot.
    /// </summary>
    public ArtifactGameModel TryGetMarketItem(Func<ArtifactGameModel> f, int attempts = 5)
    {
        HashSet<string> existing = GetMarketItems().Select(i => i.name).ToList().Concat(GetKnownItems().Select(i => i.name)).ToHashSet();
        for(int i = 0; i < attempts; i++)
        {
            var item = f.Invoke();
            if (!existing.Contains(item.name))
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// The modifier is set before Cost is read, so the stored market price is whatever Cost gives
    /// with that modifier, and it stays fixed afterwards. Dictionary.Add throws ArgumentException
    /// if the artifact is already on the market.
    /// </summary>
    public void AddItemToMarket(ArtifactGameModel artifactModel, float costModifier = 1f)
    {
        artifactModel.costModifier = costModifier;
        Market.Add(artifactModel, artifactModel.Cost);
    }

    /// <summary>
    /// Throws if the item is not on the market. If the item is unaffordable, it returns silently
    /// and leaves both collections unchanged. The Arsenal records the market price as the purchase
    /// price, and spent is recomputed from all purchase prices.
    /// </summary>
    public void PurchaseItem(ArtifactGameModel artifactModel)
    {
        if (!Market.ContainsKey(artifactModel))
        {
            throw new System.Exception("Cannot add item to arsenal, can't find on market. ");
        }
        int cost = Market[artifactModel];
        if (KnowledgeAvailable >= cost)
        {
            Market.Remove(artifactModel);
            Arsenal.Add(artifactModel, cost);
            spent = Arsenal.Values.Sum();
        }
    }

    /// <summary>
    /// Puts the item back on the market at the price it was bought for, not a recalculated Cost.
    /// Buying and then undoing therefore leaves spent and KnowledgeAvailable where they were.
    /// </summary>
    public void UndoPurchaseItem(ArtifactGameModel artifactModel)
    {
        if (!Arsenal.ContainsKey(artifactModel))
        {
            throw new System.Exception("Cannot sell item, not in arsenal. ");
        }
        int cost = Arsenal[artifactModel];
        Market.Add(artifactModel, cost);
        Arsenal.Remove(artifactModel);
        spent = Arsenal.Values.Sum();
    }

    /// <summary>
    /// Overwrites the cloning bill rather than adding to it.
    /// </summary>
    public void CreateCloningBillWithBalance(int cloneBalance)
    {
        _cloningBill = cloneBalance;
    }

    /// <summary>
    /// HOST templates are looked up among alien species and every other class among enemy species.
    /// A template that was never registered throws KeyNotFoundException.
    /// </summary>
    public IKnowledgeMirror GetKnowledge(AgentTemplate source)
    {
        if (source.baseAgentType == AgentTemplate.AgentClasses.HOST)
        {
            return AlienSpeciesKnowledge[source];
        }
        else
        {
            return EnemySpeciesKnowledge[source];
        }
    }

    /// <summary>
    /// Dispatches on the type argument T, compared exactly, so calling with T as object or as a
    /// base class throws even when the runtime object is a supported kind. Templates are registered
    /// once, and later calls for the same template are ignored. Individuals, locations, partitions
    /// and missions use Dictionary.Add, which throws ArgumentException if the same object is
    /// registered twice. Registering an individual also registers its template, so a species mirror
    /// exists for every registered individual.
    /// </summary>
    public void Register<T>(T reference)
    {
        if (typeof(T) == typeof(AgentTemplate))
        {
            AgentTemplate template = reference as AgentTemplate;

            switch (template.baseAgentType)
            {
                case AgentTemplate.AgentClasses.HOST:
                    if (!AlienSpeciesKnowledge.ContainsKey(template))
                    {
                        AlienSpeciesMirror m = new AlienSpeciesMirror(template, this);
                        template.Knowledge = m;
                        m.KnowledgeManager = this;
                        AlienSpeciesKnowledge.Add(template, m);
                    }
                    break;
                default:
                    // Non-host templates whose class is the enum's default value get no mirror.
                    if (template.baseAgentType != default(AgentTemplate.AgentClasses) && !EnemySpeciesKnowledge.ContainsKey(template))
                    {
                        EnemySpeciesMirror m = new EnemySpeciesMirror(template, this);
                        template.Knowledge = m;
                        m.KnowledgeManager = this;
                        EnemySpeciesKnowledge.Add(template, m);
                    }
                    break;
            }

        } else if (typeof(T) == typeof(EnemyAgentGameModel))
        {
            EnemyAgentGameModel enemyGameModel = reference as EnemyAgentGameModel;
            EnemyAgentMirror m = new EnemyAgentMirror(enemyGameModel, this);
            enemyGameModel.Knowledge = m;
            m.KnowledgeManager = this;
            EnemyAgentIndividuals.Add(enemyGameModel, m);
            Register<AgentTemplate>(enemyGameModel.template);
        }
        else if (typeof(T) == typeof(AlienAgentGameModel))
        {
            AlienAgentGameModel agentModel = reference as AlienAgentGameModel;
            AlienAgentMirror m = new AlienAgentMirror(agentModel, this);
            agentModel.Knowledge = m;
            HostAgentIndividuals.Add(agentModel, m);
            m.KnowledgeManager = this;
            Register<AgentTemplate>(agentModel.template);
        }
        else if (typeof(T) == typeof(LocationGameModel))
        {
            LocationGameModel location = reference as LocationGameModel;
            LocationMirror m = new LocationMirror(location, this);
            Locations.Add(location, m);
            m.KnowledgeManager = this;
            location.Knowledge = Locations[location];
        }
        else if (typeof(T) == typeof(PartitionGameModel))
        {
            PartitionGameModel partition = reference as PartitionGameModel;
            PartitionMirror m = new PartitionMirror(partition, this);
            m.KnowledgeManager = this;
            Partitions.Add(partition, m);
            partition.Knowledge = Partitions[partition];
        } else if (typeof(T) == typeof(Mission))
        {
            Mission mission = reference as Mission;
            MissionMirror m = new MissionMirror(mission, this);
            m.KnowledgeManager = this;
            Missions.Add(mission, m);
            mission.Knowledge = m;
        }
        else
        {
            throw new System.Exception("Cannot store knowledge about " + typeof(T));
        }
    }

    /// <summary>
    /// Collects every suit-fitting item on the market or owned, skipping names that start with
    /// "Standard". Each is credited to the attachment type it provides most of, taking the first in
    /// enumeration order on ties. Any type with no suit is picked at random; otherwise each type
    /// weighs 1 plus its shortfall from the top count. With weapons 3, defense 1, tech 2 and
    /// sensors 3, the weights are 1, 3, 2, 1, so defense is chosen 3 times in 7.
    /// </summary>
    private ArtifactTemplateManager.AttachmentTypes GetPrioritySuitAttachmentType()
    {
        // this appraises the suit installed attachments to find an appropriate type. 
        HashSet<ArtifactGameModel> maxItems = GetMarketItems().ToList().Concat(GetKnownItems()).Where(i => i.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SUIT) && !i.name.StartsWith("Standard")).ToHashSet();
        Dictionary<ArtifactTemplateManager.AttachmentTypes, int> uniqueness = new Dictionary<ArtifactTemplateManager.AttachmentTypes, int>()
        {
            { ArtifactTemplateManager.AttachmentTypes.WEAPONS, 0 },
            { ArtifactTemplateManager.AttachmentTypes.DEFENSE, 0 },
            { ArtifactTemplateManager.AttachmentTypes.TECH, 0 },
            { ArtifactTemplateManager.AttachmentTypes.SENSORS, 0},
        };
        foreach (var item in maxItems)
        {
            var attachKvp = item.GetAttachPointsProvided();
            int max = attachKvp.Max(kvp => kvp.Value);
            var topAttachType = attachKvp.First(kvp => kvp.Value == max).Key;
            uniqueness[topAttachType] += 1;
        }
        var missingTypes = uniqueness.Where(kvp => kvp.Value == 0).Select(kvp => kvp.Key);
        if (missingTypes.Any())
        {
            return missingTypes.Random();
        }

        int topCount = uniqueness.Values.Max();
        return uniqueness.RandomElementByWeight(type => 1 + (topCount - type.Value)).Key; // stay the course if our weapons/defence/tech/sensors are all equal, otherwise pursue the under-represented branches.
    }
}

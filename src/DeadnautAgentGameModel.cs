/*
 * Manages a deadnaut agent's life cycle: random backstory generation, automatic loadout selection,
 * death and revival, and mutation of attributes, skills and relationships. GenerateBackstory
 * drives a CharacterGenerator through its phases in a fixed order. AutoEquipBestGuess picks a suit
 * from the Arsenal and then fills the other slots. Mutate revives a dead agent before changing it,
 * and records a readable summary in MutationResults. Kill and Revive each refuse the wrong state
 * and keep the current sector and the domain statistics in step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class DeadnautAgentGameModel : AgentGameModel
{
    /// <summary>
    /// One summary per Mutate call, added only when that call changed at least one attribute or
    /// skill.
    /// </summary>
    public List<string> MutationResults = new List<string>();
    public List<string> DeathStrings = new List<string>();

	string _backstory;

    private string agentHash;

    public string PortraitFileName { get; set; }
    public float Mutation { get; set; }

    /// <summary>
    /// Null when the agent has never died.
    /// </summary>
    public string MostRecentDeath { get { return DeathStrings.LastOrDefault(); } }

	public string Backstory
	{
		get {
			// The generated description is built once and cached; death strings are re-appended on
			// every read, directly after it, with no separator before the first one.
			if(_backstory == null)
				_backstory = BackstoryManager.GenerateBackstoryDescription(this);
			return _backstory + DeathStrings.JoinAsString("\n");
		}
	}

	public Dictionary<ArtifactGameModel, int> Arsenal(KnowledgeManager km)
	{
		// This is the template's own dictionary, not a copy, so entries added below stay in the
		// template after the call.
		Dictionary<ArtifactGameModel, int> storedItems = template.accessibleArtifacts;
		// Cross-joins known items with stored keys and keeps a known item once for each stored key
		// with a different name. For example, with stored {A} and known {A, B}, only B is kept. An
		// empty stored dictionary yields nothing.
		foreach(var item in km.GetKnownItems().SelectMany(a1 => storedItems, (a1, a2) => new {a1, a2}).Where(a => a.a1.name != a.a2.Key.name).Select(a =>  a.a1).ToList())
		{
			if(!storedItems.ContainsKey(item))
				storedItems.Add(item, 1);
			// Every selected item ends with a count of 100, whether it was just added or already
			// present.
			storedItems[item] = 100;
		}
		return storedItems;
	}

	public void AutoEquipBestGuess(KnowledgeManager km)
	{
		if(!BackstoryOptions.Any())
			throw new System.Exception("Cannot auto equip, no backstory options found");

		// Only skills with a non-empty attachment bias can influence the suit choice; the agent's
		// highest-valued such skill wins.
		var suitInfluencers = RootTemplateManager.Instance.backstory.RegisteredSkills.Where(skill => skill.attachmentBias.Any());
		var topBonusSuitInfluencer = SkillBonuses.Where(kvp => suitInfluencers.Contains(kvp.Key)).OrderByDescending(kvp => kvp.Value).FirstOrDefault();
		// FirstOrDefault on no match gives a default pair with a null key, which is the case
		// caught here.
		if(topBonusSuitInfluencer.Key == null)
			throw new System.Exception("Could not find a top skill for suit choice.");
		
		var attachBias = topBonusSuitInfluencer.Key.attachmentBias.RandomElementByWeight(kvp => kvp.Value).Key;
		// The suit is equipped before the primary and passive because their filters read
		// AttachmentPointsRemaining, which depends on what is already fitted.
		var bestSuit = Arsenal(km).Keys.ToList().ArtifactsOrderedBySlotProvision(attachBias).FirstOrDefault();
		if(bestSuit == null)
			throw new System.Exception("Could not find best suit for attach bias: " + attachBias);
		var suitClone = bestSuit.Clone(false);
		inventory.Add(suitClone);
		this.EquipItem(ArtifactTemplateManager.EquipTypes.SUIT, suitClone, true);

		var equipTypes = template.accessibleArtifacts.Keys.SplitIntoEquipTypes();

		// The sidearm, primary and stim types are indexed without a ContainsKey check, so the
		// template must offer each of them; passive is the only optional type.
		var sidearmClone = equipTypes[ArtifactTemplateManager.EquipTypes.SIDE_ARM].Random().Clone(false);
		EquipItem(ArtifactTemplateManager.EquipTypes.SIDE_ARM, sidearmClone, true);

		var primaryClone = equipTypes[ArtifactTemplateManager.EquipTypes.PRIMARY].FilterToSatisfyAttachRequirements(AttachmentPointsRemaining()).FirstOrDefault();
		if(primaryClone == null) 
			throw new System.Exception("Could not find primary template.");
		
		this.EquipItem(ArtifactTemplateManager.EquipTypes.PRIMARY, primaryClone.Clone(false), true);

		if(equipTypes.ContainsKey(ArtifactTemplateManager.EquipTypes.PASSIVE))
		{
			var passiveClone = equipTypes[ArtifactTemplateManager.EquipTypes.PASSIVE].FilterToSatisfyAttachRequirements(AttachmentPointsRemaining()).FirstOrDefault();
			if(passiveClone != null)
				this.EquipItem(ArtifactTemplateManager.EquipTypes.PASSIVE, passiveClone.Clone(false), true);
		}

		// Takes one or two random stims at a coin toss, among those with at least one stimulant
		// bonus, and equips them into consecutive indices starting at 0.
		var stims = equipTypes[ArtifactTemplateManager.EquipTypes.STIM].Shuffle().Where(a => a.GetStimulantBonuses().Count > 0).Take(Coin.Toss() ? 1 : 2).ToList();

		for(int i = 0; i < stims.Count; i++)
		{
			this.EquipItem(ArtifactTemplateManager.EquipTypes.STIM, stims[i].Clone(false), i, true);
		}
	}

    public void GenerateBackstory(bool generateVAWG = false)
    {
        // Each option must be added and its phase ended before the next GetAvailableOptions call,
        // so the steps below follow the generator's phase order.
        var cg = new CharacterGenerator(this);

		if(generateVAWG)
			GenerateVAWG();
        var randomBirthType = cg.GetAvailableOptions().Random();

        if(randomBirthType == null)
            throw new System.Exception("Could not find generic vawg option for birth phase");

        cg.AddOptionToCurrentPhase(randomBirthType);

        cg.EndCurrentPhase();
        var randomChildhoodType = cg.GetAvailableOptions().Random();

        if(randomChildhoodType == null)
            throw new System.Exception("Could not find best option for childhood phase");

        cg.AddOptionToCurrentPhase(randomChildhoodType);
        cg.EndCurrentPhase();

        // From young adulthood onward, trainers are chosen by best match to the agent's attributes
        // rather than at random.
        var  first = cg.GetTrainersOrderedByVAWGMatch().FirstOrDefault();
        if(first == null)
            throw new System.Exception("Could not find best option for young adulthood phase");

        cg.AddOptionToCurrentPhase(first);
        cg.EndCurrentPhase();

		// The negative-trait score is the ceiling of the mean trainer cost; costs 2 and 3 average
		// 2.5, giving 3. Average throws if the generator has no trainer options.
		var average = (float) cg.GetAllOptions().Where(bo => bo.GetType() == typeof(BackstoryTrainer)).Average(bt => bt.GetCost());
        cg.ApplyRandomNegativeTraitsToScore(Mathf.CeilToInt(average));

		var second = cg.GetTrainersOrderedByVAWGMatch().FirstOrDefault();
		if(second == null)
			throw new System.Exception("Could not find best option for early career phase");

		cg.AddOptionToCurrentPhase(second);
        cg.EndCurrentPhase();

        // A roll of 3 or more (4 in 6) adds a late-career phase. Inside it, a roll of 5 or more (2
        // in 6) adds a wisdom phase, so all five trainer-driven phases occur with probability
        // 8/36.
        if(Dice.RollD6() >= 3)
        {
			average = (float)cg.GetAllOptions().Where(bo => bo.GetType() == typeof(BackstoryTrainer)).Average(bt => bt.GetCost());
            cg.ApplyRandomNegativeTraitsToScore(Mathf.CeilToInt(average));

			var third = cg.GetTrainersOrderedByVAWGMatch().FirstOrDefault();
			if(third == null)
				throw new System.Exception("Could not find best option for late career phase");

            cg.AddOptionToCurrentPhase(third);
            cg.EndCurrentPhase();

            if(Dice.RollD6() >= 5)
            {
				average = (float)cg.GetAllOptions().Where(bo => bo.GetType() == typeof(BackstoryTrainer)).Average(bt => bt.GetCost());
                cg.ApplyRandomNegativeTraitsToScore(Mathf.CeilToInt(average));

				var four = cg.GetTrainersOrderedByVAWGMatch().FirstOrDefault();
				if(four == null)
					throw new System.Exception("Could not find best option for wisdom");

                cg.AddOptionToCurrentPhase(four);
                cg.EndCurrentPhase();
            }
        }
    }



    public void Kill()
    {
        if(IsDead)
            throw new System.Exception("Can't kill agent, already dead");
        // The flag is set before the sector is notified, and bonuses are removed before the reset.
        IsDead = true;
        RemoveAllBonuses();
        ResetAgent();
        SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().KillDeadnaut(this, true);

        DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(this, StatTracker.Stats.DEATHS, 1);
    }
    public void Revive()
    {
        if(!IsDead)
            throw new System.Exception("Can't revive agent, not dead");
        IsDead = false;
        ResetAgent();
        SectorGameEntity.CurrentSector.GetGameModel<SectorGameModel>().ReviveDeadnaut(this);
    }

    public void Mutate(float amount)
    {
        // Mutating a dead agent revives it first, so Mutate never throws on a dead agent.
        if(IsDead)
            Revive();
		// Clamped to 0.01–1, so there is always at least one attribute roll and one skill roll.
		Mutation = Mathf.Clamp(Mutation + amount, .01f, 1f);
		// For example, a Mutation of 0.3 gives ceil(2.4) = 3 attribute rolls, and the skill loop
		// below gives ceil(4.8) = 5 rolls.
		var times = Mathf.Ceil(Mutation * 8);
		var VAWGdrops = new HashSet<string>();
		var VAWGincreases = new HashSet<string>();

        for(int i = 0; i < times; i++)
        {
            // A roll of 5 or more (one in three) raises an attribute below 5; otherwise an
            // attribute above 1 is lowered. Attributes that start within 1–5 stay there, and none
            // both rises and falls in one call.
            if(Dice.RollD6() >= 5)
            {
                var positiveRolls = VAWGBase.Where(kvp => kvp.Value < 5 && !VAWGdrops.Contains(kvp.Key.ToString())).Select(kvp => kvp.Key);
                if(positiveRolls.Any())
                {
					var losingAttribute = positiveRolls.Random();
					VAWGBase[losingAttribute] += 1;
					VAWGincreases.Add(losingAttribute.ToString());
                }
            }
            else
            {
				var negativeRolls = VAWGBase.Where(kvp => kvp.Value > 1 && !VAWGincreases.Contains(kvp.Key.ToString())).Select(kvp => kvp.Key);
				if(negativeRolls.Any())
				{
					var losingAttribute = negativeRolls.Random();
					VAWGBase[losingAttribute] -= 1;
					VAWGdrops.Add(losingAttribute.ToString());
				}
            }
        }
		var SkillDrops = new HashSet<string>();
		var SkillIncreases = new HashSet<string>();
		times = Mathf.Ceil(Mutation * 16);
        for(int i = 0; i < times; i++)
        {
            if(Dice.RollD6() >= 5)
            {
				// Skills below 80 are passed a factor of 1.25 and skills above 10 a factor of
				// 0.75. A skill raised in this call is never lowered in it, and the reverse also
				// holds.
				var positiveMutations = SkillBonuses.Where(kvp => kvp.Value < 80 && !SkillDrops.Contains(kvp.Key.name.ToString())).Select(kvp => kvp.Key);
                if(positiveMutations.Any())
                {
					var gainingAttribute = positiveMutations.Random();
					ApplySkillMutation(gainingAttribute, 1.25f);
					SkillIncreases.Add(gainingAttribute.name.ToString());
                }
            }
            else
            {
                Debug.Log("Trying to skill drop...");
				var negativeMutations = SkillBonuses.Where(kvp => kvp.Value > 10 && !SkillIncreases.Contains(kvp.Key.name.ToString())).Select(kvp => kvp.Key);
				if(negativeMutations.Any())
				{
					var gainingAttribute = negativeMutations.Random();
					ApplySkillMutation(gainingAttribute, .75f);
					SkillDrops.Add(gainingAttribute.name.ToString());
				}
            }
        }

        // Keys are copied first, so the loop does not enumerate Relationships while
        // AdjustRelationship may change it.
        foreach(var knownAgent in Relationships.Keys.ToList())
        {
			AdjustRelationship(knownAgent, Coin.Toss() ? -2 : -1,true);
        }

		var mutationResult = "Mutation occurred at " + (Mutation * 100) + "%. ";

		var attributeDifferences = "";
		if(VAWGdrops.Any())
			attributeDifferences += "Attribute loss: " + VAWGdrops.Select(v => v.ToLower()).JoinAsString(",", "and") + ". ";
        if(VAWGincreases.Any())
			attributeDifferences += "Attribute boost: " + VAWGincreases.Select(v => v.ToLower()).JoinAsString(",", "and") + ". ";
        if(SkillDrops.Any())
			attributeDifferences += "Memory loss: " + SkillDrops.Select(v => v.ToLower()).JoinAsString(",", "and") + ". ";
        if(SkillIncreases.Any())
			attributeDifferences += "Aptitude gain: " + SkillIncreases.Select(v => v.ToLower()).JoinAsString(",", "and") + ". ";
		if(attributeDifferences != string.Empty)
        MutationResults.Add(mutationResult + attributeDifferences);

		// The clone count rises on every call, even when no summary was recorded.
		DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(this, StatTracker.Stats.CLONES, 1);
    }

    public string GetHash()
    {
        // Computed once on the first call and cached, so later changes to name, gender or age do
        // not alter the hash.
        if(agentHash == null)
            agentHash = gender + SecondName + FirstName + age;
        return agentHash;
    }

	/// <summary>
	/// Multi-line text listing name, gender, attributes, skills and every backstory option grouped
	/// by its key's name.
	/// </summary>
	public string GetInfo()
	{
		var b = new StringBuilder();

		b.AppendLine("DEADNAUT: " + FullName + " (" + gender + ") > "+ VAWGBase.Select(kvp => kvp.Key + ": " + kvp.Value).JoinAsString(" |"));
		b.AppendLine(".. skills: " + SkillBonuses.Select(s => s.Key.name + "=" + s.Value).JoinAsString(","));
		b.AppendLine(".. backstory options ");
		foreach(var k in BackstoryOptions)
		{
			foreach(BackstoryOption o in k.Value)
				b.AppendLine(k.Key.name + ": " + o.GetDescription());
		}
		return b.ToString();
	}



}

/*
 * Builds randomised market items (suits, weapons, traps, shields, fields, repulsors, sensors,
 * cloaks, power rechargers, hack tools, projectors and stims). Each one starts as a copy of an
 * artifact template and gets copies of catalog component templates added to it, in numbers set by
 * a three-level Quality. Initialise caches the template manager and computes min/max ranges of
 * offensive values and slot counts. The item generators call it when the cached manager is still
 * null. Most generators then pass the item to a Generate*Name helper, which returns the name and
 * also sets EquipmentLabel, and they assign a fixed baseCost per quality.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections.Generic;

/// <summary>
/// All state is static and shared by every caller: the cached manager and the min/max arrays stay
/// as Initialise left them until it runs again.
/// </summary>
public static class MarketManager {
	public enum MarketCategories {
		WEAPONS,
		SUIT,
		SPECIAL
	}
	/// <summary>
	/// The naming helpers cast these values to 0, 1 and 2 to index the three-entry prefix arrays,
	/// so adding a level needs a fourth entry in every prefix array.
	/// </summary>
	public enum Quality {
		LOW,
		MED,
		HIGH
	}
	
	/// <summary>
	/// Holds {min, max} of each offensive template's summed minimum damage-method values; it is set
	/// by Initialise and read by GetOffensiveQualityLevel.
	/// </summary>
	private static int[] minMaxOffensiveMethods;
	/// <summary>
	/// Holds the same {min, max} pair for offensive damage effects; GetOffensiveQualityLevel adds
	/// it to the method range when effects are included.
	/// </summary>
	private static int[] minMaxOffensiveEffects;
	/// <summary>
	/// Holds {min, max} of summed provided attach points, counting only templates that provide more
	/// than 1; GenerateSuitName uses it when no quality is given.
	/// </summary>
	private static int[] minMaxSlotsProvided;
	/// <summary>
	/// This range and the two below it are derived in Initialise from the slots-provided range,
	/// each bound lowered by 3 and clamped.
	/// </summary>
	private static int[] minMaxShieldSlots;
	private static int[] minMaxSensorSlots;
	private static int[] minMaxTechSlots;

	/// <summary>
	/// Stays null until Initialise runs; each generator tests this field to decide whether to
	/// initialise first.
	/// </summary>
	private static ArtifactTemplateManager artifactManager;

	/// <summary>
	/// Lists the effects a trap may carry: a forced trap swaps in one of these, a random trap needs
	/// its effect to be in this list, and GenerateNewTrap draws from it.
	/// </summary>
	public static List<ArtifactTemplateManager.DamageEffects> TrapableEffects = new List<ArtifactTemplateManager.DamageEffects>() {
		ArtifactTemplateManager.DamageEffects.CHEMICAL,
		ArtifactTemplateManager.DamageEffects.COLD,
		ArtifactTemplateManager.DamageEffects.HEAT,
		ArtifactTemplateManager.DamageEffects.NEURAL
	};
	
	/// <summary>
	/// Used only in the last fallback branch of GenerateWeaponName, which takes a random entry for
	/// the weapon's dominant method.
	/// </summary>
	private static Dictionary<ArtifactTemplateManager.DamageMethods, string[]> WeaponSuffixes = new Dictionary<ArtifactTemplateManager.DamageMethods, string[]>() {
		{ArtifactTemplateManager.DamageMethods.MELEE, new string[] {"blade", "axe"}},
		{ArtifactTemplateManager.DamageMethods.BEAM, new string[] {"beam"}},
		{ArtifactTemplateManager.DamageMethods.BALLISTIC, new string[] {"rifle"}},
		{ArtifactTemplateManager.DamageMethods.BLAST, new string[] {"launcher"}}
	};
	
	/// <summary>
	/// Each array is indexed by (int)Quality, so every method needs exactly three prefixes.
	/// </summary>
	private static Dictionary<ArtifactTemplateManager.DamageMethods, string[]> WeaponPrefixesByMagnitude = new Dictionary<ArtifactTemplateManager.DamageMethods, string[]>() {
		{ArtifactTemplateManager.DamageMethods.MELEE, new string[] {"Small","Medium","Heavy"}},
		{ArtifactTemplateManager.DamageMethods.BEAM, new string[] {"Light","Medium","Heavy"}},
		{ArtifactTemplateManager.DamageMethods.BALLISTIC, new string[] {"Light","Medium","Heavy"}},
		{ArtifactTemplateManager.DamageMethods.BLAST, new string[] {"Small","Medium","Heavy"}}
	};
	
	/// <summary>
	/// Gives the prefix for ballistic weapons that can be equipped as a side arm, indexed by
	/// quality.
	/// </summary>
	private static string[] PistolPrefixes = new string[] {"Small","Medium","Heavy"};
	
	/// <summary>
	/// Indexed first by the suit's dominant attachment type, then by (int)Quality.
	/// </summary>
	private static Dictionary<ArtifactTemplateManager.AttachmentTypes, string[]> SuitPrefixes = new Dictionary<ArtifactTemplateManager.AttachmentTypes, string[]>() {
		{ArtifactTemplateManager.AttachmentTypes.WEAPONS, new string[] {"Light","Medium","Heavy"}},
		{ArtifactTemplateManager.AttachmentTypes.TECH, new string[] {"Light","Medium","Heavy"}},
		{ArtifactTemplateManager.AttachmentTypes.SENSORS, new string[] {"Light","Medium","Heavy"}},
		{ArtifactTemplateManager.AttachmentTypes.DEFENSE, new string[] {"Light","Medium","Heavy"}}
	};
	
	/// <summary>
	/// The suffix is lowercased and followed by " suit", so a MED defence suit is named "Medium
	/// shield suit".
	/// </summary>
	private static Dictionary<ArtifactTemplateManager.AttachmentTypes, string[]> SuitSuffixes = new Dictionary<ArtifactTemplateManager.AttachmentTypes, string[]>() {
		{ArtifactTemplateManager.AttachmentTypes.WEAPONS, new string[] {"Weapon"}},
		{ArtifactTemplateManager.AttachmentTypes.TECH, new string[] {"Tech"}},
		{ArtifactTemplateManager.AttachmentTypes.SENSORS, new string[] {"Sensor"}},
		{ArtifactTemplateManager.AttachmentTypes.DEFENSE, new string[] {"Shield"}}
	};
	
	/// <summary>
	/// Indexed by the quality passed in or by the one computed from the minMaxShieldSlots range.
	/// </summary>
	private static string[] ShieldPrefixes = new string[] {"Light","Medium","Heavy"};
	/// <summary>
	/// Indexed the same way, with the range taken from minMaxSensorSlots.
	/// </summary>
	private static string[] SensorPrefixes = new string[] {"Light","Medium","Strong"};
	
    /// <summary>
    /// Needs RootTemplateManager.Instance.artifacts to be loaded, because each range below is built
    /// by scanning its templates.
    /// </summary>
    public static void Initialise() {
		artifactManager = RootTemplateManager.Instance.artifacts;

		// A minBound below 1 counts as "not yet set": the next template's sum replaces it. For
		// sums 4, 2, 6 the result is {2, 6}; the starting {-1, 0} is kept only if no template is
		// scanned.
		int minBound = -1;
		int maxBound = 0;
		
		foreach (ArtifactTemplate wpn in artifactManager.templatesWithOffensiveDamageMethod()) {
			// For each component, adds the first entry (the minimum) of every method's min/max
			// pair. A template with two components giving BEAM {2,4} and BLAST {1,3} sums to 3.
			int minWpn = wpn.components.SelectMany(c => c.offensiveDamageMethodMinMax).Sum(kvp => kvp.Value[0]);
			if (minBound < 1) {
				minBound = minWpn;
			}
			else if (minWpn < minBound) {
				minBound = minWpn;
			}
			// The maximum also compares the minimum sums, so both bounds describe minimum values
			// rather than the second entry of each pair.
			if (minWpn > maxBound) {
				maxBound = minWpn;
			}
		}

		minMaxOffensiveMethods = new int[]{minBound, maxBound};

		minBound = -1;
		maxBound = 0;
		
		// Repeats the same scan for offensive damage effects, again summing only each pair's
		// minimum.
		foreach (ArtifactTemplate wpn in artifactManager.templatesWithOffensiveDamageEffect()) {
			int minWpn = wpn.components.SelectMany(c => c.offensiveDamageEffectMinMax).Sum(kvp => kvp.Value[0]);
			if (minBound < 1) {
				minBound = minWpn;
			}
			else if (minWpn < minBound) {
				minBound = minWpn;
			}
			if (minWpn > maxBound) {
				maxBound = minWpn;
			}
		}
		
		minMaxOffensiveEffects = new int[]{minBound, maxBound};

		minBound = -1;
		maxBound = 0;
		// Scans every template, not only suits, and counts only sums above 1, so bases that
		// provide a single point do not set the bounds. If no template exceeds 1, the range stays
		// {-1, 0}.
		foreach (ArtifactTemplate suitTemplate in artifactManager.ArtifactTemplates) {
			int suitMin = suitTemplate.components.SelectMany(c => c.attachmentPointsProvidedMinMax).Sum(kvp => kvp.Value[0]);
			if (suitMin > 1) {
				if (minBound < 1 || suitMin < minBound) {
					minBound = suitMin;
				}
				if (suitMin > maxBound) {
					maxBound = suitMin;
				}
			}
		}
		
		minMaxSlotsProvided = new int[]{minBound, maxBound};

		minMaxShieldSlots = new int[2];
		// The shield, sensor and tech ranges keep min at least 1 and max above min. Slots {6, 20}
		// give {3, 17}; slots {2, 3} give {1, 2}; the unset {-1, 0} also gives {1, 2}.
		minMaxShieldSlots[0] = Mathf.Max(1, minBound-3);
		minMaxShieldSlots[1] = Mathf.Max(minMaxShieldSlots[0]+1, maxBound-3);
		
		minMaxSensorSlots = new int[2];
		minMaxSensorSlots[0] = Mathf.Max(1, minBound-3);
		minMaxSensorSlots[1] = Mathf.Max(minMaxSensorSlots[0]+1, maxBound-3);
		
		minMaxTechSlots = new int[2];
		minMaxTechSlots[0] = Mathf.Max(1, minBound-3);
		minMaxTechSlots[1] = Mathf.Max(minMaxTechSlots[0]+1, maxBound-3);
    }
	
	/// <summary>
	/// Finds a base suit, adds attach-point providers weighted toward attachBias, adds one copy per
	/// quality step of every single-purpose defensive component, then names and prices the suit.
	/// </summary>
	public static ArtifactGameModel GenerateNewSuit(ArtifactTemplateManager.AttachmentTypes attachBias, Quality qual) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		// find base suit
		ArtifactTemplate baseSuit = NumericUtilities.Random(
			artifactManager.ArtifactTemplates
				.Select(a=>new {a, slotComponents=a.components.SelectMany(c=>c.attachmentPointsProvidedMinMax)})
				.Where(a=>a.slotComponents.Count()==1 && a.slotComponents.First().Key.label==ArtifactTemplateManager.AttachmentTypes.WEAPONS && a.slotComponents.Sum(kvp=>kvp.Value[0])==1)
				.Select(a=>a.a)
			);
		
		
		// Throws when no base template was picked, so catalog data without such a suit stops
		// generation here.
		if (baseSuit == null) {
			throw new Exception("Cannot find base suit template. ");
		}
		
		ArtifactGameModel newSuit = new ArtifactGameModel();
		newSuit.FromTemplate(baseSuit);
		
		// add random slots	
		
		List<ComponentTemplate> primaryAttachPoints = GetAttachPointProviders(attachBias);
		// The secondary provider is one random component that provides no points of the bias type
		// at all.
		ComponentTemplate secondaryAttachPoint = NumericUtilities.Random(GetAttachPointProvidersExcluding(attachBias).AsEnumerable());
		
		int primarySlots = 0;
		int secondarySlots = 0;
		
		int averageSlotsProvided = Mathf.RoundToInt((float)minMaxSlotsProvided.Average());
		
		if (qual == Quality.LOW) {
			// UnityEngine.Random.Range with ints excludes the upper bound. LOW gives 5–6 primary
			// and 3–4 secondary components, MED 8–9 and 5–6, HIGH 12–15 and 8–9.
			primarySlots += UnityEngine.Random.Range(5, 7);
			secondarySlots += UnityEngine.Random.Range(3, 5);
		}
		else if (qual == Quality.MED) {
			primarySlots += UnityEngine.Random.Range(8, 10);
			secondarySlots += UnityEngine.Random.Range(5, 7);
		}
		else {
			primarySlots += UnityEngine.Random.Range(12, 16);
			secondarySlots += UnityEngine.Random.Range(8, 10);
		}
				
		// Each pass uses up one primary or secondary count, so at most 24 passes occur and the
		// 100-pass cap is a guard only.
		int loopBreaker = 100;
		while (loopBreaker > 0 && (primarySlots > 0 || secondarySlots > 0)) {
			
			loopBreaker--;
			ComponentTemplate randomComponent;
			
			if (primarySlots > 0) {
				// Every primary copy uses the list's first entry, which is the provider giving the
				// most slots of the bias type because of the descending sort. First() throws if no
				// component provides that type.
				randomComponent = primaryAttachPoints.First();
				primarySlots--;
			}
			else {
				randomComponent = secondaryAttachPoint;
				secondarySlots--;
			}
			ComponentGameModel c = new ComponentGameModel();
			
			c.FromTemplate(randomComponent);
			
			newSuit.AddComponent(c);
		}
		
		// loopBreaker reaches 0 only if 100 passes ran, which is the case this guard reports.
		if (loopBreaker == 0) {
			throw new Exception("Sanity check fail on building suit. ");
		}
		
				// add fire resistance/armor 
		List<ComponentTemplate> fireArmors = new List<ComponentTemplate>();
		List<ComponentTemplate> fireResists = new List<ComponentTemplate>();
		
		// Only components that require a DEFENSE slot are considered. Those with a single positive
		// defensive method are armours and those with a single positive defensive effect are
		// resists; one template can qualify as both.
		foreach (ComponentTemplate cTemp in artifactManager.ComponentTemplates) {
			// must involve shields and have exactly 1 defence point
			if (cTemp.attachmentPointsRequiredMinMax.ContainsKey(artifactManager.slotTypes[ArtifactTemplateManager.AttachmentTypes.DEFENSE])) {
				// armor
				Dictionary<DamageMethod, int[]> dmMinMax = cTemp.defensiveDamageMethodMinMax;
				if (dmMinMax.Keys.Count == 1) {
					if (dmMinMax.Values.Sum(minmax => minmax[0]) > 0) {
						fireArmors.Add(cTemp);
					}
				}
				// resist
				Dictionary<DamageEffect, int[]> deMinMax = cTemp.defensiveDamageEffectMinMax;
				if (deMinMax.Keys.Count == 1) {
					if (deMinMax.Values.Sum(minmax => minmax[0]) > 0) {
						fireResists.Add(cTemp);
					}
				}
			}
		}
		
		// Sets how many copies of each collected component are added: LOW 1, MED 2, HIGH 3. With 4
		// armours and 3 resists, MED adds 14 components.
		int armorBump = 1;
		if (qual == Quality.MED) {
			armorBump = 2;
		}
		else if (qual == Quality.HIGH) {
			armorBump = 3;
		}
		
		// Because the lists are concatenated, a template that is in both lists is added twice per
		// bump.
		foreach (ComponentTemplate cArmor in fireArmors.Concat(fireResists)) {
			for (int i=0; i<armorBump; i++) {
				ComponentGameModel cEHeat = new ComponentGameModel();
				cEHeat.FromTemplate(cArmor);
				newSuit.AddComponent(cEHeat);
			}
		}
		
		// Passing qual makes GenerateSuitName use it directly instead of rating the slot total.
		// The call also sets EquipmentLabel from the most-provided attachment type.
		newSuit.name = GenerateSuitName(newSuit, 0, qual);
		
		if (qual == Quality.LOW) {
			newSuit.baseCost = 1000;
		}
		else if (qual == Quality.MED) {
			newSuit.baseCost = 3000;
		}
		else if (qual == Quality.HIGH) {
			newSuit.baseCost = 6000;
		}
		
		return newSuit;
	}
	
	/// <summary>
	/// primaryOnly chooses PRIMARY over SIDE_ARM bases, canBeTrap lets a BLAST weapon become a trap
	/// on a coin toss, and forceTrap makes it a BLAST trap with a trappable effect.
	/// </summary>
	public static ArtifactGameModel GenerateNewWeapon(ArtifactTemplateManager.DamageMethods method, ArtifactTemplateManager.DamageEffects effect, Quality qual, bool primaryOnly, bool canBeTrap = false, bool forceTrap = false) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		// A BASE effect request is replaced by a random effect other than BASE. This happens
		// before the trap override, which can then replace it again.
		if (effect == ArtifactTemplateManager.DamageEffects.BASE) {
			effect = NumericUtilities.Random(((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Where( e => e != ArtifactTemplateManager.DamageEffects.BASE) );
		}
		
		// is there a matching artifact
		List<ArtifactGameModel> matches = new List<ArtifactGameModel>();
		
		// A forced trap keeps the requested effect only if it is in TrapableEffects; otherwise it
		// gets a random trappable one.
		if (forceTrap && TrapableEffects.Contains(effect) == false) {
			effect = NumericUtilities.Random(TrapableEffects);
		}
		
		if (forceTrap) {
			method = ArtifactTemplateManager.DamageMethods.BLAST;
		}
		
		// A primary ballistic request becomes a scatter-gun request when Dice.RollD6() returns 5
		// or more; the two bases are found by exact template name.
		if (primaryOnly && method == ArtifactTemplateManager.DamageMethods.BALLISTIC && Dice.RollD6() >= 5) {
			foreach (ArtifactTemplate a in artifactManager.ArtifactTemplates.Where(a => a.name=="Small scatter gun" || a.name == "Long scatter gun")) {
				ArtifactGameModel amx = new ArtifactGameModel();
				amx.FromTemplate(a);
				matches.Add(amx);
			}
		}
		else {
			// Otherwise the candidates are non-body-part templates whose positive offensive
			// methods are exactly {method} and whose positive effects are exactly {BASE}.
			matches = GetArtifactWithThisAndOnlyThisTemplate(new HashSet<ArtifactTemplateManager.DamageMethods>() { method }, new HashSet<ArtifactTemplateManager.DamageEffects>() { ArtifactTemplateManager.DamageEffects.BASE});
		}
		
		
		if (primaryOnly) {
			// The equip-type filter also applies to the scatter-gun candidates, so a scatter gun
			// that is not PRIMARY is dropped here.
			matches = matches.Where(a => a.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)).ToList();
		}
		else {
			
			matches = matches.Where(a => a.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM)).ToList();
		}

		
		ArtifactGameModel baseWeapon = null;
		// Coin.Toss is called only when canBeTrap is set and the method is BLAST, because && stops
		// at the first false term.
		bool trap = forceTrap || (canBeTrap && method == ArtifactTemplateManager.DamageMethods.BLAST && Coin.Toss() && TrapableEffects.Contains(effect));
		int trapBump = 0;
		if (qual == Quality.LOW) {
			// LOW and MED both start from the candidate with the lowest summed method bonus and
			// HIGH from the highest; the quality then shows in the number of added components and
			// trap modules.
			baseWeapon = matches.OrderBy(a=>a.GetOffensiveDamageMethodBonuses().Values.Sum()).FirstOrDefault();
			
			if (trap) {
				trapBump = 1;
			}
		}
		else if (qual == Quality.MED) {
			baseWeapon = matches.OrderBy(a=>a.GetOffensiveDamageMethodBonuses().Values.Sum()).FirstOrDefault();
			
			if (trap) {
				trapBump = 2;
			}
		}
		else {
			baseWeapon = matches.OrderByDescending(a=>a.GetOffensiveDamageMethodBonuses().Values.Sum()).FirstOrDefault();
			
			if (trap) {
				trapBump = 3;
			}
		}
		
		// For a side-arm melee weapon, a coin toss switches to the first candidate whose name
		// contains lowercase "knife". If there is none, baseWeapon becomes null and the next check
		// throws.
		if (primaryOnly == false && method == ArtifactTemplateManager.DamageMethods.MELEE && Coin.Toss()) {
			baseWeapon = matches.Where(a => a.name.Contains("knife")).FirstOrDefault();
		}
		
		if (baseWeapon == null) {
			throw new Exception("Could not find base artifact of method: "+method);
		}
		
		int baseMethod = baseWeapon.GetOffensiveDamageMethodBonuses().Values.Sum();
		
		// Candidates are "Minor" components that deal the chosen effect or method offensively. The
		// loop below always adds copies of the first match in catalog order, and First() throws if
		// nothing matches.
		IEnumerable<ComponentTemplate> possComponents = artifactManager.ComponentTemplates.Where(
			delegate(ComponentTemplate c) { return (c.name.StartsWith("Minor")) && 
				(c.offensiveDamageEffectMinMax.Keys.Any(k=>k.label==effect) || c.offensiveDamageMethodMinMax.Keys.Any(k=>k.label==method));
				}
		);
		
		int loopBreaker = 100;
		int pointsRequestedFromBasicComponent = 0;
		int targetSlotsFromBasicComponents = 0;
		
		// Sets the target in required attach points, not in components: LOW 2, MED 4–5, HIGH 7–8,
		// since the upper bound is exclusive.
		if (qual == Quality.LOW) {
			targetSlotsFromBasicComponents = 2;
		}
		else if (qual == Quality.MED) {
			targetSlotsFromBasicComponents = UnityEngine.Random.Range(4, 6);
		}
		else {
			targetSlotsFromBasicComponents = UnityEngine.Random.Range(7, 9);
		}
		
		// Adds copies until the summed minimum required points reach the target. A component
		// needing 2 points against a MED target of 5 is added 3 times (2, 4, 6). One needing 0
		// points never advances the count, so only the 100-pass cap ends the loop.
		while ((pointsRequestedFromBasicComponent) < targetSlotsFromBasicComponents && loopBreaker > 0) {
			loopBreaker--;
			
			ComponentGameModel c = new ComponentGameModel();
			c.FromTemplate(possComponents.First());
			
			baseWeapon.AddComponent(c);
			pointsRequestedFromBasicComponent += c.template.attachmentPointsRequiredMinMax.Values.Sum(v => v[0]);
		}
		
		// add trap
		if (trap) {
			// there is only one trap module
			ComponentTemplate trapComponent = artifactManager.ComponentTemplates.First(c => c.name == "Trap module");
			
			// Adds 1, 2 or 3 trap modules depending on quality, as set in trapBump above.
			for (int i=0; i<trapBump; i++) {
				ComponentGameModel c = new ComponentGameModel();
				c.FromTemplate(trapComponent);
				
				baseWeapon.AddComponent(c);
			}
			
			baseWeapon.desc = "Triggers damage effect when an enemy walks over it. ";
		}
		
		// generate name
		baseWeapon.name = GenerateWeaponName(baseWeapon, qual, trap);
		
		if (qual == Quality.LOW) {
				baseWeapon.baseCost = 1000;
		}
		else if (qual == Quality.MED) {
				baseWeapon.baseCost = 3000;
		}
		else if (qual == Quality.HIGH) {
				baseWeapon.baseCost = 6000;
		}
		
		int methodTotal = baseWeapon.GetOffensiveDamageMethodBonuses().Values.Sum();
		int effectTotal = baseWeapon.GetOffensiveDamageEffectBonuses().Values.Sum();
		
		return baseWeapon;
		
	}
	
	/// <summary>
	/// Passes primaryOnly, canBeTrap and forceTrap as true, so the result is a primary BLAST trap
	/// whose effect comes from TrapableEffects.
	/// </summary>
	public static ArtifactGameModel GenerateNewTrap(Quality qual) {
		// generate weapon
		return MarketManager.GenerateNewWeapon(ArtifactTemplateManager.DamageMethods.BLAST, NumericUtilities.Random(TrapableEffects), qual, true, true, true);
	}

	/// <summary>
	/// Adds one copy of the strongest component for the given effect and renames the weapon without
	/// a quality, so the offensive ranges decide the prefix. Initialise must already have run,
	/// because this method reads artifactManager and those ranges directly.
	/// </summary>
	public static ArtifactGameModel ModWeapon(ArtifactGameModel weapon, ArtifactTemplateManager.DamageEffects effect, Quality qual) {

		int bump = 1;
		
		// Ranks components by their summed minimum for this effect, highest first, leaving out
		// those with zero. First() below throws if none deal the effect.
		List<ComponentTemplate> components = artifactManager.ComponentTemplates.Select(c=>new { c, totalDamage=c.offensiveDamageEffectMinMax.Where(kvp=>kvp.Key.label == effect).Sum(kvp=>kvp.Value[0])}).Where(a=>a.totalDamage > 0).OrderByDescending(a=>a.totalDamage).Select(a=>a.c).ToList();
		
		for (int i=0; i<bump; i++) {
					ComponentGameModel cEHeat = new ComponentGameModel();
					cEHeat.FromTemplate(components.First());
					weapon.AddComponent(cEHeat);
		}
		
		weapon.name = GenerateWeaponName(weapon);
		
		return weapon;
	}
	
	/// <summary>
	/// Removes part of the suit's single-purpose defensive components for each listed method and
	/// effect. With the default 0.5 and ceiling rounding, 5 heat resists lose 3 and a lone one is
	/// removed entirely. Components with more than one defensive method or effect are left alone.
	/// </summary>
	public static void ModSuitForVulnerability(ArtifactGameModel suit, List<ArtifactTemplateManager.DamageMethods> armour, List<ArtifactTemplateManager.DamageEffects> resists, float reductionFactor = 0.5f) {
		
		// which components are removed
		var groupedByMethod = suit.ComponentsWithProperty[typeof(DefensiveProperty)]
			.Select(c => new {c, methods=c.GetDefensiveDamageMethodBonuses()})
			.Where(a=>a.methods.Count==1 && armour.Contains(a.methods.First().Key))
			.GroupBy(g => g.methods.First().Key, g => g.c, (key, g) => new { DamageMethod = key, components = g.ToList() });

		var groupedByEffect = suit.ComponentsWithProperty[typeof(DefensiveProperty)]
			.Select(c => new {c, effects=c.GetDefensiveDamageEffectBonuses()})
			.Where(a=>a.effects.Count==1 && resists.Contains(a.effects.First().Key))
			.GroupBy(g => g.effects.First().Key, g => g.c, (key, g) => new { DamageEffect = key, components = g.ToList() });

		// Removal is collected first so the suit changes only after both deferred grouping queries
		// have been enumerated.
		List<ComponentGameModel> componentsToRemove = new List<ComponentGameModel>();
		List<ComponentGameModel> componentsToRemove2 = new List<ComponentGameModel>();
		
		foreach (var g in groupedByMethod) {
			// Take keeps the group's existing order, so the first components in each group are the
			// ones removed.
			componentsToRemove.AddRange(g.components.Take(Mathf.CeilToInt(g.components.Count*reductionFactor)).ToList());
		}
		
		foreach (var g in groupedByEffect) {
			componentsToRemove2.AddRange(g.components.Take(Mathf.CeilToInt(g.components.Count*reductionFactor)).ToList());
		}
		
		foreach (ComponentGameModel c in componentsToRemove.Concat(componentsToRemove2)) {
			suit.RemoveComponent(c, false);
		}
	}
	
	/// <summary>
	/// The shield flag picks the "Base shield" template and the shield prices. The word "field" or
	/// "shield" in the name comes from the item's range, not from this flag.
	/// </summary>
	public static ArtifactGameModel GenerateNewShield(ArtifactTemplateManager.DamageMethods? method, ArtifactTemplateManager.DamageEffects? effect, Quality qual) {
		return GenerateNewFieldOrShield2(method, effect, qual, true);
	}
	
	public static ArtifactGameModel GenerateNewField(ArtifactTemplateManager.DamageMethods? method, ArtifactTemplateManager.DamageEffects? effect, Quality qual) {
		return GenerateNewFieldOrShield2(method, effect, qual, false);
	}
	
	/// <summary>
	/// Decides by coin toss whether the secondary boosts follow a damage method or a damage effect;
	/// only one of them is used.
	/// </summary>
	private static ArtifactGameModel GenerateNewFieldOrShield2(ArtifactTemplateManager.DamageMethods? method, ArtifactTemplateManager.DamageEffects? effect, Quality qual, bool shield) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		// If both are null a method is chosen. With method null, effect HEAT and a toss of true, a
		// random method is chosen and HEAT is not used.
		if (method == null && effect == null) {
			method = EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>();
		}
		
		bool methodBump = Coin.Toss();
		
		if (methodBump && method == null) {
			method = EnumExtensions.RandomEnum<ArtifactTemplateManager.DamageMethods>();
		}
		
		// When effects are used, a missing or BASE effect is replaced by a random non-BASE effect.
		if (methodBump == false) {
			if (effect==null || effect==ArtifactTemplateManager.DamageEffects.BASE) {
				effect = NumericUtilities.Random(((ArtifactTemplateManager.DamageEffects[])Enum.GetValues(typeof(ArtifactTemplateManager.DamageEffects))).Where( e => e != ArtifactTemplateManager.DamageEffects.BASE));
			}
		}
		
		// find base suit
		ArtifactTemplate baseShield = null;
		if (shield) {
			baseShield = artifactManager.ArtifactTemplates.Where(a=>a.name=="Base shield").FirstOrDefault();
		}
		else {
			baseShield = artifactManager.ArtifactTemplates.Where(a=>a.name=="Base field").FirstOrDefault();
		}
		
		
		if (baseShield == null) {
			throw new Exception("Could not find base shield artifact of method "+method+" and/or "+effect);
		}
		
		ArtifactGameModel newShield = new ArtifactGameModel();
		newShield.FromTemplate(baseShield);

		int primaryBump = 0;
		int secondaryBump  = 0;
		
		// Both bumps grow together: LOW adds 1 primary and 1 secondary component, MED 2 each, HIGH
		// 3 each.
		if (qual == Quality.LOW) {
			primaryBump = 1;
			secondaryBump = 1;

		}
		else if (qual == Quality.MED) {
			primaryBump = 2;
			secondaryBump = 2;
		}
		else {
			primaryBump = 3;
			secondaryBump = 3;
		}
		
		// add base shield boosts
		ComponentTemplate primaryBoost = artifactManager.ComponentTemplates.Where(c=>c.name == "Shield base").First();
		
		if (primaryBoost == null) {
			throw new Exception("Could not find baseline boost for shield/field");
		}
		for (int i=0; i<primaryBump; i++) {
			ComponentGameModel c = new ComponentGameModel();
			c.FromTemplate(primaryBoost);
			newShield.AddComponent(c);
		}

		List<ComponentTemplate> secondaryBoosts = new List<ComponentTemplate>();
		// Collects components that require a DEFENSE slot and have a single defensive entry with a
		// positive minimum that matches the chosen method or effect.
		foreach (ComponentTemplate cTemp in artifactManager.ComponentTemplates) {
			// must involve shields and have exactly 1 defence point
			if (cTemp.attachmentPointsRequiredMinMax.ContainsKey(artifactManager.slotTypes[ArtifactTemplateManager.AttachmentTypes.DEFENSE])) {
				// method
				Dictionary<DamageMethod, int[]> dmMinMax = cTemp.defensiveDamageMethodMinMax;
				if (methodBump && dmMinMax.Keys.Count == 1) {
					if (dmMinMax.Values.Sum(minmax => minmax[0]) > 0 && method != null && dmMinMax.Where(kvp=>kvp.Key.label==method && kvp.Value[0]>0).Any()) {
						secondaryBoosts.Add(cTemp);
					}
				}
				// effect
				Dictionary<DamageEffect, int[]> deMinMax = cTemp.defensiveDamageEffectMinMax;
				if (methodBump == false && deMinMax.Keys.Count == 1) {
					if (deMinMax.Values.Sum(minmax => minmax[0]) > 0 && effect != null && deMinMax.Where(kvp=>kvp.Key.label==effect && kvp.Value[0]>0).Any()) {
						secondaryBoosts.Add(cTemp);
					}
				}
			}
		}

		// Throws when the catalog has no single-entry defensive component for the chosen method or
		// effect.
		if (secondaryBoosts.Any() == false) {
			throw new Exception("Could not find secondary method components for shield of method "+method+" and/or "+effect);
		}

		for (int i=0; i<secondaryBump; i++) {
			ComponentGameModel c = new ComponentGameModel();
			// Each copy is drawn again, so higher qualities can mix different matching templates.
			c.FromTemplate(NumericUtilities.Random(secondaryBoosts));
			newShield.AddComponent(c);
		}
		
		// Shields cost less than fields at every quality: 700/1000, 1400/1600 and 2800/3000.
		if (qual == Quality.LOW) {
			newShield.baseCost = shield ? 700 : 1000;
		}
		else if (qual == Quality.MED) {
			newShield.baseCost = shield ? 1400 : 1600;
		}
		else if (qual == Quality.HIGH) {
			newShield.baseCost = shield ? 2800 : 3000;
		}
		
		// methodBump tells the name helper whether to name the item after its top armour method or
		// its top resist effect.
		newShield.name = GenerateShieldName(newShield, qual, methodBump);
		
		return newShield;
	}
	
	/// <summary>
	/// Starts from "Base repulsor" and adds 0, 1 or 2 "Repulsion module" copies by quality. First()
	/// throws if either template name is missing.
	/// </summary>
	public static ArtifactGameModel GenerateNewRepulsor(Quality qual) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		ArtifactTemplate baseRepulsor = artifactManager.ArtifactTemplates.Where(a => a.name=="Base repulsor").First();
		
		ArtifactGameModel newRepulsor = new ArtifactGameModel();
		newRepulsor.FromTemplate(baseRepulsor);
		
		ComponentTemplate bonus = artifactManager.ComponentTemplates.Where(c => c.name == "Repulsion module").First();
		
		int bump = 0;
		
		if (qual == Quality.MED) {
			bump = 1;
		}
		else if (qual == Quality.HIGH) {
			bump = 2;
		}
		
		for (int i=0; i<bump; i++) {
			ComponentGameModel c = new ComponentGameModel();
			c.FromTemplate(bonus);
			newRepulsor.AddComponent(c);
		}
		
		if (qual == Quality.LOW) {
			newRepulsor.name = "Light repulsor";
			newRepulsor.baseCost = 500;
		}
		else if (qual == Quality.MED) {
			newRepulsor.name = "Medium repulsor";
			newRepulsor.baseCost = 1000;
		}
		else {
			newRepulsor.name = "Heavy repulsor";
			newRepulsor.baseCost = 1500;
		}
		
		newRepulsor.EquipmentLabel = EquipmentLabels.ACTIVE_SHIELD;
		
		return newRepulsor;
	}
	
	
	/// <summary>
	/// Sensors get their detection components and, when active, extra range boosters and the higher
	/// price table.
	/// </summary>
	public static ArtifactGameModel GenerateNewSensor(ArtifactTemplateManager.DetectionTypes? d1, ArtifactTemplateManager.DetectionTypes? d2, Quality qual, bool activeSensor) {
		return GenerateNewSensorOrCloak(d1, d2, qual, true, activeSensor);
	}
	
	
	/// <summary>
	/// Cloaks pass activeSensor as false, but they still use the higher price table and boosters
	/// because the passive-price branch requires sensor to be true.
	/// </summary>
	public static ArtifactGameModel GenerateNewCloak(ArtifactTemplateManager.DetectionTypes? d1, ArtifactTemplateManager.DetectionTypes? d2, Quality qual) {
		return GenerateNewSensorOrCloak(d1, d2, qual, false, false);
	}
	
	
	/// <summary>
	/// Starts from "Small power recharger" and adds 0, 1 or 2 "Small recharger" copies. The name is
	/// then set from the quality rather than kept from the template.
	/// </summary>
	public static ArtifactGameModel GenerateNewPowerGenerator(Quality qual) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		ArtifactTemplate baseGen = artifactManager.ArtifactTemplates.Where(a => a.name=="Small power recharger").FirstOrDefault();
		
		ArtifactGameModel newGen = new ArtifactGameModel();
		newGen.FromTemplate(baseGen);
		
		int bump = 0;
		if (qual == Quality.LOW) {
			bump = 0;
			newGen.baseCost = 500;
			newGen.name = "Small power recharger";
		}
		else if (qual == Quality.MED) {
			bump = 1;
			newGen.baseCost = 1000;
			newGen.name = "Medium power recharger";
		}
		else if (qual == Quality.HIGH) {
			bump = 2;
			newGen.baseCost = 2000;
			newGen.name = "High power recharger";
		}
		
		ComponentTemplate upgrade = artifactManager.ComponentTemplates.Where(a => a.name=="Small recharger").FirstOrDefault();
		
		for (int i=0; i<bump; i++) {
			ComponentGameModel c = new ComponentGameModel();
			c.FromTemplate(upgrade);
			newGen.AddComponent(c);
		}
		
		return newGen;
	}
	
	/// <summary>
	/// Builds a hack tool from "base hack tool", then fills a target number of attach points with
	/// components that boost the chosen hack effect.
	/// </summary>
	public static ArtifactGameModel GenerateNewHackTool(HackEffects? hackPower, Quality qual) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		// A null or TROJAN_STRENGTH request is replaced by a random effect other than
		// TROJAN_STRENGTH.
		if (hackPower == null || hackPower == HackEffects.TROJAN_STRENGTH) {
			hackPower = NumericUtilities.Random(((HackEffects[])Enum.GetValues(typeof(HackEffects))).Where( e => e != HackEffects.TROJAN_STRENGTH) );
		}
		
		// The name is compared in lowercase, so the template's capitalisation does not matter.
		ArtifactTemplate baseArtifact = artifactManager.ArtifactTemplates.Where(a => a.name.ToLower() == "base hack tool").FirstOrDefault();
		
		if (baseArtifact == null) {
			throw new Exception("Could not find base hack tool");
		}
		
		ArtifactGameModel newBase = new ArtifactGameModel();
		newBase.FromTemplate(baseArtifact);
		
		List<ComponentTemplate> bonusComponents = new List<ComponentTemplate>();
		
		// Collects every component whose bonus field for the chosen effect is positive.
		foreach (ComponentTemplate cTemp in artifactManager.ComponentTemplates ) {
			if (hackPower == HackEffects.FIREWALL_STRENGTH && cTemp.firewallBonus > 0) {
				bonusComponents.Add(cTemp);
			}
			else if (hackPower == HackEffects.SCRAMBLE_POWER && cTemp.scrambleBonus > 0) {
				bonusComponents.Add(cTemp);
			}
			else if (hackPower == HackEffects.TRAVEL_SPEED && cTemp.travelBonus > 0) {
				bonusComponents.Add(cTemp);
			}
			else if (hackPower == HackEffects.TROJAN_STRENGTH && cTemp.trojanBonus > 0) {
				bonusComponents.Add(cTemp);
			}
		}
		
		if (bonusComponents.Any() == false) {
			throw new Exception("Can't find components with hack effect: "+hackPower);
		}
		
		int averageTechSlots = Mathf.RoundToInt((float)minMaxTechSlots.Average());
		
		// The base's own required slots count toward the target. Example: a MED roll of 8 with a
		// base using 2 gives a target of 6. slotsUsed counts only the added components, base excluded.
		int slotsUsedByBase = newBase.GetAttachPointsRequired().Values.Sum();

		int targetSlots = 0;
		
		// The upper bounds are exclusive: LOW rolls 4–5, MED 7–8, HIGH 9–12. If the base needs as
		// many points as the roll, the target is 0 or less and no component is added.
		if (qual == Quality.LOW) {
			targetSlots += UnityEngine.Random.Range(4, 6) - slotsUsedByBase;
		}
		else if (qual == Quality.MED) {
			targetSlots += UnityEngine.Random.Range(7, 9) - slotsUsedByBase;
		}
		else {
			targetSlots += UnityEngine.Random.Range(9, 13) - slotsUsedByBase;
		}
		
		int slotsUsed = 0;
		int loopBreaker = 100;
		while (slotsUsed < targetSlots && loopBreaker > 0) {
			loopBreaker--;
			// more slots but can't afford them
			ComponentTemplate requestedComponent = NumericUtilities.Random(bonusComponents.Where(c=>c.attachmentPointsRequiredMinMax[artifactManager.slotTypes[ArtifactTemplateManager.AttachmentTypes.TECH]][0] <= (targetSlots - slotsUsed)));
			// Throws when no bonus component fits the remaining points.
			if (requestedComponent == null) {
				throw new Exception("Could not find a component template with slots required less than "+(targetSlots - slotsUsed));
			}
			
			ComponentGameModel c = new ComponentGameModel();
			c.FromTemplate(requestedComponent);
			
			newBase.AddComponent(c);
			// Recomputed from the whole artifact minus the base, so points of every slot type that
			// an added component needs count toward the target.
			slotsUsed = newBase.GetAttachPointsRequired().Values.Sum() - slotsUsedByBase;
		}
		
		// The label defaults to "firewaller", so FIREWALL_STRENGTH needs no branch of its own.
		string effectLabel = "firewaller";
		
		if (hackPower == HackEffects.SCRAMBLE_POWER) {
			effectLabel = "scrambler";
		}
		else if (hackPower == HackEffects.TRAVEL_SPEED) {
			effectLabel = "decrypter";
		}
		else if (hackPower == HackEffects.TROJAN_STRENGTH) {
			effectLabel = "trojan";
		}
		
		// Names follow the form "Level 2 scrambler", and prices are 1000, 2000 and 3000.
		if (qual == Quality.LOW) {
			newBase.name = "Level 1 "+effectLabel;
			newBase.baseCost = 1000;
		}
		else if (qual == Quality.MED) {
			newBase.name = "Level 2 "+effectLabel;
			newBase.baseCost = 2000;
		}
		else {
			newBase.name = "Level 3 "+effectLabel;
			newBase.baseCost = 3000;
		}
		
		return newBase;
	}
	
	/// <summary>
	/// Builds a "Standard suit" with 12 copies of the top provider for every attachment type. When
	/// makeKnown is true, the suit is also added to the current domain's market and purchased.
	/// </summary>
	public static ArtifactGameModel GenerateMegaSuit(bool makeKnown = true) {
		
		if (artifactManager == null) {
			Initialise();
		}
		
		ArtifactGameModel megaSuit = new ArtifactGameModel();
		ArtifactTemplate suitTemplate = artifactManager.ArtifactTemplates.Where(a => a.name=="Standard suit").First();
		
		megaSuit.FromTemplate(suitTemplate);
		
		int totalComponents = 12;
		foreach (ArtifactTemplateManager.AttachmentTypes attach in (ArtifactTemplateManager.AttachmentTypes[])Enum.GetValues(typeof(ArtifactTemplateManager.AttachmentTypes))) {
			// For each type, uses the provider giving the most slots of that type. First() throws
			// if a type has no provider.
			ComponentTemplate attachPoint = GetAttachPointProviders(attach).First();
			for (int i=0; i<totalComponents; i++) {
				
				ComponentGameModel c = new ComponentGameModel();
				c.FromTemplate(attachPoint);
				megaSuit.AddComponent(c);
			}
		}
		megaSuit.name = "Mega suit";
		
		megaSuit.EquipmentLabel = EquipmentLabels.WPN_SUIT;
		
		if (makeKnown) {
			DomainGameEntity.CurrentDomain.KnowledgeManager.AddItemToMarket(megaSuit, 1.0f);
			DomainGameEntity.CurrentDomain.KnowledgeManager.PurchaseItem(megaSuit);
		}
		
		return megaSuit;
	}
	
	
	/// <summary>
	/// Each bump adds one range booster and one lure as a pair: LOW adds none, MED one pair, HIGH
	/// two pairs. The label is always ACTIVE_SENSOR.
	/// </summary>
	public static ArtifactGameModel GenerateNewProjector(Quality qual) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		ArtifactTemplate baseProj = artifactManager.ArtifactTemplates.Where(a => a.name=="Base projector").First();
		
		// Reached only when First() found a template, since First() throws when nothing matches.
		if (baseProj == null) {
			throw new Exception("Could not find base projector artifact");
		}
		
		ArtifactGameModel newProj = new ArtifactGameModel();
		newProj.FromTemplate(baseProj);
		
		ComponentTemplate range = artifactManager.ComponentTemplates.Where(c => c.name == "Short range booster").First();
		
		ComponentTemplate lure = artifactManager.ComponentTemplates.Where(c => c.name == "Base lure").First();
		
		int bump = 0;
		
		if (qual == Quality.MED) {
			bump = 1;
		}
		else if (qual == Quality.HIGH) {
			bump = 2;
		}
		
		for (int i=0; i<bump; i++) {
			ComponentGameModel c = new ComponentGameModel();
			c.FromTemplate(range);
			newProj.AddComponent(c);
			
			ComponentGameModel b = new ComponentGameModel();
			b.FromTemplate(lure);
			newProj.AddComponent(b);
		}
		
		if (qual == Quality.LOW) {
			newProj.name = "Light projector";
			newProj.baseCost = 2000;
		}
		else if (qual == Quality.MED) {
			newProj.name = "Medium projector";
			newProj.baseCost = 4000;
		}
		else if (qual == Quality.HIGH) {
			newProj.name = "Heavy projector";
			newProj.baseCost = 6000;
		}
		
		newProj.EquipmentLabel = EquipmentLabels.ACTIVE_SENSOR;
		
		return newProj;
	}
	
	
	
	/// <summary>
	/// Resolves up to two detection types and picks the cloak, active or passive base by lowercase
	/// name. It then adds base components and a random choice from matching sensor-slot components,
	/// and names and prices the item.
	/// </summary>
	private static ArtifactGameModel GenerateNewSensorOrCloak(ArtifactTemplateManager.DetectionTypes? d1, ArtifactTemplateManager.DetectionTypes? d2, Quality qual, bool sensor, bool activeSensor) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		// get base
		List<DetectionType> dType = new List<DetectionType>();
		
		if (d1 != null) {
			dType.Add(artifactManager.detectionTypes[(ArtifactTemplateManager.DetectionTypes)d1]);
		}
		if (d2 != null) {
			dType.Add(artifactManager.detectionTypes[(ArtifactTemplateManager.DetectionTypes)d2]);
		}
		
		// With neither detection type given, one random type is used.
		if (dType.Any() == false) {
			// default for testing
			d1 = EnumExtensions.RandomEnum<ArtifactTemplateManager.DetectionTypes>();
			dType.Add(artifactManager.detectionTypes[(ArtifactTemplateManager.DetectionTypes)d1]);
		}
		
		string name = "";
		
		if (!sensor) {
			name = "base cloak";
		}
		else if (activeSensor) {
			name = "base active sensor";
		}
		else {
			name = "base passive sensor";
		}
		
		ArtifactTemplate baseSensor = artifactManager.ArtifactTemplates.Where(a => a.name.ToLower()==name).First();
		
		
		
		if (baseSensor == null) {
			throw new Exception("Could not find base sensor artifact of "+(sensor?"sensor":"cloak")+" of "+d1+" and/or "+d2);
		}
		
		ArtifactGameModel newSensor = new ArtifactGameModel();
		newSensor.FromTemplate(baseSensor);
		
		int bump = 0;
		int targetComponents = 0; // upper limits
		
		// Sets the base-component copies and the number of random picks: LOW 0 and 2, MED 1 and 3
		// plus Dice.Roll(2), HIGH 2 and 4 plus Dice.Roll(3).
		if (qual == Quality.LOW) {
			bump = 0;
			targetComponents = 2;
		}
		else if (qual == Quality.MED) {
			bump = 1;
			targetComponents = 2 + 1 + Dice.Roll(2);
		}
		else if (qual == Quality.HIGH) {
			bump = 2;
			targetComponents = 2 + 2 + Dice.Roll(3);
		}
		else {
			targetComponents = 2;
		}
		
		// The base component is "Multiphasic sensor" for sensors and "Cloak base" for cloaks.
		ComponentTemplate baseComp = null;
		if (sensor) {
			baseComp = artifactManager.ComponentTemplates.Where(c=>c.name=="Multiphasic sensor").First();
		}
		else {
			baseComp = artifactManager.ComponentTemplates.Where(c=>c.name=="Cloak base").First();
		}
		
		// 1 for base
		targetComponents += baseComp.attachmentPointsRequiredMinMax.Values.Sum(v=>v[0]);
		
		for (int i=0; i<bump; i++) {
		
			ComponentGameModel c = new ComponentGameModel();
			c.FromTemplate(baseComp);
			newSensor.AddComponent(c);
		}
		
		List<ComponentTemplate> possSelect = new List<ComponentTemplate>();
		List<ComponentTemplate> possSelect2 = new List<ComponentTemplate>();
		
		// Only components requiring a SENSORS slot with a single detection entry (sensor) or
		// stealth entry (cloak) are considered.
		foreach (ComponentTemplate cTemp in artifactManager.ComponentTemplates ) {
			if (cTemp.attachmentPointsRequiredMinMax.ContainsKey(artifactManager.slotTypes[ArtifactTemplateManager.AttachmentTypes.SENSORS])) {
				
				if (sensor) {
					
					if (cTemp.detectionTypeMinMax.Count == 1) {
						foreach (KeyValuePair<DetectionType, int[]> kvp in cTemp.detectionTypeMinMax) {
							// A sensor component qualifies only if its single detection type was
							// requested and its minimum is exactly 5.
							if (dType.Contains(kvp.Key) && kvp.Value[0] == 5) {
								possSelect.Add(cTemp);
								possSelect2.Add(cTemp);
								break;
							}
							else {
								possSelect2.Add(cTemp);
							}
							
						}
					}
				}
				else {
					
					if (cTemp.stealthTypeMinMax.Count == 1) {
						foreach (KeyValuePair<DetectionType, int[]> kvp in cTemp.stealthTypeMinMax) {
							// A cloak component qualifies only if its single stealth type was
							// requested and its minimum is negative.
							if (dType.Contains(kvp.Key) && kvp.Value[0] < 0) {
								possSelect.Add(cTemp);
								possSelect2.Add(cTemp);
								break;
							}
							else {
								possSelect2.Add(cTemp);
							}
							
						}
					}
				}
				
				
			}
		}
		
		if (possSelect.Any() == false) {
			throw new Exception("Could not find components for "+(sensor?"sensor":"cloak")+" of "+d1+" and/or "+d2);
		}
		
		int componentsAdded = 0;
		int loopBreaker = 100;
		// Adds exactly targetComponents random picks, repeats allowed. With a MED roll of 1 and a
		// base component needing 1 point, that is 5 picks.
		for (; componentsAdded < targetComponents && loopBreaker > 0; componentsAdded++) {
			loopBreaker--;
			ComponentTemplate x = NumericUtilities.Random(possSelect);
				ComponentGameModel c = new ComponentGameModel();
				c.FromTemplate(x);
				newSensor.AddComponent(c);
		}
		
		if (loopBreaker == 0) {
			throw new Exception("Sanity check blew up on sensor generation");
		}
		
		// Naming runs before the boosters below are added, so the range test inside
		// GenerateSensorName, which picks the label, does not see them.
		newSensor.name = GenerateSensorName(newSensor, qual);
		
		// Passive sensors cost 500, 1000 or 2000. Active sensors and cloaks cost 1000, 2000 or
		// 4000 and also get one booster at MED and two at HIGH.
		if (sensor && !activeSensor) {
			if (qual == Quality.LOW) {
				newSensor.baseCost = 500;
			}
			else if (qual == Quality.MED) {
				newSensor.baseCost = 1000;
			}
			else if (qual == Quality.HIGH) {
				newSensor.baseCost = 2000;
			}
		}
		else {
			ComponentTemplate boost = artifactManager.ComponentTemplates.Where(t => t.name == "Short range booster").First();
			if (qual == Quality.LOW) {

				newSensor.baseCost = 1000;
			}
			else if (qual == Quality.MED) {
				newSensor.baseCost = 2000;
				newSensor.AddComponent(boost);
			}
			else if (qual == Quality.HIGH) {

				newSensor.baseCost = 4000;
				newSensor.AddComponent(boost);
				newSensor.AddComponent(boost);
			}
		}
		
		return newSensor;
	}
	
	/// <summary>
	/// Picks a base stim whose components hold exactly one stimulant, for this attribute, with
	/// value 1. It then adds copies of that stim's component and a few stims for other attributes.
	/// </summary>
	public static ArtifactGameModel GenerateNewStim(AgentTemplate.Attributes attribute, Quality qual) {
		if (artifactManager == null)
		{
			Initialise();
		}
		
		// get only stim attributes with a single effect
		ArtifactTemplate baseArt = NumericUtilities.Random(
			artifactManager.templatesWithStimulantProperties()
				.Select(a=>new {a, stimComponents=a.components.SelectMany(c=>c.stimulants)})
				.Where(a=>a.stimComponents.Count()==1 && a.stimComponents.First().Key==attribute && a.stimComponents.Sum(kvp=>kvp.Value)==1)
				.Select(a=>a.a)
			);
		
		if (baseArt == null) {
			throw new Exception("Could not find base stim for attribute: "+attribute);
		}
		
		ArtifactGameModel newArtifact = new ArtifactGameModel();
		newArtifact.FromTemplate(baseArt);
		
		newArtifact.EquipmentLabel = EquipmentLabels.STIM;
		
		AgentTemplate.Attributes[] attributes = ((AgentTemplate.Attributes[])Enum.GetValues(typeof(AgentTemplate.Attributes)));
		
		// default attribute-specific
		int bump = 0;
		
		// default multi-attribute - don't too much impact on NPCs
		int otherAttributeBump = 0;
		int otherAttributeStims = 0;
		
		if (qual == Quality.LOW) {
			
			// Range(1, 2) always returns 1, so LOW adds one other stim once. MED adds 1–2 other
			// stims once, and HIGH adds 2–3 other stims once or twice.
			bump = 1;
			otherAttributeBump = UnityEngine.Random.Range(1, 2);
			otherAttributeStims = 1;
		}
		else if (qual == Quality.MED) {
			
			bump = 2;
			otherAttributeBump = UnityEngine.Random.Range(1, 3);
			otherAttributeStims = 1;
		}
		else if (qual == Quality.HIGH) {
			
			bump = 3;
			otherAttributeBump = UnityEngine.Random.Range(2, 4);
			otherAttributeStims = UnityEngine.Random.Range(1, 3);
		}
		
		// The primary stim is the first component giving exactly 1 to the attribute, and it is
		// added 1, 2 or 3 times.
		ComponentTemplate primaryStim = artifactManager.ComponentTemplates.Where(c => c.stimulants.ContainsKey(attribute) && c.stimulants[attribute]==1).FirstOrDefault();
		
		if (primaryStim == null) {
			throw new Exception("Cannot find stim component template for "+attribute);
		}
		
		for (int i=0; i<bump; i++) {
		
				ComponentGameModel c = new ComponentGameModel();
				c.FromTemplate(primaryStim);
				newArtifact.AddComponent(c);
		}

		if (otherAttributeBump > 0) {
			// Takes the first catalog stims that do not touch the attribute, in catalog order. The
			// query is deferred and is evaluated again by Count() and by each pass of the loops
			// below.
			IEnumerable<ComponentTemplate> otherStims = artifactManager.ComponentTemplates.Where(c => c.stimulants.Any() && !c.stimulants.ContainsKey(attribute)).Take(otherAttributeBump);
			
			// Throws if the catalog has fewer such stims than were rolled.
			if (otherStims.Count() != otherAttributeBump) {
				throw new Exception("Cannot find minor stim component options, need " + otherAttributeBump);
			}
			
			// Every chosen stim is added once per round. HIGH with 2 stims and 2 rounds adds 4
			// components on top of the 3 primary copies.
			for (int j=0; j<otherAttributeStims; j++) {
				foreach (ComponentTemplate osc in otherStims) {
					ComponentGameModel c = new ComponentGameModel();
					c.FromTemplate(osc);
					
					newArtifact.AddComponent(c);
				}
			}
		}
		
		if (qual == Quality.LOW) {
			newArtifact.baseCost = 1000;
			// The name gets a quality prefix in front of the lowercased template name, such as
			// "Extra " followed by that name.
			newArtifact.name = "Extra " + newArtifact.name.ToLower();
		}
		else if (qual == Quality.MED) {
			newArtifact.baseCost = 2000;
			newArtifact.name = "Super " + newArtifact.name.ToLower();
		}
		else if (qual == Quality.HIGH) {
			newArtifact.baseCost = 4000;
			newArtifact.name = "Ultra " + newArtifact.name.ToLower();
		}
		
		return newArtifact;
	}
	
	
	/// <summary>
	/// Rates a total as LOW, MED or HIGH by how close it is to the min, average and max. With
	/// methods {2,10} and effects {1,6}: min 3, max 16, average 9 (9.5 truncated). A total of 12
	/// gives MED and 14 gives HIGH.
	/// </summary>
	private static Quality GetOffensiveQualityLevel(int totalBonus, bool includeEffects = true) {
		int minVal = minMaxOffensiveMethods[0];
		int maxVal = minMaxOffensiveMethods[1];
		
		int averageOffVal = (int)minMaxOffensiveMethods.Average();
		
		if (includeEffects) {
			minVal += minMaxOffensiveEffects[0];
			maxVal += minMaxOffensiveEffects[1];
			
			averageOffVal = (int)((minVal+maxVal)/2f);
		}
		
		Quality qual = Quality.LOW;
		// Ties keep the lower level, because both tests use strict less-than.
		if (Mathf.Abs(totalBonus - averageOffVal) < Mathf.Abs(totalBonus - minVal)) {
			qual = Quality.MED;
		}
		if (Mathf.Abs(totalBonus - maxVal) < Mathf.Abs(totalBonus - averageOffVal)) {
			qual = Quality.HIGH;
		}
		
		return qual;
	}
	
	/// <summary>
	/// Does the same rating for one {min, max} pair. For {1,5} the average is 3: a total of 2 ties
	/// between min and average and stays LOW, while 4 gives MED.
	/// </summary>
	private static Quality GetQualityLevel(int[] minMaxes, int totalBonus) {
		int minVal = minMaxes[0];
		int maxVal = minMaxes[1];
		
		int averageOffVal = (int)minMaxes.Average();
		
		Quality qual = Quality.LOW;
		if (Mathf.Abs(totalBonus - averageOffVal) < Mathf.Abs(totalBonus - minVal)) {
			qual = Quality.MED;
		}
		if (Mathf.Abs(totalBonus - maxVal) < Mathf.Abs(totalBonus - averageOffVal)) {
			qual = Quality.HIGH;
		}
		
		return qual;
	}
	
	/// <summary>
	/// Returns fresh models of templates that have a positive offensive minimum for the effect and
	/// for the method; a null argument matches any value.
	/// </summary>
	private static List<ArtifactGameModel> GetMatchingArtifacts(ArtifactTemplateManager.DamageMethods? method, ArtifactTemplateManager.DamageEffects? effect) {
		
		IEnumerable<ArtifactTemplate> matchingTemplates = artifactManager.ArtifactTemplates
			.Select(t=>new {t, damageEffects=t.components.SelectMany(c=>c.offensiveDamageEffectMinMax.Where(kvp=>kvp.Value[0] > 0).Select(kvp=>kvp.Key.label))})
			.Select(a=>new {a.t, a.damageEffects, damageMethods=a.t.components.SelectMany(c=>c.offensiveDamageMethodMinMax.Where(kvp=>kvp.Value[0] > 0).Select(kvp=>kvp.Key.label))})
			.Where(a => (effect==null || a.damageEffects.Contains(effect.Value)) && (method==null || a.damageMethods.Contains(method.Value)))
			.Select(a=>a.t);
		
		List<ArtifactGameModel> matches = new List<ArtifactGameModel>();
		
		foreach (ArtifactTemplate a in matchingTemplates) {
			ArtifactGameModel amx = new ArtifactGameModel();
			amx.FromTemplate(a);
			matches.Add(amx);
		}
		
		return matches;
	}
	
	/// <summary>
	/// Pools every positive offensive method and effect across the template's components and
	/// requires both pools to equal the given sets. It adds BASE into the caller's effects set, so
	/// the set passed in is changed.
	/// </summary>
	private static bool HasThisAndOnlyThis(ArtifactTemplate template, HashSet<ArtifactTemplateManager.DamageMethods> methods, HashSet<ArtifactTemplateManager.DamageEffects> effects, bool alwaysIncludeBaseEffect = true) {
		
		List<ArtifactTemplate> matchingTemplates = new List<ArtifactTemplate>();
		
		// pool all methods and effects, then compare to range
		
		HashSet<ArtifactTemplateManager.DamageMethods> poolMethods = new HashSet<ArtifactTemplateManager.DamageMethods>();
		HashSet<ArtifactTemplateManager.DamageEffects> poolEffects = new HashSet<ArtifactTemplateManager.DamageEffects>();
		
		if (alwaysIncludeBaseEffect && effects.Contains(ArtifactTemplateManager.DamageEffects.BASE) == false) {
			effects.Add(ArtifactTemplateManager.DamageEffects.BASE);
		}
		
		foreach (ComponentTemplate component in template.components) {
			foreach (KeyValuePair<DamageMethod, int[]> method in component.offensiveDamageMethodMinMax.Where( kvp => kvp.Value[0] > 0)) {
				poolMethods.Add(method.Key.label);
			}
			foreach (KeyValuePair<DamageEffect, int[]> effect in component.offensiveDamageEffectMinMax.Where( kvp => kvp.Value[0] > 0)) {
				poolEffects.Add(effect.Key.label);
			}
		}
		
		// With methods {BEAM} and effects {HEAT}, a template giving positive BEAM, BASE and HEAT
		// matches, but one that also gives BALLISTIC does not.
		return poolMethods.SetEquals(methods) && poolEffects.SetEquals(effects);
	}
	
	/// <summary>
	/// Skips templates that have a bodyPartCategory and builds a new model for each match on every
	/// call.
	/// </summary>
	public static List<ArtifactGameModel> GetArtifactWithThisAndOnlyThisTemplate(HashSet<ArtifactTemplateManager.DamageMethods> methods, HashSet<ArtifactTemplateManager.DamageEffects> effects, bool alwaysIncludeBaseEffect = true) {
		List<ArtifactGameModel> foundMatches = new List<ArtifactGameModel>();
		
		foreach (ArtifactTemplate t in artifactManager.ArtifactTemplates) {
			if (t.bodyPartCategory == null && HasThisAndOnlyThis(t, methods, effects, alwaysIncludeBaseEffect)) {
				ArtifactGameModel ag = new ArtifactGameModel();
				ag.FromTemplate(t);
				foundMatches.Add(ag);
			}
		}
		
		return foundMatches;
	}
	
	/// <summary>
	/// Returns new models of components dealing this effect, ranked by summed minimum damage with
	/// the highest first; those dealing zero are left out.
	/// </summary>
	public static List<ComponentGameModel> GetOffensiveComponents(ArtifactTemplateManager.DamageEffects effect) {
		return artifactManager.ComponentTemplates
				.Select(c=>new { c, totalDamage=c.offensiveDamageEffectMinMax.Where(kvp=>kvp.Key.label==effect).Sum(kvp=>kvp.Value[0])})
				.Where(a=>a.totalDamage > 0)
				.OrderByDescending(a=>a.totalDamage)
				.Select(a=>a.c).ToList().ConvertComponentTemplatesToModels();
	}
	
	
	/// <summary>
	/// Lists components providing points of this type, most slots first, which is why callers use
	/// First() to get the largest provider.
	/// </summary>
	private static List<ComponentTemplate> GetAttachPointProviders(ArtifactTemplateManager.AttachmentTypes attachType) {
		return artifactManager.ComponentTemplates
				.Select(c=>new { c, slotsOfType=c.attachmentPointsProvidedMinMax.Where(kvp => kvp.Key.label==attachType).Sum(kvp=>kvp.Value[0])})
				.Where(a=>a.slotsOfType > 0)
				.OrderByDescending(a=>a.slotsOfType)
				.Select(a=>a.c).ToList();
		
	}
	
	/// <summary>
	/// Drops any component that provides any excluded type. The rest are kept if they provide a
	/// positive total of other types, largest first.
	/// </summary>
	private static List<ComponentTemplate> GetAttachPointProvidersExcluding(params ArtifactTemplateManager.AttachmentTypes[] excludedAttachPoint) {
		
		List<AttachmentType> excluded = excludedAttachPoint.Select(e=>artifactManager.slotTypes[e]).ToList();
		
		return artifactManager.ComponentTemplates
				.Where(c=>!c.attachmentPointsProvidedMinMax.Keys.Intersect(excluded).Any())
				.Select(c=>new { c, slotsOfType=c.attachmentPointsProvidedMinMax.Sum(kvp => kvp.Value[0])})
				.Where(a=>a.slotsOfType > 0)
				.OrderByDescending(a=>a.slotsOfType)
				.Select(a=>a.c).ToList();		
	}
	
	/// <summary>
	/// Works as an extension on a template list and returns a new list of new models, one for each
	/// template.
	/// </summary>
	private static List<ComponentGameModel> ConvertComponentTemplatesToModels(this List<ComponentTemplate> templates) {
		List<ComponentGameModel> newList = new List<ComponentGameModel>();
		
		foreach (ComponentTemplate c in templates) {
			ComponentGameModel cgm = new ComponentGameModel();
			cgm.FromTemplate(c);
			newList.Add(cgm);
		}
		
		return newList;
	}
	
	
	/// <summary>
	/// Does the same ranking as the effect overload, but by damage method.
	/// </summary>
	public static List<ComponentGameModel> GetOffensiveComponents(ArtifactTemplateManager.DamageMethods method) {
		return artifactManager.ComponentTemplates
				.Select(c=>new { c, totalDamage=c.offensiveDamageMethodMinMax.Where(kvp=>kvp.Key.label==method).Sum(kvp=>kvp.Value[0])})
				.Where(a=>a.totalDamage > 0)
				.OrderByDescending(a=>a.totalDamage)
				.Select(a=>a.c).ToList().ConvertComponentTemplatesToModels();
	}

	
	
	/// <summary>
	/// Builds the name from a quality prefix, the non-BASE effects, an optional " scatter" and a
	/// type suffix, setting EquipmentLabel along the way. The dominant method is the one with the
	/// highest bonus, and First() throws if the weapon has none.
	/// </summary>
	public static string GenerateWeaponName(ArtifactGameModel weapon, Quality? qual = null, bool isTrap = false) {
		var methodDict = weapon.GetOffensiveDamageMethodBonuses().OrderByDescending(kvp=>kvp.Value);
		
		ArtifactTemplateManager.DamageMethods method = methodDict.First().Key;
		
		int totalMethod = methodDict.Select(kvp=>kvp.Value).Sum();
		
		var effectDict = weapon.GetOffensiveDamageEffectBonuses().OrderByDescending(kvp=>kvp.Value).ToList();
		
		int totalEffect = effectDict.Sum(kvp=>kvp.Value);
		
		List<ArtifactTemplateManager.DamageEffects> effects = effectDict.Where(kvp => kvp.Key != ArtifactTemplateManager.DamageEffects.BASE).Select(kvp=>kvp.Key).ToList();
		
		StringBuilder generatedName = new StringBuilder();
		
		int totalDamage = totalMethod + totalEffect;
		
		Quality localQualityLevel = Quality.LOW;
		
		if (qual != null) {
			localQualityLevel = (Quality)qual;
		}
		else {
			// Without a given quality, the total of method and effect bonuses is rated against
			// both offensive ranges, so Initialise must have run.
			localQualityLevel = GetOffensiveQualityLevel(totalDamage);
		}
		
		if (method == ArtifactTemplateManager.DamageMethods.BALLISTIC && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM)) {
			generatedName.Append(PistolPrefixes[(int)localQualityLevel]);
		}
		else {
			generatedName.Append(WeaponPrefixesByMagnitude[method][(int)localQualityLevel]);
		}
		
		if (effects.Any()) {
			generatedName.Append(" "+StringUtilities.JoinAsString(effects, ",", "and", true, true).ToString().ToLower());
		}
		
		// Scatter is judged by the average of the scatter values; Average() throws if there are
		// none.
		if (weapon.GetScatter().Values.Average() > 1) {
			generatedName.Append(" scatter");
		}
		
		// The suffix is chosen in this order: ballistic side arm "pistol", melee primary "axe",
		// melee side arm "blade", trap "trap", otherwise a random entry from WeaponSuffixes.
		if (method == ArtifactTemplateManager.DamageMethods.BALLISTIC && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM)) {
			weapon.EquipmentLabel = EquipmentLabels.PISTOL;
			generatedName.Append(" pistol");
		}
		else if (method == ArtifactTemplateManager.DamageMethods.MELEE && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)) {
			weapon.EquipmentLabel = EquipmentLabels.AXE;
			generatedName.Append(" axe");
		}
		else if (method == ArtifactTemplateManager.DamageMethods.MELEE && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM)) {
			weapon.EquipmentLabel = EquipmentLabels.KNIFE;
			generatedName.Append(" blade");
		}
		else if (isTrap) {
			generatedName.Append(" trap");
		}
		else{
			generatedName.Append(" "+NumericUtilities.Random(WeaponSuffixes[method]));
		}
		
		
		// Equipment Label
		if (weapon.GetScatter().Values.Average() > 1) {
			weapon.EquipmentLabel = EquipmentLabels.SCATTER;
		}
		else if (method == ArtifactTemplateManager.DamageMethods.MELEE) {
			if (generatedName.ToString().ToLower().Contains("axe") || weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY)) {
				weapon.EquipmentLabel = EquipmentLabels.AXE;
			}
			else {
				weapon.EquipmentLabel = EquipmentLabels.KNIFE;
			}
		}
		else if (localQualityLevel == Quality.HIGH) {
			if (method == ArtifactTemplateManager.DamageMethods.BEAM) {
				weapon.EquipmentLabel = EquipmentLabels.LG_BEAM;
			}
			else if (method == ArtifactTemplateManager.DamageMethods.BLAST) {
				weapon.EquipmentLabel = EquipmentLabels.LG_BLASTER;
			}
			else if (method == ArtifactTemplateManager.DamageMethods.BALLISTIC) {
				weapon.EquipmentLabel = EquipmentLabels.LG_RIFLE;
			}
		}
		else if (method == ArtifactTemplateManager.DamageMethods.BEAM) {
			weapon.EquipmentLabel = EquipmentLabels.SMALL_BEAM;
		}
		else if (method == ArtifactTemplateManager.DamageMethods.BLAST) {
			weapon.EquipmentLabel = EquipmentLabels.SMALL_BLASTER;
		}
		else if (method == ArtifactTemplateManager.DamageMethods.BALLISTIC) {
			weapon.EquipmentLabel = EquipmentLabels.SMALL_RIFLE;
		}
		
		// catch traps
		if (isTrap) {
			weapon.EquipmentLabel = EquipmentLabels.TRAP;
		}
		
		// catch pistols
		if (method != ArtifactTemplateManager.DamageMethods.MELEE && weapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.SIDE_ARM)) {
			weapon.EquipmentLabel = EquipmentLabels.PISTOL;
		}
		
		return generatedName.ToString();
	}
	
	
	/// <summary>
	/// Names a suit after its most-provided attachment type and sets the matching suit label.
	/// slotBump affects only the computed quality, which is used when qual is null.
	/// </summary>
	public static string GenerateSuitName(ArtifactGameModel suit, int slotBump, Quality? qual)
	{
		Dictionary<ArtifactTemplateManager.AttachmentTypes, int> attachPointsProvided = suit.GetAttachPointsProvided();
		
		int totalSlots = attachPointsProvided.Values.Sum() + slotBump;
		
		if (qual == null) {
			qual = GetQualityLevel(minMaxSlotsProvided, totalSlots);
		}
		
		// Max() throws on an empty dictionary. On a tie, the first type in dictionary order is
		// used.
		int maxSlot = attachPointsProvided.Values.Max();
		
		ArtifactTemplateManager.AttachmentTypes theAttachPoint = attachPointsProvided.First(kvp => kvp.Value == maxSlot).Key;
		
		if (theAttachPoint == ArtifactTemplateManager.AttachmentTypes.WEAPONS) {
			suit.EquipmentLabel = EquipmentLabels.WPN_SUIT;
		}
		else if (theAttachPoint == ArtifactTemplateManager.AttachmentTypes.DEFENSE) {
			suit.EquipmentLabel = EquipmentLabels.SHIELD_SUIT;
		}
		else if (theAttachPoint == ArtifactTemplateManager.AttachmentTypes.SENSORS) {
			suit.EquipmentLabel = EquipmentLabels.SENS_SUIT;
		}
		else if (theAttachPoint == ArtifactTemplateManager.AttachmentTypes.TECH) {
			suit.EquipmentLabel = EquipmentLabels.TECH_SUIT;
		}
		
		// With WEAPONS 7 and DEFENSE 3 at MED, this gives "Medium weapon suit".
		return SuitPrefixes[theAttachPoint][(int)qual] + " " + NumericUtilities.Random(SuitSuffixes[theAttachPoint]).ToLower()+" suit";
	}
	
	/// <summary>
	/// Names a shield or field after its top defensive method (armour) or its top non-BASE effect.
	/// Without a quality, it rates the required DEFENSE slots against minMaxShieldSlots.
	/// </summary>
	public static string GenerateShieldName(ArtifactGameModel shield, Quality? quality, bool isArmourBoost) {
		int totalDefSlots = shield.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.DEFENSE];
		
		int prefixIndex = 0;
		
		if (quality != null) {
			prefixIndex = (int)quality;
		}
		else {
			prefixIndex = (int)GetQualityLevel(minMaxShieldSlots, totalDefSlots);
		}
		
		string name = ShieldPrefixes[prefixIndex];
		
		if (isArmourBoost) {
			// maximum armour - might not be defence if there's one point only
			var maxDefenceBoost = shield.GetDefensiveDamageMethodBonuses().OrderByDescending(kvp=>kvp.Value);
			
			if (maxDefenceBoost.Any()) {
				name += " "+maxDefenceBoost.First().Key.ToString().ToLower();
			}
		}
		else {
			var maxResistBoost = shield.GetDefensiveDamageEffectBonuses().Where(kvp => kvp.Key != ArtifactTemplateManager.DamageEffects.BASE).OrderByDescending(kvp=>kvp.Value);
			
			if (maxResistBoost.Any()) {
				name += " "+maxResistBoost.First().Key.ToString().ToLower();
			}
		}
		
		// A range above 1 makes the item a "field" labelled ACTIVE_SHIELD; otherwise it is a
		// "shield" labelled PASSIVE_SHIELD.
		name += " " +  (shield.GetRange(true) > 1?"field":"shield");
		
		if (shield.GetRange(true) > 1) {
			shield.EquipmentLabel = EquipmentLabels.ACTIVE_SHIELD;
		}
		else {
			shield.EquipmentLabel = EquipmentLabels.PASSIVE_SHIELD;
		}
		
		return name;
	}
	
	
	/// <summary>
	/// Any detection thresholds make the item a sensor; otherwise it is treated as a cloak. Without
	/// a quality, the required SENSORS slots are rated against minMaxSensorSlots.
	/// </summary>
	public static string GenerateSensorName(ArtifactGameModel sensorOrCloak, Quality? quality) {
		int totalSenSlots = sensorOrCloak.GetAttachPointsRequired()[ArtifactTemplateManager.AttachmentTypes.SENSORS];
		
		int prefixIndex = 0;
		
		if (quality != null) {
			prefixIndex = (int)quality;
		}
		else {
			prefixIndex = (int)GetQualityLevel(minMaxSensorSlots, totalSenSlots);
		}
		
		string name = SensorPrefixes[prefixIndex];
		
		if (sensorOrCloak.GetDetectionThresholds().Any()) {
			// Only thresholds above 5 count, so a sensor whose thresholds are all 5 or less throws
			// below.
			var maxDectectionBoost =  sensorOrCloak.GetDetectionThresholds().Where(kvp => kvp.Value > 5).OrderByDescending(kvp=>kvp.Value);
			
			if (maxDectectionBoost.Any()) {
				name += " "+maxDectectionBoost.First().Key.ToString().ToLower();
			}
			else {
				throw new Exception("Could not generate name for new sensor - no sensor boosts found. ");
			}
			
			// A range above 2 gives "scanner" and otherwise "sensor"; the same test at the end
			// sets the active or passive label.
			if (sensorOrCloak.GetRange(true) > 2) {
				name += " scanner";
			}
			else {
				name += " sensor";
			}
		}
		else {
			// The most negative stealth value names the cloak, because the list is sorted
			// ascending.
			var maxStealthBoost = sensorOrCloak.GetStealthProfile().Where(kvp => kvp.Value < 0).OrderBy(kvp=>kvp.Value);
			
			if (maxStealthBoost.Any()) {
				name += " "+maxStealthBoost.First().Key.ToString().ToLower();
			}
			else {
				throw new Exception("Could not generate name for new cloak - no cloak bonuses found. ");
			}
			
			name += " cloak";
		}
		
		if (sensorOrCloak.GetRange(true) > 2) {
			sensorOrCloak.EquipmentLabel = EquipmentLabels.ACTIVE_SENSOR;
		}
		else {
			sensorOrCloak.EquipmentLabel = EquipmentLabels.PASSIVE_SENSOR;
		}
		
		return name;
	}
}

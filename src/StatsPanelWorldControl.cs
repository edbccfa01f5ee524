/*
 * Shows a character's stats: four physical stats as rows of LEDs, and five mental stats each as a
 * main gauge plus a partition gauge. At world-control start the serialized fields are gathered
 * into enum-keyed dictionaries. Once the data delegate initialises, named receivers are
 * registered, and each looks up those dictionaries when a value arrives, so the start setup must
 * run first. Values arrive every tenth of a second after the universe state initialises and stop
 * during game over, game win and main menu.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class StatsPanelWorldControl : WorldControlDataDelegate<StatsPanelWorldControl, StatsPanelDataDelegate> {
	public enum PhysicalStats { Vigor, Acuity, Wits, Grit } //used to identify stats, keep them in a certain order
	public enum MentalStats { Isolation, Destruction, Confined, Death, Combat }

	[SerializeField] private LEDWorldControl[] vigorLEDs;
	[SerializeField] private LEDWorldControl[] acuityLEDs;
	[SerializeField] private LEDWorldControl[] witsLEDs;
	[SerializeField] private LEDWorldControl[] gritLEDs;

	//i don't like the dictionaries... but there's too many gauges to make a mess of things
	//keyed by stat
	Dictionary<PhysicalStats, LEDWorldControl[]> ledArrays = new Dictionary<PhysicalStats, LEDWorldControl[]>(EnumComparer<PhysicalStats>.Comparer);

	[SerializeField] private GaugeWorldControl isolationGauge;
	[SerializeField] private GaugeWorldControl isolationPartitionGauge;
	[SerializeField] private GaugeWorldControl destructionGauge;
	[SerializeField] private GaugeWorldControl destructionPartitionGauge;
	[SerializeField] private GaugeWorldControl confinedGauge;
	[SerializeField] private GaugeWorldControl confinedPartitionGauge;
	[SerializeField] private GaugeWorldControl deathGauge;
	[SerializeField] private GaugeWorldControl deathPartitionGauge;
	[SerializeField] private GaugeWorldControl combatGauge;
	[SerializeField] private GaugeWorldControl combatPartitionGauge;

	/// <summary>
	/// Filled once at start; the receiver lambdas index these maps, so a value for a stat missing
	/// here throws KeyNotFoundException.
	/// </summary>
	Dictionary<MentalStats, GaugeWorldControl> characterGauges = new Dictionary<MentalStats, GaugeWorldControl>();
	Dictionary<MentalStats, GaugeWorldControl> partitionGauges = new Dictionary<MentalStats, GaugeWorldControl>();
	UnityEngine.GameObject lastSelectedGameObject;

	/// <summary>
	/// Dictionary.Add throws on an existing key, so this setup can run only once per instance; an
	/// unassigned array or gauge is stored as null and fails only when its stat is first updated.
	/// </summary>
	protected override void OnWorldControlDataDelegateStart () {
		//ugly, but probably the cleanest way to do this :UGH:
		ledArrays.Add(PhysicalStats.Vigor, vigorLEDs);
		ledArrays.Add(PhysicalStats.Acuity, acuityLEDs);
		ledArrays.Add(PhysicalStats.Wits, witsLEDs);
		ledArrays.Add(PhysicalStats.Grit, gritLEDs);

		characterGauges.Add(MentalStats.Isolation, isolationGauge);
		characterGauges.Add(MentalStats.Destruction, destructionGauge);
		characterGauges.Add(MentalStats.Confined, confinedGauge);
		characterGauges.Add(MentalStats.Death, deathGauge);
		characterGauges.Add(MentalStats.Combat, combatGauge);

		partitionGauges.Add(MentalStats.Isolation, isolationPartitionGauge);
		partitionGauges.Add (MentalStats.Destruction, destructionPartitionGauge);
		partitionGauges.Add (MentalStats.Confined, confinedPartitionGauge);
		partitionGauges.Add (MentalStats.Death, deathPartitionGauge);
		partitionGauges.Add (MentalStats.Combat, combatPartitionGauge);
	}

	public override void ConfigureDelegate (ref float updateRate, ref Type initialiseAfterGameState, ref Type[] suspendOnGameState) {
		updateRate = 0.1f; //10 updates per second is more than enough
		initialiseAfterGameState = typeof(UniverseGameState);
		suspendOnGameState = new[] {typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState)};
	}

	public override void OnPostDataDelegateInitialisation () {
		//world control registration
		DataDelegate.RegisterDataReceiver<int>("deadnautVigor", x => SetLEDBarValue(PhysicalStats.Vigor, x));
		// Physical stats arrive as integers counting how many LEDs to light.
		DataDelegate.RegisterDataReceiver<int>("deadnautAcuity", x => SetLEDBarValue(PhysicalStats.Acuity, x));
		DataDelegate.RegisterDataReceiver<int>("deadnautWits", x => SetLEDBarValue(PhysicalStats.Wits, x));
		DataDelegate.RegisterDataReceiver<int>("deadnautGrit", x => SetLEDBarValue(PhysicalStats.Grit, x));

		DataDelegate.RegisterDataReceiver<float>("deadnautIsolation", x => characterGauges[MentalStats.Isolation].SetTargetValue(x));
		DataDelegate.RegisterDataReceiver<float>("deadnautDestruction", x => characterGauges[MentalStats.Destruction].SetTargetValue(x));
		DataDelegate.RegisterDataReceiver<float>("deadnautConfined", x => characterGauges[MentalStats.Confined].SetTargetValue(x));
		DataDelegate.RegisterDataReceiver<float>("deadnautDeath", x => characterGauges[MentalStats.Death].SetTargetValue(x));
		DataDelegate.RegisterDataReceiver<float>("deadnautCombat", x => characterGauges[MentalStats.Combat].SetTargetValue(x));

		// Partition gauges listen under their own data names, so each mental stat's two gauges are
		// driven independently.
		DataDelegate.RegisterDataReceiver<float>("deadnautPartitionIsolation", x => partitionGauges[MentalStats.Isolation].SetTargetValue(x));
		DataDelegate.RegisterDataReceiver<float>("deadnautPartitionDestruction", x => partitionGauges[MentalStats.Destruction].SetTargetValue(x));
		DataDelegate.RegisterDataReceiver<float>("deadnautPartitionConfined", x => partitionGauges[MentalStats.Confined].SetTargetValue(x));
		DataDelegate.RegisterDataReceiver<float>("deadnautPartitionDeath", x => partitionGauges[MentalStats.Death].SetTargetValue(x));
		DataDelegate.RegisterDataReceiver<float>("deadnautPartitionCombat", x => partitionGauges[MentalStats.Combat].SetTargetValue(x));
	}

	//IMPORTANT NOTE: this enables or disables LEDS in order LEFT to RIGHT
	private void SetLEDBarValue(PhysicalStats stat, int value) {
		LEDWorldControl[] ledArray = ledArrays[stat];
		int highestValue = ledArray.Length;
		// Clamping to the bar's length and then subtracting one turns the count into the index of
		// the last lit LED: with four LEDs, 2 gives index 1 (first two lit), 0 or any negative
		// gives -1 (all off), and 9 gives 3 (all lit).
		value = Mathf.Clamp(value, 0, highestValue) - 1;

		// Each LED gets an explicit on or off on every call, so lowering the value turns off the
		// LEDs beyond the new count.
		for(int x = 0; x < ledArray.Length; x++) {
			if (x <= value)
				ledArray[x].TurnOn();
			else
				ledArray[x].TurnOff();
		}
	}
}

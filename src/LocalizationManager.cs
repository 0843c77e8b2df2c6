/*
 * Maps text keys to English strings through the shared instance i, created when the class is first
 * used. Game reads GO, YOU_WIN and YOU_LOSE from it.
 */
using System.Collections.Generic;

// The game's texts by key, in English.
public class LocalizationManager
{
	public static LocalizationManager i = new LocalizationManager ();

	Dictionary<string, string> texts = new Dictionary<string, string>
	{
		{ "PRICE", "PRICE" },
		{ "ENGINE_INFO", "MORE POWER FROM THE ENGINE" },
		{ "GEARBOX_INFO", "FASTER GEAR CHANGES" },
		{ "NITRO_INFO", "LONGER NITRO BOOST" },
		{ "TYRES_INFO", "MORE GRIP AT THE START" },
		{ "WEIGHT_INFO", "LESS WEIGHT, LESS GRIP" },
		{ "MILE_1_4", "1/4 MILE" },
		{ "MILE_1_2", "1/2 MILE" },
		{ "PERFECT_START", "PERFECT START" },
		{ "GOOD_START", "GOOD START" },
		{ "SLOW_START", "SLOW START" },
		{ "WHEELSPIN_START", "WHEELSPIN" },
		{ "PERFECT_SHIFT", "PERFECT SHIFT" },
		{ "GOOD_SHIFT", "GOOD SHIFT" },
		{ "EARLY_SHIFT", "EARLY SHIFT" },
		{ "LATE_SHIFT", "LATE SHIFT" },
		{ "GO", "GO!" },
		{ "YOU_WIN", "YOU WIN" },
		{ "YOU_LOSE", "YOU LOSE" }
	};

	public string GetText (string key)
	{
		// A key missing from the table throws KeyNotFoundException.
		return texts [key];
	}
}

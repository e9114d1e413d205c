/*
 * Sends achievement unlocks to GameServices, mapping each enum member to an ID string by its
 * position and reporting each ID at most once per run.
 */
using System.Collections.Generic;
using UnityEngine;

public class Achievements : MonoBehaviour {

	public enum ACHIEVEMENTS {
		all_AR_levels,
		bop_2_flyer_enemies_at_once,
		break_all_breakables,
		complete_10_levels,
		complete_20_levels,
		complete_30_levels,
		die_all_the_ways,
		find_gem_inside_enemy,
		get_5_stars,
		get_10_stars,
		get_30_stars,
		levitate,
		reset_data_after_finish,
		thank_you,
	}

	/// <summary>
	/// IDs already sent; static, so it lasts for the whole run and is never cleared here.
	/// </summary>
	private static List<string> reported = new List<string>();

	/// <summary>
	/// Indexed by enum ordinal, so the entry order must match the ACHIEVEMENTS declaration order.
	/// </summary>
	public static string[] achievements = {
		"",
		"YOUR_ACHIEVEMENT_ID_1",
		"YOUR_ACHIEVEMENT_ID_2",
		"YOUR_ACHIEVEMENT_ID_3",
		"YOUR_ACHIEVEMENT_ID_4",
		"YOUR_ACHIEVEMENT_ID_5",
		"YOUR_ACHIEVEMENT_ID_6",
		"YOUR_ACHIEVEMENT_ID_7",
		"YOUR_ACHIEVEMENT_ID_8",
		"YOUR_ACHIEVEMENT_ID_9",
		"YOUR_ACHIEVEMENT_ID_10",
		"YOUR_ACHIEVEMENT_ID_11",
		"YOUR_ACHIEVEMENT_ID_12",
		"YOUR_ACHIEVEMENT_ID_13",
	};

	public static void report (ACHIEVEMENTS id) {
		string achievement_id = achievements[(int)id];

		if (!reported.Contains(achievement_id)) {
			Debug.Log("Achievement: "+achievement_id);
			GameServices.ReportAchievement(achievement_id);
			reported.Add(achievement_id);
		}
	}
}

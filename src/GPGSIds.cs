/*
 * Holds the achievement identifiers as string constants, one per achievement, so other code can
 * refer to each by a name instead of repeating its literal. The class has no state or methods.
 * Because the fields are const, their values are copied into calling code at compile time, so
 * changing one needs that code recompiled too.
 */
using Com.Google.Android.Gms.Common.Api;
using AOT;


public static class GPGSIds
{
		public const string achievement_die_hard = "ACHIEVEMENT_ID_DIE_HARD"; 
		public const string achievement_wrong_button = "ACHIEVEMENT_ID_WRONG_BUTTON"; 
		public const string achievement_defeat_the_final_boss = "ACHIEVEMENT_ID_DEFEAT_THE_FINAL_BOSS"; 
		public const string achievement_collect_5_stars = "ACHIEVEMENT_ID_COLLECT_5_STARS"; 
		public const string achievement_complete_10_levels = "ACHIEVEMENT_ID_COMPLETE_10_LEVELS"; 
		public const string achievement_find_a_star_inside_an_enemy = "ACHIEVEMENT_ID_FIND_A_STAR_INSIDE_AN_ENEMY"; 
		public const string achievement_double_shot = "ACHIEVEMENT_ID_DOUBLE_SHOT"; 
		public const string achievement_collect_10_stars = "ACHIEVEMENT_ID_COLLECT_10_STARS"; 
		public const string achievement_complete_20_levels = "ACHIEVEMENT_ID_COMPLETE_20_LEVELS"; 
		public const string achievement_thank_you = "ACHIEVEMENT_ID_THANK_YOU"; 
		public const string achievement_brick_breaker = "ACHIEVEMENT_ID_BRICK_BREAKER"; 
		public const string achievement_levitation = "ACHIEVEMENT_ID_LEVITATION"; 
		public const string achievement_collect_all_the_stars = "ACHIEVEMENT_ID_COLLECT_ALL_THE_STARS";
}

/*
 * Holds the sound asset paths as string constants, plus two pickers that each return one praise
 * voice from a short fixed pool. Callers pass these strings to AudioManager, as SoundView does
 * with Sound_click_button. Nothing here loads or plays a sound, so if an asset is renamed or
 * moved, its constant must be edited to match.
 */
using UnityEngine;

/// <summary>
/// Resources paths of the sounds: background music under Music/, effects under Sounds/ and voices under Voices/.
/// </summary>
public static class SoundConifgs
{
    /// <summary>
    /// C# copies const strings into every call site at compile time, so after a path changes, every
    /// assembly that refers to it must be rebuilt.
    /// </summary>
    public const string Bgm_home = "Music/Bgm_home";
    public const string Bgm_make = "Music/Bgm_make";

    public const string Sound_Camera = "Sounds/Sound_Camera";
    /// <summary>
    /// Sound_ClickBtn and Sound_click_button are two distinct strings and so name two separate
    /// assets. SoundView's close plays Sound_click_button.
    /// </summary>
    public const string Sound_ClickBtn = "Sounds/Sound_ClickBtn";
    public const string Sound_Eat_cream = "Sounds/Sound_Eat_cream";
    public const string Sound_Unlock = "Sounds/Sound_Unlock";
    public const string Sound_bar_in = "Sounds/Sound_bar_in";
    public const string Sound_bling = "Sounds/Sound_bling";
    public const string Sound_bottle_open = "Sounds/Sound_bottle_open";
    public const string Sound_bread_fall = "Sounds/Sound_bread_fall";
    public const string Sound_butter_spray = "Sounds/Sound_butter_spray";
    public const string Sound_click_button = "Sounds/Sound_click_button";
    public const string Sound_ding = "Sounds/Sound_ding";
    public const string Sound_drag_corn = "Sounds/Sound_drag_corn";
    public const string Sound_egg_break = "Sounds/Sound_egg_break";
    public const string Sound_fall_down = "Sounds/Sound_fall_down";
    public const string Sound_fire = "Sounds/Sound_fire";
    public const string Sound_freezer_running = "Sounds/Sound_freezer_running";
    public const string Sound_fry_food = "Sounds/Sound_fry_food";
    public const string Sound_ice_fall = "Sounds/Sound_ice_fall";
    public const string Sound_liquid_hit = "Sounds/Sound_liquid_hit";
    public const string Sound_liquid_mix = "Sounds/Sound_liquid_mix";
    /// <summary>
    /// The numbered loading sounds are three separate constants. Nothing here builds a name from
    /// the number, so a fourth needs its own new constant.
    /// </summary>
    public const string Sound_loading_1 = "Sounds/Sound_loading_1";
    public const string Sound_loading_2 = "Sounds/Sound_loading_2";
    public const string Sound_loading_3 = "Sounds/Sound_loading_3";
    public const string Sound_loading_decoration = "Sounds/Sound_loading_decoration";
    public const string Sound_magic_effect = "Sounds/Sound_magic_effect";
    public const string Sound_open_close_door_cone = "Sounds/Sound_open_close_door_cone";
    public const string Sound_paper_tear = "Sounds/Sound_paper_tear";
    public const string Sound_plastic_bag = "Sounds/Sound_plastic_bag";
    public const string Sound_pour_cereal = "Sounds/Sound_pour_cereal";
    public const string Sound_pour_flour = "Sounds/Sound_pour_flour";
    public const string Sound_pouring_juice = "Sounds/Sound_pouring_juice";
    public const string Sound_pouring_sauce = "Sounds/Sound_pouring_sauce";
    public const string Sound_pouring_soda = "Sounds/Sound_pouring_soda";
    public const string Sound_press_keyboard = "Sounds/Sound_press_keyboard";
    public const string Sound_pull_plasticwrap = "Sounds/Sound_pull_plasticwrap";
    public const string Sound_punch = "Sounds/Sound_punch";
    public const string Sound_reset = "Sounds/Sound_reset";
    public const string Sound_rolling_pin = "Sounds/Sound_rolling_pin";
    public const string Sound_rolling_pin_fall = "Sounds/Sound_rolling_pin_fall";
    public const string Sound_rubbing = "Sounds/Sound_rubbing";
    public const string Sound_salt_shaker = "Sounds/Sound_salt_shaker";
    public const string Sound_shake = "Sounds/Sound_shake";
    public const string Sound_shake_sprinkles = "Sounds/Sound_shake_sprinkles";
    public const string Sound_slide_sight = "Sounds/Sound_slide_sight";
    public const string Sound_slushy_cup = "Sounds/Sound_slushy_cup";
    public const string Sound_spoon_ice_cone = "Sounds/Sound_spoon_ice_cone";
    public const string Sound_spoon_icecream = "Sounds/Sound_spoon_icecream";
    public const string Sound_street_crowd = "Sounds/Sound_street_crowd";
    public const string Sound_tool_slide = "Sounds/Sound_tool_slide";
    public const string Sound_water_drop = "Sounds/Sound_water_drop";

    /// <summary>
    /// Vo_good, Vo_good_job, Vo_great, Vo_nice, Vo_well_done and Vo_great_choice can also be
    /// reached through the random pickers below. All the other voices are reached only by direct
    /// reference.
    /// </summary>
    public const string Vo_bake_food_30minutes = "Voices/Vo_bake_food_30minutes";
    public const string Vo_cant_wait_try = "Voices/Vo_cant_wait_try";
    /// <summary>
    /// Vo_choose0 to Vo_choose4 are five plain constants, not an array, so picking one by a number
    /// needs a separate lookup.
    /// </summary>
    public const string Vo_choose0 = "Voices/Vo_choose0";
    public const string Vo_choose1 = "Voices/Vo_choose1";
    public const string Vo_choose2 = "Voices/Vo_choose2";
    public const string Vo_choose3 = "Voices/Vo_choose3";
    public const string Vo_choose4 = "Voices/Vo_choose4";
    public const string Vo_choose_foods_yummy = "Voices/Vo_choose_foods_yummy";
    public const string Vo_choose_meat_grill = "Voices/Vo_choose_meat_grill";
    public const string Vo_choose_shape_pizza = "Voices/Vo_choose_shape_pizza";
    public const string Vo_choose_straw = "Voices/Vo_choose_straw";
    public const string Vo_corndog_popular = "Voices/Vo_corndog_popular";
    public const string Vo_cut_pizza_8slices = "Voices/Vo_cut_pizza_8slices";
    public const string Vo_dec_sauce = "Voices/Vo_dec_sauce";
    public const string Vo_dec_sidedish = "Voices/Vo_dec_sidedish";
    public const string Vo_good = "Voices/Vo_good";
    public const string Vo_good_job = "Voices/Vo_good_job";
    public const string Vo_great = "Voices/Vo_great";
    public const string Vo_great_choice = "Voices/Vo_great_choice";
    public const string Vo_home_them = "Voices/Vo_home_them";
    public const string Vo_icecreamcake_so_yummy = "Voices/Vo_icecreamcake_so_yummy";
    public const string Vo_keep_stir_smooth = "Voices/Vo_keep_stir_smooth";
    public const string Vo_lovely_sticks_choose = "Voices/Vo_lovely_sticks_choose";
    public const string Vo_make_corndog_maker = "Voices/Vo_make_corndog_maker";
    public const string Vo_make_icecream_maker = "Voices/Vo_make_icecream_maker";
    public const string Vo_make_pizza_shape = "Voices/Vo_make_pizza_shape";
    public const string Vo_make_together = "Voices/Vo_make_together";
    public const string Vo_nice = "Voices/Vo_nice";
    public const string Vo_pour_mixture_corndog_maker = "Voices/Vo_pour_mixture_corndog_maker";
    public const string Vo_sieve_flour = "Voices/Vo_sieve_flour";
    public const string Vo_so_many_flavors = "Voices/Vo_so_many_flavors";
    public const string Vo_start_new_flavor = "Voices/Vo_start_new_flavor";
    public const string Vo_story1 = "Voices/Vo_story1";
    public const string Vo_story2 = "Voices/Vo_story2";
    public const string Vo_story3 = "Voices/Vo_story3";
    public const string Vo_sushi_burgers_popular = "Voices/Vo_sushi_burgers_popular";
    public const string Vo_talented = "Voices/Vo_talented";
    public const string Vo_time_decorate = "Voices/Vo_time_decorate";
    public const string Vo_try_automatic_mixer = "Voices/Vo_try_automatic_mixer";
    public const string Vo_well_done = "Voices/Vo_well_done";
    public const string Vo_which_sprinkles_favorite = "Voices/Vo_which_sprinkles_favorite";
    public const string Vo_yummy_pizza_lunch = "Voices/Vo_yummy_pizza_lunch";

    /// <summary>
    /// These are the pools the pickers draw from. Each path appears once per pool, so every entry
    /// is equally likely, and Vo_good and Vo_nice sit in both pools. The array references are
    /// readonly but their elements are not, and only the two pickers read them.
    /// </summary>
    static readonly string[] m_goodJob = { Vo_good, Vo_good_job, Vo_great, Vo_nice, Vo_well_done };
    static readonly string[] m_greatChoice = { Vo_great_choice, Vo_good, Vo_nice };

    /// <summary>One praise voice, picked at random.</summary>
    public static string GoodJob()
    {
        // UnityEngine.Random.Range with int arguments excludes the upper bound, so with 5 entries
        // it returns 0 to 4 and the index always stays in range. An empty pool would return 0 and
        // throw. Calls share Unity's global random state, and two calls in a row may return the
        // same voice.
        return m_goodJob[Random.Range(0, m_goodJob.Length)];
    }

    /// <summary>One voice praising the player's pick, at random.</summary>
    public static string GreateChoice()
    {
        // This is the same draw over three entries: Range(0, 3) yields 0, 1 or 2, which gives
        // Vo_great_choice, Vo_good or Vo_nice.
        return m_greatChoice[Random.Range(0, m_greatChoice.Length)];
    }
}

/*
 * Static table from UI event IDs to sound action names. Keys follow the IDs the UI tracker raises,
 * such as InputTAP_Menu.Clip for taps, plus named events. Several keys share one sound: three
 * different exits all use the back sound.
 */
using System.Collections.Generic;

namespace UserInterface.Gofers.Audio
{
    public static class SFXRegistry
    {
        /// <summary>
        /// Keys must be unique, because a duplicate in this collection initializer throws when the
        /// class is first used. The table is public and mutable, so other code can change the
        /// bindings at run time.
        /// </summary>
        public static Dictionary<string, string> SoundsBinding = new Dictionary<string, string>()
    {



            {"InputTAP_VersusScreen.BackButton", "play_sfx_ui_back"},
            {"HomeButtonClick", "play_sfx_ui_back"},
            {"ResultScreenExit", "play_sfx_ui_back"},
            {"InputTAP_CharacterSelection.PlayButton", "play_sfx_ui_select"},

            {"MainMenuReady", "play_sfx_ui_play_appears"},
            {"InputTAP_MainMenu.PlayButton", "play_sfx_ui_play"},

            {"DancerSelected", "play_sfx_ui_select_dancer"},
            {"VenueSelected", "play_sfx_ui_select_venue"},
        {"VenueScroll", "play_sfx_ui_tab"},
        {"LogoAppears", "play_sfx_ui_logo_appears"},

        {"OpponentRevealed", "play_sfx_ui_opponent_appears"},
            {"OpponentRoll", "play_sfx_ui_opponent_tick"},

            {"VersusMenuPlayerAppears", "play_sfx_ui_player_appears"},
            {"VersusMenuVSAnim", "play_sfx_ui_vs_anim"},

    };
    }
}

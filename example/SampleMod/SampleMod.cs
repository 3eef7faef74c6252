// A small mod that registers preferences of every kind the menu edits, so the menu has more than
// its own category to show: a tweaks category (switch, int, float, string, enum, Color, Vector3)
// and a waves category long enough to scroll.
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(SampleMod.SampleMod), "SampleMod", "1.0.0", "example")]

namespace SampleMod
{
    public enum Difficulty { Easy, Normal, Hard }

    public class SampleMod : MelonMod
    {
        public override void OnInitializeMelon()
        {
            var tweaks = MelonPreferences.CreateCategory("SampleTweaks", "Sample Tweaks");
            tweaks.CreateEntry("Enabled", true, null, "Turns the sample tweaks on.");
            tweaks.CreateEntry("MaxPlayers", 8, null, "Players allowed in a room.");
            tweaks.CreateEntry("Volume", 0.5f, null, "Sound volume.");
            tweaks.CreateEntry("Greeting", "Hello", null, "Text shown on join.");
            tweaks.CreateEntry("Mode", Difficulty.Normal, null, "Game difficulty.");
            tweaks.CreateEntry("Tint", new Color(1f, 0.5f, 0f, 1f), null, "Colour of the overlay.");
            tweaks.CreateEntry("SpawnOffset", new Vector3(1f, 2f, 3f), null, "Where players appear.");

            var waves = MelonPreferences.CreateCategory("SampleWaves", "Sample Waves");
            for (int i = 1; i <= 16; i++) waves.CreateEntry("Wave" + i.ToString("00"), i * 5, null, "Enemies in wave " + i + ".");
            LoggerInstance.Msg("Sample preferences registered");
        }
    }
}

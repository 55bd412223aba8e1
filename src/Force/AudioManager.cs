/*
 * Static wrapper around one XACT audio engine and the wave and sound banks loaded into it, each
 * kept by name. Initialize must run first: the loaders and StopCategory do nothing while the
 * engine is null, and Update calls the engine directly. Cue calls look banks up by the name used
 * to load them, and on a name never loaded they do nothing or return null.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace Force
{
    public class AudioManager
    {
        static AudioEngine audioEngine;
        static Dictionary<string, WaveBank> waveBanks = new Dictionary<string, WaveBank>();
        static Dictionary<string, SoundBank> soundBank = new Dictionary<string, SoundBank>();

        public static void Initialize(string settingsFileName)
        {
            // For a name like "Main" the path is Content//Audio//Main.xgs; the banks below use the
            // same folder with .xsb and .xwb.
            audioEngine = new AudioEngine("Content//Audio//" + settingsFileName + ".xgs");
        }

        public static void Update()
        {
            audioEngine.Update();
        }

        /// <summary>
        /// SoundBank must be loaded
        /// </summary>
        public static void PlayCue(string soundBankName, string cue)
        {
            if (soundBank.ContainsKey(soundBankName))
            {
                soundBank[soundBankName].PlayCue(cue);
            }
        }
        /// <summary>
        /// SoundBank must be loaded
        /// </summary>
        public static Cue GetCue(string soundBankName, string cue)
        {
            if (soundBank.ContainsKey(soundBankName))
            {
                return soundBank[soundBankName].GetCue(cue);
            }
            return null;
        }
        public static void StopCategory(string name)
        {
            if (audioEngine == null) return;           
                audioEngine.GetCategory(name).Stop(AudioStopOptions.Immediate);
        }

        public static void LoadSoundBank(string name)
        {
            if (audioEngine == null) return;
            // Loading the same name twice keeps the first bank and builds no second one.
            if (!soundBank.ContainsKey(name))
            {
                soundBank.Add(name, new SoundBank(audioEngine, "Content//Audio//" + name + ".xsb"));
            }
        }

        public static void LoadWaveBank(string name)
        {
            if (audioEngine == null) return;
            if (!waveBanks.ContainsKey(name))
            {
                waveBanks.Add(name, new WaveBank(audioEngine, "Content//Audio//" + name + ".xwb"));
            }
        }
    }
}

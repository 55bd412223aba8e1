/*
 * Plays and stops sound cues for an entity through the static AudioManager, using the sound bank
 * named in its properties. OnLoad copies the properties into fields once. The play event and every
 * action then use the values present at load, and later property changes have no effect until the
 * next load.
 */
namespace Force.EntityComponents
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;

    using ForceData;

    class ManagedCue
    {
        public string Name;
        public Cue Value;
        public ManagedCueState State;
    }

    public class AudioController : EntityComponent
    {
        private string cSoundBank;
        private string cAutoPlay;

        List<ManagedCue> managedCues = new List<ManagedCue>();
        List<ManagedCue> deleteList = new List<ManagedCue>();

        public AudioController()
            : base()
        {
            type = ForceData.ComponentType.Audio;
            SetProperty("Name", typeof(AudioController).Name);

            SetProperty("SoundBank", string.Empty);
            SetProperty("Auto play", string.Empty);
        }

        public override void OnLoad()
        {
            cSoundBank = GetProperty("SoundBank") as string;
            cAutoPlay = GetProperty("Auto play") as string;
        }

        public override void OnEvent(ComponentEvent e)
        {
            switch (e)
            {
                case ComponentEvent.OnPlay:
                    // The auto play cue fires only on the OnPlay event, and only when a cue name
                    // is set. An empty name plays nothing.
                    if (cAutoPlay != null && cAutoPlay != string.Empty)
                        PlayCue(cAutoPlay);
                    break;

                default:
                    break;
            }
        }

        private void PlayCue(string cueName)
        {
            // Without a sound bank, every cue request is dropped with no error, whether it comes
            // from auto play or from a PlayCue action.
            if (cSoundBank != null && cSoundBank != string.Empty)
            {
                AudioManager.PlayCue(cSoundBank, cueName);
            }
        }

        public override void OnAction(EntityAction action)
        {
            switch (action.Action)
            {
                case ComponentAction.PlayCue:
                    PlayCue(action.DataString);
                    break;

                case ComponentAction.StopCategory:
                    // Stopping a category does not use the sound bank, so it works even when none
                    // is set.
                    AudioManager.StopCategory(action.DataString);
                    break;
            }
        }
    }
}

/*
 * Picks the start screen image based on whether the game runs in trial mode, and turns menu input
 * into music cues and navigation. Initialize caches the world and its Start entity, which Execute
 * then re-textures and reloads. In trial mode the screen uses the DEMOStart texture and a button
 * press opens the marketplace for the last active player. Otherwise it uses Start, and a button
 * press stops the music and selects the IntroSkip world.
 */
using Microsoft.Xna.Framework;
using Force.WorldManager;
using ForceData;
using Microsoft.Xna.Framework.GamerServices;

namespace Force.Scripts
{
    public class DEMOStartController : BaseScript
    {
        World selectedWorld;
        Entity startEntity;
        public DEMOStartController() { }

        public override void Initialize(World world)
        {
            selectedWorld = world;
            // The Start entity is looked up once here, so Initialize must run before Execute uses
            // startEntity.
            startEntity = selectedWorld.Entities["Start"];
        }

        public override bool Execute(GameTime gameTime)
        {
            if (Guide.IsTrialMode)
            {
                // The Render2D slot is assumed to hold the start screen texture.
                startEntity.Components[(int)ComponentType.RENDER2D].SetProperty("Texture", "DEMOStart");
            }
            else
            {
                // This is the full-game branch, which shows the regular start texture.
                startEntity.Components[(int)ComponentType.RENDER2D].SetProperty("Texture", "Start");
            }
            // OnLoad is called after SetProperty, so the reload sees whichever texture was just
            // chosen.
            startEntity.OnLoad();
            return false;
        }
        public override void DoAction(EntityAction action)
        {
            
        }

        public override void OnEvent(ComponentEvent e, ComponentEventData eventData)
        {
            switch (e)
            {
                case ComponentEvent.MenuEnter:
                    AudioManager.PlayCue("Menu", "Menumusic Cue");
                    break;
                case ComponentEvent.ButtonPress:
                    // The trial mode is read on every press rather than cached, so it is checked
                    // fresh each time.
                    if (Guide.IsTrialMode)
                    {
                        InputHandler.ShowMarketplace(InputHandler.GetLastActivePlayer());
                    }
                    else
                    {
                        AudioManager.StopCategory("Music");
                        WorldRegister.SelectWorld("IntroSkip");
                    }
                    // The move cue plays after either branch, including right after IntroSkip has
                    // been selected.
                    AudioManager.PlayCue("Menu", "Menu thumbstick move Cue");
                    break;
                case ComponentEvent.ButtonDOWNRelease:
                    AudioManager.PlayCue("Menu", "Menu thumbstick move Cue");
                    break;
                case ComponentEvent.ButtonUPRelease:
                    AudioManager.PlayCue("Menu", "Menu thumbstick move Cue");
                    break;
                case ComponentEvent.ButtonBACKRelease:
                    // Back stops the Music category but leaves the current world selected.
                    AudioManager.StopCategory("Music");
                    AudioManager.PlayCue("Menu", "Menu thumbstick move Cue");
                    break;
                case ComponentEvent.ButtonSTARTRelease:
                    AudioManager.PlayCue("Menu", "Menu thumbstick move Cue");
                    break;
                case ComponentEvent.ButtonAKeyRelease:
                    // Releasing the A key has no effect here.
                    break;
            }
        }

        public override World GetWorld()
        {
            return selectedWorld;
        }
    }
}

using System;
using ForceData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Force.EntityComponents
{
    /// <summary>
    /// Plays a video as a full-screen sprite and reports start and finish events to the parent
    /// entity.
    /// </summary>
    class GenericVideo : EntityComponent
    {
        Video video;
        MediaState videoState;
        VideoPlayer videoPlayer;
        SpriteBatch spriteBatch;

        public GenericVideo()
        {
            type = ComponentType.GenericVideo;
            SetProperty("Name", typeof(GenericVideo).Name);
            SetProperty("File name", "");
            SetProperty("Is loping", false);
            SetProperty("Auto play", false);
            videoPlayer = new VideoPlayer();            
        }         

        public override void OnAction(EntityAction action)
        {
            switch (action.Action)
            {
                case ComponentAction.VideoPlay:
                    // Play only a loaded video from the stopped state, so VideoStarted fires once
                    // per start and a paused video is not restarted here.
                    if (videoPlayer.State == MediaState.Stopped && video != null)
                    {
                        videoPlayer.Play(video);
                        videoState = videoPlayer.State;
                        Parent.OnEvent(ComponentEvent.VideoStarted);
                    }
                    break;
                case ComponentAction.VideoStop:
                    if (videoPlayer.State == MediaState.Playing)
                    {
                        videoPlayer.Stop();
						// A fresh player is created after stopping, which resets volume, mute and
						// loop settings.
						videoPlayer.Dispose();
                        videoPlayer = new VideoPlayer();
                        videoState = MediaState.Stopped;
                        Parent.OnEvent(ComponentEvent.VideoFinished);
                    }
                    break;
                case ComponentAction.VideoPause:
                    videoPlayer.Pause();                    
                    break;
                case ComponentAction.VideoResume:
                    videoPlayer.Resume();                    
                    break;
                case ComponentAction.VideoVolumeUp:
                    // Changing the volume also unmutes the player, so pressing a volume key is
                    // always audible.
                    videoPlayer.Volume += 0.1f;
                    videoPlayer.IsMuted = false;
                    break;
                case ComponentAction.VideoVolumeDown:
                    videoPlayer.Volume -= 0.1f;
                    videoPlayer.IsMuted = false;
                    break;
                case ComponentAction.VideoMute:
                    videoPlayer.IsMuted = true;
                    break;
                case ComponentAction.VideoUnmute:
                    videoPlayer.IsMuted = false;
                    break;
            }
        }

        public override void OnLoad()
        {
            if (spriteBatch == null)            
                spriteBatch = new SpriteBatch(GraphicsDeviceRegister.GetGraphicsDevice(ParentWorld));
        }

        public override void OnEvent(ComponentEvent e)
        {
            switch (e)
            {
                case ComponentEvent.Load:
                    string fileName = GetProperty("File name") as string;

                    // The empty-name check runs first. A missing or unloaded file leaves the video
                    // unset, and a later VideoPlay does nothing.
                    if (fileName.Length > 0 && ContentManager.Videos.ContainsKey(fileName) == true)
                    {
                        video = ContentManager.Videos[fileName];

                        videoPlayer.IsLooped = GetProperty<Boolean>("Is loping");

                        if (GetProperty<Boolean>("Auto play") == true)
                        {
                            videoPlayer.Play(video);
                            Parent.OnEvent(ComponentEvent.VideoStarted);
                        }

                        // Seeds the state that OnUpdate compares against, so a natural end of
                        // playback raises VideoFinished.
                        videoState = videoPlayer.State;
                    }                    

                    break;
                case ComponentEvent.Unload:
                    if (videoPlayer != null)
                    {
                        videoPlayer.Stop();
                        videoPlayer.Dispose();
                        videoPlayer = new VideoPlayer();
                    }
                    break;
            }
        }

        public override void OnUpdate(GameTime gameTime)
        {
            // Fires VideoFinished once, on the change into Stopped. A stop through VideoStop raises
            // the event there instead.
            if (videoPlayer.State == MediaState.Stopped && videoState != MediaState.Stopped)
            {
                videoState = videoPlayer.State;

                Parent.OnEvent(ComponentEvent.VideoFinished);
            }
        }

        public override void OnDraw(GameTime gameTime)
        {
            if (videoPlayer.State == MediaState.Playing)
            {
                // Immediate mode with point sampling draws the frame unfiltered at the top-left
                // corner with no depth test.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

                spriteBatch.Draw(videoPlayer.GetTexture(), Vector2.Zero, Color.White);

                spriteBatch.End();

            }
        }
    }
}

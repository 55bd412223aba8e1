// Stand-in for Microsoft.Xna.Framework.Media.Video and VideoPlayer, whose constructors throw
// NotImplementedException on MonoGame's DesktopGL. Compiled into Force, it takes their place there
// (warning CS0436). Nothing is decoded: playback runs on the clock for the video's Duration, and
// GetTexture gives a blank frame of the video's size.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        public Video(GraphicsDevice graphicsDevice, TimeSpan duration, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            Duration = duration;
            Width = width;
            Height = height;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public TimeSpan Duration { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public sealed class VideoPlayer : IDisposable
    {
        Video video;
        Texture2D frame;
        Stopwatch clock = new Stopwatch();
        MediaState state = MediaState.Stopped;
        float volume = 1.0f;

        public bool IsLooped { get; set; }
        public bool IsMuted { get; set; }

        public float Volume
        {
            get { return volume; }
            set { volume = MathHelper.Clamp(value, 0.0f, 1.0f); }
        }

        /// <summary>
        /// A video that is not looped stops by itself once its Duration has played.
        /// </summary>
        public MediaState State
        {
            get
            {
                if (state == MediaState.Playing && !IsLooped && clock.Elapsed >= video.Duration)
                    Stop();
                return state;
            }
        }

        public void Play(Video video)
        {
            if (this.video != video && frame != null)
            {
                frame.Dispose();
                frame = null;
            }
            this.video = video;
            clock.Restart();
            state = MediaState.Playing;
        }

        public void Pause()
        {
            if (State == MediaState.Playing)
            {
                clock.Stop();
                state = MediaState.Paused;
            }
        }

        public void Resume()
        {
            if (state == MediaState.Paused)
            {
                clock.Start();
                state = MediaState.Playing;
            }
        }

        public void Stop()
        {
            clock.Reset();
            state = MediaState.Stopped;
        }

        public Texture2D GetTexture()
        {
            if (frame == null)
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
            return frame;
        }

        public void Dispose()
        {
            if (frame != null)
                frame.Dispose();
        }
    }
}
